#region Namespaces
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
#endregion

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// The external application instance for the sample.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ExportViewSelectorApp : IExternalApplication
    {
        #region CommandInitForA360

        /// <summary>
        /// Called when application is canceled.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Called when application starts.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // The add-in binds to Revit's own "ID_VIEWS_FOR_A360" command rather than adding a
            // button. If that command id is not found, startup reports failure and nothing is
            // bound.
            RevitCommandId commandId = RevitCommandId.LookupCommandId("ID_VIEWS_FOR_A360"); 
            if (null == commandId)
            {
                return Result.Failed;
            }
            // Once bound, running that command calls executed, and canExecute decides whether the
            // command is enabled.
            AddInCommandBinding commandBinding = application.CreateAddInCommandBinding(commandId);
            commandBinding.Executed += executed;
            commandBinding.CanExecute += canExecute;

            return Result.Succeeded;
        }

        /// <summary>
        /// Called when user selected export view sets. Export view set window will build up here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void executed(object sender, ExecutedEventArgs e)
        {
            // get active document
            Document doc = e.ActiveDocument;

            if (null == doc)
            {
                return;
            }

            // Help hiding UI components.
            UIApplication uiApp = new UIApplication(doc.Application);

            // Fills sheet set info. into menu
            ExportViewOptionData exportViewData = null;

            #region Suppresses the warning message box

            // We are going to use the ViewSheetSetting for print manager. 
            // When user print preview, it warns user there might be some modifications on the instances, we need to suppress this message
            // so that user could just use the print manager to quick view what will be printed actually.
            uiApp.DialogBoxShowing += new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(_uiapplication_DialogBoxShowing);
            // The handler is attached only around this read and removed in finally, so dialogs
            // shown afterwards are not closed automatically.
            try
            {
                exportViewData = ExportViewOptionHelper.GetExportViewData(doc);
            }
            finally
            {
                uiApp.DialogBoxShowing -= new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(_uiapplication_DialogBoxShowing);
            }
            if (null == exportViewData)
            {
                return;
            }
            #endregion

            // Every transaction committed while the dialog is open, one per Save, is merged by
            // Assimilate into a single undo entry.
            using (TransactionGroup tg = new TransactionGroup(doc, Properties.Resources.STR_ModifyViewSet))
            {
                tg.Start();
                List<View> views = exportViewData.ExportViews;

                #region Suppresses the warning message box
                uiApp.DialogBoxShowing += new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(_uiapplication_DialogBoxShowing);
                // prepare ExportViewSheetSetManager
                try
                {
                    // This call is wrapped in the same dialog suppression as the read above.
                    ExportViewSheetSetManager.Instance.Initialize(doc);
                }
                finally
                {
                    uiApp.DialogBoxShowing -= new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(_uiapplication_DialogBoxShowing);
                }
                #endregion
                
                #region Choose initial settings to display current sheet sets
                ExportViewSelectorDlgInitialData selectorInitialData = null;  
                // The major version picks the initial selection. Version 1 means the options came
                // from the older per-view storage, so they are offered as a new set named
                // STR_UpgradeSetName to be saved as a sheet set. Version 2 preselects the stored
                // set by name. Anything else, including -1 when nothing was stored, opens a blank,
                // unnamed new set.
                switch (exportViewData.MajorVersion)
                {
                    case 1: // Old option data storage, a.k.a, ExportViewOptionManager
                        {
                            selectorInitialData 
                                = ExportViewSelectorDlgInitialData.CreateWithNewSet(
                                            Properties.Resources.STR_UpgradeSetName,
                                            exportViewData.ExportViews);
                        }
                        break;
                    case 2: // to sheet set
                        {
                            // default selected set 
                            int selectedSetId = ExportViewSheetSetManager.Instance.GetExportViewSheetSetId();
                            // This is empty when the stored id no longer matches any set.
                            string selectedSetName = GetExportSetName(doc, selectedSetId);

                            selectorInitialData 
                                = ExportViewSelectorDlgInitialData.CreateWithExistingViewSheetSetName(selectedSetName);
                        }
                        break;
                    default: // no set information
                        {
                            selectorInitialData = ExportViewSelectorDlgInitialData.CreateWithNewSet("", new List<View>());
                        }
                        break;
                }
                #endregion

                // Suppression covers only building the dialog. It is removed before ShowDialog, so
                // dialogs raised while the selector is open are shown normally.
                uiApp.DialogBoxShowing += new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(_uiapplication_DialogBoxShowing);
                
                ExportViewSelectorDlg dlg = null;

                try
                {
                    dlg = new ExportViewSelectorDlg(doc, selectorInitialData);
                    dlg.Save += new EventHandler<ExportViewSelectorSaveEventArgs>(ExportViewSelectorDlg_Save);
                }
                finally
                {
                    uiApp.DialogBoxShowing -= new EventHandler<Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs>(_uiapplication_DialogBoxShowing);
                }

                dlg.ShowDialog();

                // Assimilate runs whether or not the user saved.
                tg.Assimilate();
            }
        }

        /// <summary>
        /// Reports the outcome back to the dialog through Handled, which is true only when the save
        /// transaction committed.
        /// </summary>
        private void ExportViewSelectorDlg_Save(object sender, ExportViewSelectorSaveEventArgs e)
        {
            if (null == e)
            {
                return;
            }

            e.Handled = SaveViewSheetSets(e.Document, e.ExportViewSetDataList, e.SelectedSetName);
        }

        /// <summary>
        /// This closes every dialog raised while it is attached, not only the print warning, so it
        /// must stay attached no longer than the calls it wraps.
        /// </summary>
        static void _uiapplication_DialogBoxShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs e)
        {
            // Suppresses the warning message box.
            e.OverrideResult((int)TaskDialogResult.Close);
        }

        /// <summary>
        /// Gets the view sheet set name by id.
        /// </summary>
        /// <param name="doc">The document</param>
        /// <param name="id">The view sheet set id</param>
        /// <returns>The view sheet set name</returns>
        private string GetExportSetName(Document doc, int id)
        {
            // Returns "" when no set has the given id.
            string exportSetName = "";
            List<ViewSheetSet> vssList = ExportViewUtility.GetViewSheetSetList(doc);
            foreach (ViewSheetSet vss in vssList)
            {
                if (vss.Id.IntegerValue == id)
                {
                    exportSetName = vss.Name;
                    break;
                }
            }
            return exportSetName;
        }

        /// <summary>
        /// Pops the view sheet set by id.
        /// </summary>
        /// <param name="id">The view sheet set id</param>
        /// <param name="viewSheetSets">The view sheet sets</param>
        /// <returns>The view sheet set</returns>
        private ViewSheetSet PopViewSheetSet(int id, List<ViewSheetSet> viewSheetSets)
        {
            // Removes the first set with the id from the list, so each set is handed out at most
            // once. A second entry with the same id then gets null and is skipped by the caller.
            int size = viewSheetSets.Count;
            ViewSheetSet targetSheetSet = null;
            int index = -1;
            for (int ii = 0; ii < size; ii++)
            {
                if (viewSheetSets[ii].Id.IntegerValue == id)
                {
                    targetSheetSet = viewSheetSets[ii];
                    index = ii;
                    break;
                }
            }

            if (index >= 0)
            {
                viewSheetSets.RemoveAt(index);
            }

            return targetSheetSet;
        }

        /// <summary>
        /// Saves the view sheet sets within ExportViewSelectorDlg.
        /// </summary>
        /// <param name="doc">The document</param>
        /// <param name="setDataList">ExportViewSelectorDlg display data</param>
        /// <param name="selectedSetName">The selected set name, which should be set to document active view sheet set.</param>
        /// <returns>True for successful saving, false for fail.</returns>
        private bool SaveViewSheetSets(Document doc, IEnumerable<ExportViewSetData> setDataList, string selectedSetName)
        {
            // All changes from one save go into this transaction, which the caller's transaction
            // group later merges.
            using (Transaction trans = new Transaction(doc, "Save Sets"))
            {
                TransactionStatus status = trans.Start();
                if (status != TransactionStatus.Started)
                {
                    TaskDialog errorDialog = new TaskDialog(Autodesk.Revit.Addin.ExportViewSelector.Properties.Resources.STR_Error);
                    errorDialog.MainInstruction = Autodesk.Revit.Addin.ExportViewSelector.Properties.Resources.STR_SaveSetFailedMessage;
                    errorDialog.TitleAutoPrefix = false;
                    errorDialog.Show();
                    return (status == TransactionStatus.Committed);
                }

                PrintManager pm = doc.PrintManager;

                // backup print range first, and suppress "Save a new view sheet set" message box when modifying print range
                PrintRange oldPrintRange = pm.PrintRange;

                // The view sheet setting is worked on with the range set to Select. The previous
                // range is restored just before commit.
                pm.PrintRange = PrintRange.Select;

                ViewSheetSetting viewSheetSetting = pm.ViewSheetSetting;

                // existing view sheet sets
                List<ViewSheetSet> vssList = ExportViewUtility.GetViewSheetSetList(doc);

                // delete view sheet sets no longer in the list ahead
                List<int> newViewSheetSetIds = setDataList.Where(evsd => !evsd.IsNew)
                                                       .Select(evsd => evsd.ViewSheetSetId)
                                                       .Distinct().ToList();

                // newViewSheetSetIds holds the ids of existing sets that the dialog still lists.
                // Every stored set whose id is absent was removed by the user. These sets are
                // deleted before any set is created or renamed, so their names are no longer in
                // use when SaveAs or Rename runs.
                List<ViewSheetSet> modifiedViewSheetSets = vssList.Where(vss => !newViewSheetSetIds.Contains(vss.Id.IntegerValue)).ToList();

                // delete ViewSheetSets one by one
                foreach (ViewSheetSet vss in modifiedViewSheetSets)
                {
                    // Delete acts on the current set, so each set to be removed is made current
                    // first.
                    viewSheetSetting.CurrentViewSheetSet = vss;

                    viewSheetSetting.Delete();

                    // vssList keeps only the surviving sets, and PopViewSheetSet searches it
                    // below.
                    vssList.Remove(vss);
                }

                ViewSheetSet newCurrentSet = null;

                foreach (ExportViewSetData esd in setDataList)
                {
                    ViewSet newViewSet = null;

                    if (esd.IsNew)
                    {
                        // SaveAs stores the in-session selection under the new name. If SaveAs
                        // fails, this entry is skipped.
                        viewSheetSetting.CurrentViewSheetSet = viewSheetSetting.InSession;

                        bool success = viewSheetSetting.SaveAs(esd.ViewSheetSetName);
                        if (!success)
                        {
                            // something wrong
                            continue;
                        }

                        // The new set's views are replaced only when the entry has views that
                        // differ from the in-session ones. An entry with no views keeps the
                        // in-session views as saved by SaveAs.
                        if (esd.Count > 0 && !AreSameViewSet(esd.ViewSet, viewSheetSetting.InSession.Views))
                        {
                            newViewSet = esd.ViewSet;
                        }
                    }
                    else if (esd.IsModified)
                    {
                        // A null result means the set no longer exists, or an earlier entry with
                        // the same id has already taken it.
                        ViewSheetSet oldViewSheetSet = PopViewSheetSet(esd.ViewSheetSetId, vssList);

                        if (null == oldViewSheetSet)
                        {
                            continue;
                        }

                        // Both the rename and the view update below act on the current set.
                        viewSheetSetting.CurrentViewSheetSet = oldViewSheetSet;                        
                        
                        if (oldViewSheetSet.Name != esd.ViewSheetSetName)
                        {
                            viewSheetSetting.Rename(esd.ViewSheetSetName);
                        }
                        
                        newViewSet = esd.ViewSet;
                      
                        // The same ids in any order count as unchanged, so no Save is issued.
                        if (AreSameViewSet(newViewSet, oldViewSheetSet.Views))
                        {
                            // nothing changed
                            newViewSet = null;
                        }
                    }
                    else
                    {
                        // Unchanged entries are not written, but they can still become the
                        // selected set. Selection matches by name, so if several entries carry the
                        // selected name, the last one processed wins.
                        ViewSheetSet vss = PopViewSheetSet(esd.ViewSheetSetId, vssList);
                        if (null == vss)
                        {
                            continue;
                        }

                        // only select
                        if (esd.ViewSheetSetName == selectedSetName)
                        {
                            newCurrentSet = vss;
                        }
                        continue;
                    }

                    // set new view set
                    ViewSheetSet curViewSet = viewSheetSetting.CurrentViewSheetSet as ViewSheetSet;
                    // After the branches above, the current set is the one just created or edited.
                    // Save writes the assigned views into it.
                    if (null != curViewSet)
                    {
                        if (null != newViewSet)
                        {
                            curViewSet.Views = newViewSet;
                            viewSheetSetting.Save();
                        }

                        if (esd.ViewSheetSetName == selectedSetName)
                        {
                            newCurrentSet = curViewSet;
                        }
                    }
                }
                                
                // When no entry matched the selected name, the current set stays whichever set was
                // handled last.
                if (null != newCurrentSet)
                {
                    // set current ViewSheetSet, for refreshing PrintSetup UI after dialog closing
                    viewSheetSetting.CurrentViewSheetSet = newCurrentSet;
                }

                // The stored id is written only when the chosen set differs from the one already
                // stored.
                int exportSheetSetId = ExportViewSheetSetManager.Instance.GetExportViewSheetSetId();
                // remember the selected one
                if (null != newCurrentSet && newCurrentSet.Id.IntegerValue != exportSheetSetId)
                {
                    ExportViewSheetSetManager.Instance.SaveExportViewSheetSetId(newCurrentSet.Id.IntegerValue);
                }
                
                // restore print settings
                pm.PrintRange = oldPrintRange;
                
                // This is true only on commit, and it becomes Handled.
                return (trans.Commit() == TransactionStatus.Committed);
            }
        }

        /// <summary>
        /// Determines whether the two views set are the same.
        /// </summary>
        /// <param name="set1">The view Set 1</param>
        /// <param name="set2">The view Set 2</param>
        /// <returns>True if the two views set are the same, else false.</returns>
        private bool AreSameViewSet(ViewSet set1, ViewSet set2)
        {
            // Two nulls count as equal, and a single null as different. Sizes are compared first,
            // then the view ids in both directions, ignoring order. For example, {5, 7} and {7, 5}
            // are the same, while {5, 7} and {5, 8} are not. Non-view items are left out of the id
            // sets.
            if (null == set1 && null == set2)
            {
                return true;
            }

            if (null == set1 || null == set2)
            {
                return false;
            }

            if (set1.Size != set2.Size)
            {
                return false;
            }

            HashSet<int> set1Id = new HashSet<int>();
            foreach (object o in set1)
            {
                if (o is View)
                {
                    set1Id.Add((o as View).Id.IntegerValue);
                }
            }
            
            HashSet<int> set2Id = new HashSet<int>();
            foreach (object o in set2)
            {
                if (o is View)
                {
                    set2Id.Add((o as View).Id.IntegerValue);
                }
            }

            return set1Id.Except(set2Id).Count() == 0 && set2Id.Except(set1Id).Count() == 0;
        }

        /// <summary>
        /// Gets current selected view sheet set name.
        /// </summary>
        /// <param name="doc">The document</param>
        /// <returns>The view sheet set name</returns>
        private string GetCurrentSetName(Document doc)
        {
            string currentSetName = "";
            // This runs inside a transaction that is always rolled back, so the temporary print
            // range change never reaches the document.
            using (Transaction tr = new Transaction(doc, "Modify Print Setting"))
            {
                tr.Start();
                PrintManager pm = doc.PrintManager;
                PrintRange oldPrintRange = pm.PrintRange;
                pm.PrintRange = PrintRange.Select;
                // The name is read only when the range actually became Select; otherwise "" is
                // returned.
                if (pm.PrintRange == PrintRange.Select)
                {
                    ViewSheetSet curSet = pm.ViewSheetSetting.CurrentViewSheetSet as ViewSheetSet;
                    if (null != curSet)
                    {
                        currentSetName = curSet.Name;
                    }
                }
                pm.PrintRange = oldPrintRange;
                tr.RollBack();
            }
            return currentSetName;
        }

        /// <summary>
        /// Gets the view sheet set with the given id.
        /// </summary>
        /// <param name="viewSheetSetList">The view sheet set list</param>
        /// <param name="id">The view sheet set id</param>
        /// <returns>The view sheet set, or null if not found.</returns>
        private ViewSheetSet GetViewSheetSet(List<ViewSheetSet> viewSheetSetList, int id)
        {
            // A negative id returns null without searching.
            if (id < 0)
            {
                return null;
            }
            foreach (ViewSheetSet vss in viewSheetSetList)
            {
                if (vss.Id.IntegerValue == id)
                {
                    return vss;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether the event can be executed.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        private void canExecute(object sender, CanExecuteEventArgs e)
        {
            // The command is enabled only for an open project document. It is disabled for family
            // documents or when no document is open.
            if (null != e.ActiveDocument && !e.ActiveDocument.IsFamilyDocument)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        /// <summary>
        /// Saves the view exporting setting into project info.
        /// </summary>
        /// <param name="doc">The document</param>
        /// <param name="viewExportMap">the map of view id to export flag</param>
        private void UpdateExportOptions(Document doc, Dictionary<ElementId, bool> viewExportMap)
        {
            // A null document or map does nothing.
            if (null == doc || null == viewExportMap)
            {
                return;
            }

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            FilteredElementIterator iterator = collector.OfClass(typeof(View)).GetElementIterator();

            using (Transaction trans = new Transaction(doc))
            {
                // Start and commit failures are only written to the trace, and the caller gets no
                // result.
                if (trans.Start("Modify Export View Option") == TransactionStatus.Started)
                {
                    while (iterator.MoveNext())
                    {
                        View view = iterator.Current as View;
                        // Only views whose id is in the map are written. Views missing from the
                        // map keep their stored flag.
                        if (null != view 
                            && viewExportMap.ContainsKey(view.Id))
                        {
                            ExportViewOptionManager.Instance.SetExportOption(view, viewExportMap[view.Id]);
                        }
                    }

                    // only update project information. 
                    if (trans.Commit() != TransactionStatus.Committed)
                    {
                        System.Diagnostics.Trace.WriteLine("transaction committed failed");
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("transaction started failed");
                }
            }
        }
    }
}
