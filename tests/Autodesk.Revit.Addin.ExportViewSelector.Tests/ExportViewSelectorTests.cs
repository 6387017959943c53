/*
 * Runs the export view selector add-in against the Host test double. Starting it binds a command
 * whose availability depends on the open document. GetExportViewData reads the stored choice,
 * which can be nothing, the older per-project map or the newer stored set. Host.Save applies
 * edited view sheet sets and stores the chosen one inside a transaction. The helpers at the end
 * find elements by name and print the sets for comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Xunit;

namespace Autodesk.Revit.Addin.ExportViewSelector.Tests
{
    public class ExportViewSelectorTests
    {
        /// <summary>
        /// Each view sheet set entry gives the set's name and then its view: Old holds L1, Gone
        /// holds L2 and Kept holds A101.
        /// </summary>
        private static readonly string[] Project =
        {
            "FloorPlan|L1", "FloorPlan|L2", "DrawingSheet|A101",
            "ViewSheetSet|Old|L1", "ViewSheetSet|Gone|L2", "ViewSheetSet|Kept|A101",
        };

        [Fact]
        public void StartupBindsTheCommand_AndFailsWhenTheHostHasNoSuchCommand()
        {
            var host = new Host();
            Assert.Equal(Result.Succeeded, host.Start());
            // Only a bound command raises CanExecute, and with no document open it reports the
            // command unavailable.
            Assert.False(host.UI.RaiseCanExecute(Host.Command)); // bound: no document, so not available

            // Removing the command name makes startup fail. The finally block restores it because
            // the collection is static and shared with other tests.
            RevitCommandId.HostCommands.Remove(Host.Command.Name);
            try
            {
                Assert.Equal(Result.Failed, new Host().Start());
            }
            finally
            {
                RevitCommandId.HostCommands.Add(Host.Command.Name);
            }
        }

        [Fact]
        public void CommandIsAvailableOnlyWithAnOpenProjectDocument()
        {
            var host = new Host();
            host.Start();
            Assert.False(host.UI.RaiseCanExecute(Host.Command));
            // A .rfa document is not a project, so the command stays unavailable; the .txt
            // document below is treated as a project.
            host.Open(".rfa", "FloorPlan|Ref. Level");
            Assert.False(host.UI.RaiseCanExecute(Host.Command));
            host.Open(".txt", Project);
            Assert.True(host.UI.RaiseCanExecute(Host.Command));
        }

        [Fact]
        public void SelectorReadsNothing_TheOldMap_ThenTheStoredSet()
        {
            var host = new Host();
            Document doc = host.Open(".txt", Project);
            ExportViewOptionData data = ExportViewOptionHelper.GetExportViewData(doc);
            // -1 means no choice has been stored yet.
            Assert.Equal(-1, data.MajorVersion);
            Assert.Empty(data.ExportViews);

            // The per-project map of version 1, as the older add-in stored it on project information.
            var guid = new Guid("DDD8FCBA-2A8F-43B3-BD13-7546FE6DDA20");
            // Reuses a schema with this GUID if one is already registered in the session, since
            // the test may run more than once.
            Schema schema = Schema.Lookup(guid);
            if (schema == null)
            {
                var builder = new SchemaBuilder(guid);
                builder.SetWriteAccessLevel(AccessLevel.Vendor);
                builder.SetVendorId("ADSK");
                builder.AddMapField("ExportViewMap", typeof(string), typeof(bool));
                schema = builder.Finish();
            }
            var entity = new Entity(schema);
            // Keys are element ids as strings and values say whether the view is exported. L1 is
            // false and A101 is true, so only A101 is expected back.
            entity.Set<IDictionary<string, bool>>(schema.GetField("ExportViewMap"),
                new Dictionary<string, bool> { { View(doc, "L1").Id.ToString(), false }, { View(doc, "A101").Id.ToString(), true } });
            // Extensible storage is written inside a transaction.
            using (var t = new Transaction(doc, "Version 1"))
            {
                t.Start();
                doc.ProjectInformation.SetEntity(entity);
                t.Commit();
            }
            data = ExportViewOptionHelper.GetExportViewData(doc);
            Assert.Equal(1, data.MajorVersion);
            Assert.Equal("A101", Names(data.ExportViews));

            // Saving the upgraded set stores version 2, which is read from then on.
            Assert.True(host.Save(doc, "Upgraded", new ExportViewSetData("Upgraded", data.ExportViews)));
            // Version 2 is now read, with the same single view.
            data = ExportViewOptionHelper.GetExportViewData(doc);
            Assert.Equal(2, data.MajorVersion);
            Assert.Equal("A101", Names(data.ExportViews));
        }

        [Fact]
        public void SaveCreatesRenamesReplacesDeletes_AndStoresTheChosenSet()
        {
            var host = new Host();
            Document doc = host.Open(".txt", Project);
            ExportViewOptionHelper.GetExportViewData(doc);
            // Copies the Old set under a new name; its view is then swapped from L1 to L2.
            var renamed = new ExportViewSetData(Set(doc, "Old")) { ViewSheetSetName = "Renamed" };
            renamed.RemoveView(View(doc, "L1"));
            renamed.AddView(View(doc, "L2"));
            var fresh = new ExportViewSetData("Fresh", new List<View> { View(doc, "L1"), View(doc, "A101") });

            // Gone is not passed, so it is deleted. Kept is passed unchanged, and Fresh is new and
            // is the chosen set.
            Assert.True(host.Save(doc, "Fresh", renamed, new ExportViewSetData(Set(doc, "Kept")), fresh));
            // Renamed keeps Old's place in collector order and Fresh comes last.
            Assert.Equal("Renamed: L2 | Kept: A101 | Fresh: L1, A101", Sets(doc));
            // The test expects the print range to be Current after the save.
            Assert.Equal(PrintRange.Current, doc.PrintManager.PrintRange);
            Assert.Equal("L1, A101", Names(ExportViewOptionHelper.GetExportViewData(doc).ExportViews));

            // Choosing an unchanged set stores only the choice.
            var all = Elements(doc, typeof(ViewSheetSet)).Cast<ViewSheetSet>().Select(s => new ExportViewSetData(s)).ToArray();
            // Passing every set as it stands changes no set; only the stored choice moves to Kept.
            Assert.True(host.Save(doc, "Kept", all));
            Assert.Equal("Renamed: L2 | Kept: A101 | Fresh: L1, A101", Sets(doc));
            Assert.Equal("A101", Names(ExportViewOptionHelper.GetExportViewData(doc).ExportViews));
        }

        [Fact]
        public void SaveThatCannotStartItsTransactionShowsTheErrorAndIsNotHandled()
        {
            var host = new Host();
            Document doc = host.Open(".txt", Project);
            ExportViewOptionHelper.GetExportViewData(doc);
            bool handled = true;
            // An open transaction on the document keeps Save from starting its own.
            using (var other = new Transaction(doc, "Other"))
            {
                other.Start();
                // Host.Printed captures what is shown while the action runs, so the error message
                // can be checked.
                string printed = Host.Printed(() => handled = host.Save(doc, "Fresh", new ExportViewSetData("Fresh", new List<View>())));
                Assert.Contains("[Error] The view sets could not be saved.", printed);
            }
            // Save reports the command as not handled, and the sets are left as they were.
            Assert.False(handled);
            Assert.Equal("Old: L1 | Gone: L2 | Kept: A101", Sets(doc));
        }

        private static View View(Document doc, string name)
        {
            // Single throws if a name is missing or shared, which fails the test at once.
            return Elements(doc, typeof(View)).Cast<View>().Single(v => v.Name == name);
        }

        private static ViewSheetSet Set(Document doc, string name)
        {
            return Elements(doc, typeof(ViewSheetSet)).Cast<ViewSheetSet>().Single(s => s.Name == name);
        }

        private static string Sets(Document doc)
        {
            return string.Join(" | ", Elements(doc, typeof(ViewSheetSet)).Cast<ViewSheetSet>().Select(s => s.Name + ": " + Names(s.Views.Cast<View>())));
        }

        private static string Names(IEnumerable<View> views)
        {
            return string.Join(", ", views.Select(v => v.Name));
        }

        private static IEnumerable<Element> Elements(Document doc, Type type)
        {
            // Iterates the collector lazily, and callers filter by name or print in collector
            // order.
            FilteredElementIterator it = new FilteredElementCollector(doc).OfClass(type).GetElementIterator();
            while (it.MoveNext()) yield return it.Current;
        }
    }
}
