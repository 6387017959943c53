using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// A POCO of DataContext for list control.
    /// </summary>
    public class ExportViewSetData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        List<View> mViews;

        string mSetName;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExportViewSetData(ViewSheetSet viewSheetSet)
        {
            Initialize(viewSheetSet);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="setName">The name of a new ViewSet.</param>
        /// <param name="views">The list of Views to which the new ViewSet has.</param>
        public ExportViewSetData(string setName, List<View> views)
        {
            Initialize(setName, views);
        }

        /// <summary>
        /// The number of Views in the Set.
        /// </summary>
        public int Count
        {
            // Throws if the set was never initialised, because mViews is only created in
            // InitializeCommon.
            get { return mViews.Count; }
        }

        /// <summary>
        /// Get a View of the Set at an index.
        /// </summary>
        /// <returns>null if index is invalid.</returns>
        public View GetView(int index)
        {
            if (index < 0 || index >= Count)
            {
                return null;
            }

            return mViews[index];
        }

        /// <summary>
        /// Assigns Views into another.
        /// </summary>
        /// <param name="otherData">Target of assignment.</param>
        public void AssignViewsTo(ExportViewSetData otherData)
        {
            // Skipping self avoids adding to mViews while it is being enumerated.
            if (otherData == null || otherData == this)
            {
                return;
            }

            // The target is not cleared first. Views it already holds, by id, are skipped, and it
            // is flagged modified.
            foreach (var view in mViews)
            {
                otherData.AddView(view);
            }
        }

        /// <summary>
        /// Add a View. If this already has the same View, this does nothing.
        /// </summary>
        public void AddView(View view)
        {
            // The set is flagged modified before the duplicate check, so adding a view it already
            // holds still marks it modified.
            IsModified = true;

            if (Contains(view))
            {
                return;
            }

            mViews.Add(view);
        }

        /// <summary>
        /// Remove a View, given the same object as the argument 
        /// is contained in the Set.
        /// </summary>
        public void RemoveView(View view)
        {
            // The set is flagged modified even when the view is null or not found and nothing is
            // removed.
            IsModified = true;

            if (view == null || view.Id == null)
            {
                return;
            }

            foreach (var v in mViews)
            {
                // Views match by Id.IntegerValue, not by reference. Only the first match is
                // removed, and returning at once avoids resuming the foreach after the list has
                // changed.
                if (v.Id.IntegerValue == view.Id.IntegerValue)
                {
                    mViews.Remove(v);
                    return;
                }
            }
        }

        /// <summary>
        /// Check the set has the same object as the argument.
        /// </summary>
        /// <param name="view">The View to check</param>
        /// <returns>True if the View is contained in the Set.</returns>
        public bool Contains(View view)
        {
            if (view == null || view.Id == null)
            {
                return false;
            }

            foreach (var v in mViews)
            {
                if (v.Id.IntegerValue == view.Id.IntegerValue)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if this is new (has not saved).
        /// </summary>
        public bool IsNew
        {
            // A set built from a name and a view list gets the invalid id, so it counts as new
            // until it is rebuilt from a saved ViewSheetSet.
            get { return ViewSheetSetId == ElementId.InvalidElementId.IntegerValue; }
        }

        /// <summary>
        /// True if this has updated.
        /// </summary>
        public bool IsModified { get; private set; } 

        /// <summary>
        /// Name of ViewSheetSet.
        /// </summary>
        public string ViewSheetSetName
        {
            get { return mSetName; }
            set
            {
                IsModified = true;
                mSetName = value;
                EmitPropertyChanged("ViewSheetSetName");
            }
        }

        /// <summary>
        /// IntegerValue of ID of the ViewSheetSet.
        /// </summary>
        public int ViewSheetSetId { get; private set; }

        /// <summary>
        /// Returns ViewSet
        /// </summary>
        public ViewSet ViewSet
        {
            get 
            {
                // A fresh ViewSet is built on each read, so inserting into the result never
                // changes mViews.
                var vSet = new ViewSet();
                foreach (var v in mViews)
                {
                    vSet.Insert(v);
                }
                return vSet; 
            }
        }

        private void Initialize(ViewSheetSet viewSheetSet)
        {
            InitializeCommon(viewSheetSet.Name, viewSheetSet.Id.IntegerValue);

            var idt = viewSheetSet.Views.ForwardIterator();
            while (idt.MoveNext())
            {
                var view = idt.Current as View;
                // Items in the set that are not a View are skipped.
                if (view != null)
                {
                    AddView(view);
                }
            }

            // Loading runs through AddView and the name setter, which both flag the set modified,
            // so the flag is cleared once loading is done.
            IsModified = false;
        }

        private void Initialize(string setName, List<View> views)
        {
            InitializeCommon(setName, ElementId.InvalidElementId.IntegerValue);

            // AddRange bypasses Contains, so duplicate views in the caller's list are kept.
            mViews.AddRange(views);

            IsModified = false;
        }

        private void InitializeCommon(string setName, int id)
        {
            // mViews must exist before Initialize(ViewSheetSet) calls AddView.
            mViews = new List<View>();

            ViewSheetSetName = setName;
            ViewSheetSetId = id;
        }

        private void EmitPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
