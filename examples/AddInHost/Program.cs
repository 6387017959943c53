// The host's part for an add-in, with the CAD host's API stand-in: reads the add-in's manifest, loads
// its assembly and starts its application, tells it the host has started, opens a document, raises a host command's CanExecute and
// Executed, runs one of its external commands, and shuts its application down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AddInHost
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 when arguments are missing and 0 otherwise; failures in a host command or an
        /// external command are only printed, but an exception from Create or OnStartup ends the
        /// run.
        /// </summary>
        public static int Main(string[] args)
        {
            // args[0] is the manifest and args[1] the document; args[2] is a host command id or
            // "-" to skip it, and args[3] is the class name of an external command.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: AddInHost <manifest.addin> <document.txt> [<host command id>|- [<external command class>]]");
                return 2;
            }
            // The folder of the manifest, where Create looks for each add-in's assembly.
            string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            List<XElement> addIns = XDocument.Load(args[0]).Root.Elements("AddIn").ToList();
            var app = new Application();
            var uiApp = new UIApplication(app);
            var startup = new UIControlledApplication(app);
            ModelServices.Start();
            Gateway.Start();
            SmartMonkey.Start();
            // Only applications whose OnStartup succeeded are shut down at the end.
            var started = new List<IExternalApplication>();

            // Only entries of Type "Application" start here; commands are created later, only when
            // args[3] names one.
            foreach (XElement addIn in addIns.Where(a => (string)a.Attribute("Type") == "Application"))
            {
                var application = (IExternalApplication)Create(app, folder, addIn);
                Result result = application.OnStartup(startup);
                Console.WriteLine("OnStartup " + (string)addIn.Element("FullClassName") + ": " + result);
                if (result == Result.Succeeded) started.Add(application);
            }
            // Raised after every application has started, so handlers subscribed in OnStartup
            // receive it.
            app.RaiseApplicationInitialized();

            Document doc = uiApp.OpenAndActivateDocument(args[1]).Document;
            Console.WriteLine("Opened " + doc.Title + ": " + Names(doc, typeof(View)) + "; view sheet sets: " + Names(doc, typeof(ViewSheetSet)));

            // Passing "-" skips the host command while still letting args[3] pick an external
            // command.
            RevitCommandId id = args.Length > 2 && args[2] != "-" ? RevitCommandId.LookupCommandId(args[2]) : null;
            if (id != null)
            {
                bool canExecute = uiApp.RaiseCanExecute(id);
                Console.WriteLine("CanExecute " + id.Name + ": " + canExecute);
                // Executed is raised only when CanExecute returns true, and Run prints any
                // exception instead of ending the run.
                if (canExecute) Run("Executed " + id.Name, () => uiApp.RaiseExecuted(id));
            }
            else if (args.Length > 2 && args[2] != "-")
            {
                Console.WriteLine("The host has no command " + args[2] + ".");
            }

            // Matches on FullClassName among all AddIn entries, whatever their Type; with no
            // match, no command runs.
            XElement commandAddIn = args.Length > 3 ? addIns.FirstOrDefault(a => (string)a.Element("FullClassName") == args[3]) : null;
            if (commandAddIn != null)
            {
                var command = (IExternalCommand)Create(app, folder, commandAddIn);
                var availability = command as IExternalCommandAvailability;
                // A command that doesn't implement IExternalCommandAvailability counts as
                // available, and it is asked with an empty CategorySet.
                if (availability == null || availability.IsCommandAvailable(uiApp, new CategorySet()))
                {
                    Run("Execute " + args[3], () =>
                    {
                        string message = "";
                        // The command may fill message through ref, and it is printed after the
                        // result.
                        Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                        Console.WriteLine("Execute " + args[3] + ": " + result + " " + message);
                    });
                }
            }

            // Waits for the chat panel's sign-in to finish before the applications shut down.
            SmartMonkey.Settle();
            foreach (IExternalApplication application in started)
            {
                Console.WriteLine("OnShutdown " + application.GetType().FullName + ": " + application.OnShutdown(startup));
            }
            return 0;
        }

        /// <summary>As the host does: loads the assembly the manifest names, from beside the manifest, and
        /// creates its class; the add-in's vendor id is the one its calls run under.</summary>
        private static object Create(Application app, string folder, XElement addIn)
        {
            // Set before the assembly loads, so the vendor id is in effect during construction and
            // for the later calls.
            app.ActiveAddInVendorId = (string)addIn.Element("VendorId");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
            // The first true throws when the type is missing; the second lets a non-public
            // constructor be used.
            return Activator.CreateInstance(assembly.GetType((string)addIn.Element("FullClassName"), true), true);
        }

        private static void Run(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Only the exception's type and message are printed, and the run goes on.
                Console.WriteLine(what + " failed: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static string Names(Document doc, Type type)
        {
            var names = new List<string>();
            // Gathers the Name of each element of the given class; the result is an empty string
            // when there are none.
            FilteredElementIterator it = new FilteredElementCollector(doc).OfClass(type).GetElementIterator();
            while (it.MoveNext()) names.Add(it.Current.Name);
            return string.Join(", ", names);
        }
    }
}
