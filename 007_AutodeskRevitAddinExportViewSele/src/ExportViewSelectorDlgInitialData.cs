using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// Input general data structure to set up ExportViewSelectorDlg
    /// </summary>
    public sealed class ExportViewSelectorDlgInitialData
    {
        /// <summary>
        /// ExportViewSelectorDlg shows selected view sheet set from document active view sheet set
        /// </summary>
        /// <param name="setName">Existing view sheet set name</param>
        /// <returns>ExportViewSelectorDlgInitialData instance</returns>
        public static ExportViewSelectorDlgInitialData CreateWithExistingViewSheetSetName(string setName)
        {
            // A null name becomes empty, so the dialog always gets a string. An empty name is also
            // what GetExportSetName returns when the stored id matches no set.
            InitialStatus selectedSet = InitialStatus.ExistingSet;

            if (string.IsNullOrEmpty(setName))
            {
                setName = string.Empty;
            }
            
            return new ExportViewSelectorDlgInitialData(selectedSet,setName, new List<View>());
        }
        
        /// <summary>
        /// ExportViewSelectorDlg shows selected view sheet set from a group of given views
        /// </summary>
        /// <param name="newSetName">New view sheet set name, optional</param>
        /// <param name="viewsInNewSet">Given views for a new view sheet set</param>
        /// <returns>ExportViewSelectorDlgInitialData instance</returns>
        public static ExportViewSelectorDlgInitialData CreateWithNewSet(string newSetName, List<View> viewsInNewSet)
        {
            // A null name becomes empty, leaving the dialog to supply a name for the new set.
            InitialStatus selectedSet = InitialStatus.NewSet;
            if (string.IsNullOrEmpty(newSetName) )
            {
                newSetName = string.Empty;
            }

            // always make a new list to avoid modification from out side after stored
            List<View> viewList = new List<View>();

            // A null list gives an empty set. Null entries are dropped and the order is kept, so
            // [a, null, b] becomes [a, b]. Because the list is copied, later changes to the
            // caller's list do not reach the stored data.
            if (null != viewsInNewSet)
            {
                int size = viewsInNewSet.Count;
                for (int ii = 0; ii < size; ii++)
                {
                    View v = viewsInNewSet[ii];  
                    if (null != v)
                    {
                        // keep this view, or otherwise inored this view
                        viewList.Add(v);
                    }
                }
            }

            return new ExportViewSelectorDlgInitialData(selectedSet, newSetName, viewList);
        }

        /// <summary>
        /// Initial status, to tell ExportViewSelectorDlg how to initialize view sheet sets. 
        /// </summary>
        public enum InitialStatus
        {
            /// <summary>
            /// Display view sheet sets with one "selected", which based on ViewSheetSetManager's result, 
            /// </summary>
            ExistingSet = 1,
            /// <summary>
            /// Display view sheet sets with a new set selected.
            /// </summary>
            NewSet,
        }

        /// <summary>
        /// Returns the selecting option.
        /// </summary>
        public InitialStatus InitialSelectionStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the name for newly creating set scenario
        /// </summary>
        public string ViewSheetSetName
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns all views in new set
        /// </summary>
        public List<View> NewSetViews
        {
            get;
            private set;
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="selection">Selection status</param>
        /// <param name="setName">Selected set name</param>
        /// <param name="views">New views</param>
        private ExportViewSelectorDlgInitialData(InitialStatus selection, string setName, List<View> views)
        {
            // The constructor is private, so the two factory methods are the only way in.
            // ExistingSet always comes with an empty view list, and NewSet with a copied list free
            // of nulls.
            InitialSelectionStatus = selection;
            ViewSheetSetName = setName;
            NewSetViews = views;
        }

        private string DefaultName
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
