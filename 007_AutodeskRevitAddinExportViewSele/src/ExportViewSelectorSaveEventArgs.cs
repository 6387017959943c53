/*
 * Carries a save request: the document, the set data to persist, and the name of the set to make
 * current. Handled starts as false and is the only member that can be written after construction.
 * In the shown application, the Save handler sets it to the result of saving the view sheet sets.
 */
#region Namespaces
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
#endregion

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    public class ExportViewSelectorSaveEventArgs : EventArgs
    {
        public ExportViewSelectorSaveEventArgs(Document document, IEnumerable<ExportViewSetData> exportViewSetDataList,string selectedSetName)
        {
            Document = document;
            ExportViewSetDataList = exportViewSetDataList;
            SelectedSetName = selectedSetName;
            Handled = false;
        }

        public Document Document
        {
            get;
            private set;
        }

        public IEnumerable<ExportViewSetData> ExportViewSetDataList
        {
            get;
            private set;
        }

        public string SelectedSetName
        {
            get;
            private set;
        }

        public bool Handled
        {
            get;
            set;
        }
    }
}
