using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// Where the export option of each view is kept: on the views, in a data storage element or on
    /// project information.
    /// </summary>
    internal interface IExportViewDataStorage
    {
        /// <summary>Sets whether the view is to be exported; false if it could not be set.</summary>
        bool SetExportOption(View view, bool isExport);

        /// <summary>True if the view is to be exported.</summary>
        bool GetExportOption(View view);

        /// <summary>True if the document holds export options of this storage.</summary>
        bool CanRetrieveOptions(Document activeDocument);

        /// <summary>The views of the document that are to be exported.</summary>
        List<View> GetExportViews(Document activeDocument);
    }
}
