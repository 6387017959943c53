/*
 * Lets the user edit the document's view sheet sets in memory. The constructor wraps every View
 * element in a list item, listens to changes of each item's Included property, and loads the sets.
 * Selecting a set copies its membership into the checks through ShowSelectedSet; after that,
 * checking or unchecking an item edits the selected set through Item_PropertyChanged, and
 * mShowingSet keeps these two directions apart. New, Rename, Duplicate and Delete change mSets
 * only; Save raises the Save event with all the sets, and when a handler marks it handled the sets
 * are reloaded from the document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Autodesk.Revit.Addin.ExportViewSelector.Dialog;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// The selector: the view sheet sets (and the new set the initial data asks for) on the left, the
    /// document's views and sheets on the right, checked when they are in the selected set. Save hands
    /// every set to the Save handler, which writes them to the document.
    /// </summary>
    public partial class ExportViewSelectorDlg : Window
    {
        private readonly Document mDocument;
        private readonly ObservableCollection<ExportViewSetData> mSets = new ObservableCollection<ExportViewSetData>();
        private readonly List<ExportViewListItemData> mItems = new List<ExportViewListItemData>();
        /// <summary>
        /// True only while ShowSelectedSet writes the Included values.
        /// </summary>
        private bool mShowingSet;

        public event EventHandler<ExportViewSelectorSaveEventArgs> Save;

        public ExportViewSelectorDlg(Document document, ExportViewSelectorDlgInitialData initialData)
        {
            InitializeComponent();
            mDocument = document;

            // Every element of class View is listed, sheets included; sheets get the sheet icon.
            FilteredElementIterator views = new FilteredElementCollector(document).OfClass(typeof(View)).GetElementIterator();
            while (views.MoveNext())
            {
                View view = (View)views.Current;
                // The active view is shown in bold.
                bool active = document.ActiveView != null && document.ActiveView.Id.IntegerValue == view.Id.IntegerValue;
                var item = new ExportViewListItemData
                {
                    View = view,
                    Id = view.Id,
                    ViewName = view.Name,
                    ViewType = view.ViewType,
                    TypeIconUri = ExportViewUtility.ProduceIconUri(view.ViewType == ViewType.DrawingSheet ? "Sheet.png" : "View.png"),
                    ViewNameColor = active ? ExportViewListItemData._activeViewNameColor : ExportViewListItemData._defaultViewNameColor,
                    ViewNameFontWeight = active ? ExportViewListItemData._activeViewNameFontWeight : ExportViewListItemData._defaultViewNameFontWeight,
                };
                // This handler is what turns a change of a checkbox into an edit of the selected
                // set.
                item.PropertyChanged += Item_PropertyChanged;
                mItems.Add(item);
            }
            // The items are built once here and never added to afterwards.
            mViewList.ItemsSource = mItems;
            mSetList.ItemsSource = mSets;

            // Only NewSet status adds an unsaved set made from the initial name and views, and
            // that set is selected; otherwise the existing set with that name is selected.
            bool isNewSet = initialData.InitialSelectionStatus == ExportViewSelectorDlgInitialData.InitialStatus.NewSet;
            LoadSets(isNewSet ? new ExportViewSetData(initialData.ViewSheetSetName, initialData.NewSetViews) : null,
                     initialData.ViewSheetSetName);
        }

        private ExportViewSetData SelectedSet
        {
            get { return mSetList.SelectedItem as ExportViewSetData; }
        }

        /// <summary>
        /// Lists the document's view sheet sets and the new set, if any, and selects the new set or
        /// else the set of the given name.
        /// </summary>
        private void LoadSets(ExportViewSetData newSet, string selectedName)
        {
            // Rebuilt from the document, so any unsaved edits in mSets are dropped.
            mSets.Clear();
            foreach (ViewSheetSet vss in ExportViewUtility.GetViewSheetSetList(mDocument))
            {
                mSets.Add(new ExportViewSetData(vss));
            }
            if (newSet != null)
            {
                mSets.Add(newSet);
            }
            // When no set has the name, FirstOrDefault gives null, which leaves nothing selected
            // and the view list disabled.
            mSetList.SelectedItem = newSet ?? mSets.FirstOrDefault(s => s.ViewSheetSetName == selectedName);
            // Called directly so the checks are refreshed even when no SelectionChanged event
            // follows, such as when the selection stays null.
            ShowSelectedSet();
        }

        /// <summary>Checks the views of the selected set, without taking the checks as edits.</summary>
        private void ShowSelectedSet()
        {
            // Raised so that the writes below are not fed back into the set as edits.
            mShowingSet = true;
            foreach (var item in mItems)
            {
                item.Included = SelectedSet != null && SelectedSet.Contains(item.View);
            }
            mShowingSet = false;
            // With no set selected the list is disabled, so no check can change without a set to
            // receive it.
            mViewList.IsEnabled = SelectedSet != null;
        }

        private void AddSet(ExportViewSetData set)
        {
            mSets.Add(set);
            mSetList.SelectedItem = set;
        }

        /// <summary>Asks a name unique among the other sets through NewNameDlg; null when cancelled.</summary>
        private string AskName(string name, bool isRename)
        {
            // For a rename the selected set's own name is left out, so keeping the current name is
            // allowed; for a new set or a duplicate every name counts. The name returned is
            // trimmed.
            List<string> others = mSets.Where(s => !isRename || s != SelectedSet).Select(s => s.ViewSheetSetName).ToList();
            using (var dlg = new NewNameDlg(name, others, isRename))
            {
                return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.NewName.Trim() : null;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (ExportViewListItemData)sender;
            // Ignores other properties, the writes made by ShowSelectedSet, and any change made
            // while no set is selected.
            if (mShowingSet || e.PropertyName != "Included" || SelectedSet == null)
            {
                return;
            }
            if (item.Included)
            {
                SelectedSet.AddView(item.View);
            }
            else
            {
                SelectedSet.RemoveView(item.View);
            }
        }

        private void SetList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ShowSelectedSet();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            string name = AskName("", false);
            if (name != null)
            {
                AddSet(new ExportViewSetData(name, new List<View>()));
            }
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            string name = SelectedSet == null ? null : AskName(SelectedSet.ViewSheetSetName, true);
            if (name != null)
            {
                SelectedSet.ViewSheetSetName = name;
                // The list is redrawn so the new name shows.
                mSetList.Items.Refresh();
            }
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            string name = SelectedSet == null ? null : AskName(SelectedSet.ViewSheetSetName, false);
            if (name != null)
            {
                var copy = new ExportViewSetData(name, new List<View>());
                SelectedSet.AssignViewsTo(copy);
                // Selecting the copy shows its views through SelectionChanged.
                AddSet(copy);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedSet != null)
            {
                // Removed from mSets only; this dialog itself never writes to the document.
                mSets.Remove(SelectedSet);
                // Selects the first remaining set, or none when the list is empty.
                mSetList.SelectedItem = mSets.FirstOrDefault();
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // A new set still without a name is named first.
            foreach (var set in mSets.Where(s => s.IsNew && string.IsNullOrWhiteSpace(s.ViewSheetSetName)).ToList())
            {
                string name = AskName("", false);
                if (name == null)
                {
                    // Cancelling any prompt stops the whole save, while names already given to
                    // earlier sets in this loop are kept.
                    return;
                }
                set.ViewSheetSetName = name;
            }

            // Kept so the reload can select the same set again; "" is used when nothing is
            // selected.
            string selectedName = SelectedSet == null ? "" : SelectedSet.ViewSheetSetName;
            var args = new ExportViewSelectorSaveEventArgs(mDocument, mSets.ToList(), selectedName);
            if (Save != null)
            {
                Save(this, args);
            }
            // Once saved, the sets are listed again as the document now holds them.
            if (args.Handled)
            {
                // No new set is passed in, so an unsaved set from the initial data remains only if
                // the handler wrote it to the document.
                LoadSets(null, selectedName);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
