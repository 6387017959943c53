/*
 * Loads the add-in the way the host would and hands tests a running application. The constructor
 * reads ExportViewSelector.addin from the test's base folder, sets the application's active vendor
 * id from the manifest, and creates the IExternalApplication class that the manifest names from
 * the assembly it names. Start runs that add-in's OnStartup. Open writes a temporary document file
 * and opens it. Save calls the add-in's private save handler directly by reflection. Parallel test
 * runs are turned off for the assembly because Printed swaps the process-wide Console.Out.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.Revit.Addin.ExportViewSelector.Tests
{
    /// <summary>The host's part: starts the add-in its manifest names, under its vendor id, and opens documents.</summary>
    internal sealed class Host
    {
        public static readonly RevitCommandId Command = RevitCommandId.LookupCommandId("ID_VIEWS_FOR_A360");
        public readonly Application App = new Application();
        public readonly UIApplication UI;
        public readonly IExternalApplication AddIn;

        public Host()
        {
            // Built over the same App that Start later hands to the add-in.
            UI = new UIApplication(App);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XElement manifest = XDocument.Load(Path.Combine(folder, "ExportViewSelector.addin")).Root.Element("AddIn");
            // Set before the add-in is created at the next steps, so its construction and startup
            // both run under the manifest's vendor id.
            App.ActiveAddInVendorId = (string)manifest.Element("VendorId");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)manifest.Element("Assembly")));
            // With the true argument, GetType throws if the manifest's class is not in the
            // assembly, instead of returning null and failing later at the cast.
            AddIn = (IExternalApplication)Activator.CreateInstance(assembly.GetType((string)manifest.Element("FullClassName"), true));
        }

        public Result Start() { return AddIn.OnStartup(new UIControlledApplication(App)); }

        public Document Open(string extension, params string[] lines)
        {
            // A new GUID name on each call keeps one test's file from overwriting another's. The
            // files are not deleted here.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllLines(path, lines);
            return UI.OpenAndActivateDocument(path).Document;
        }

        /// <summary>Saves as the selector's Save button does, through the handler the add-in attaches to it.</summary>
        public bool Save(Document doc, string selectedSetName, params ExportViewSetData[] sets)
        {
            var e = new ExportViewSelectorSaveEventArgs(doc, sets, selectedSetName);
            // The sender is passed as null. The result is the Handled value the handler leaves on
            // the event args.
            AddIn.GetType().GetMethod("ExportViewSelectorDlg_Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AddIn, new object[] { null, e });
            return e.Handled;
        }

        /// <summary>What the action prints.</summary>
        public static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // The finally block puts the previous writer back even when the action throws, so a
            // failing test does not leave console output captured.
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
