/*
 * Loads the add-in manifest from the test folder and creates the add-in class listed first in it
 * from its assembly. That add-in is started against a new host application object, and the console
 * output is captured while it starts. Because the class derives from MarshalByRefObject, calls can
 * reach it across application domains.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkyscraperClientHost.Tests
{
    /// <summary>The host's part: the bridge add-in started from its manifest.</summary>
    public class Host : MarshalByRefObject
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly XElement[] Manifest = XDocument.Load(Path.Combine(Folder, "SkyscraperClientHost.addin")).Root.Elements("AddIn").ToArray();
        public readonly Application App = new Application();
        public readonly IExternalApplication AddIn;

        public Host()
        {
            // The vendor id is set before the add-in is constructed and started, and is taken from
            // the first manifest entry. A manifest with no AddIn element throws an index error
            // here.
            App.ActiveAddInVendorId = (string)Manifest[0].Element("VendorId");
            AddIn = (IExternalApplication)Create(0);
        }

        public object Create(int addIn)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(Folder, (string)Manifest[addIn].Element("Assembly")));
            // Passing true makes GetType throw when the class is missing, and the nonPublic flag
            // also lets a private parameterless constructor be used.
            return Activator.CreateInstance(assembly.GetType((string)Manifest[addIn].Element("FullClassName"), true), true);
        }

        public Result Start() { return AddIn.OnStartup(new UIControlledApplication(App)); }

        /// <summary>Starts the add-in in this (isolated) domain: its result and what it printed.</summary>
        public string StartPrinted() { return Printed(() => Console.WriteLine(Start())); }

        /// <summary>What the action prints.</summary>
        public static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
