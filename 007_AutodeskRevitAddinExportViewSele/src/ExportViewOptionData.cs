using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// Data structure supports ExportViewSelectorDlg
    /// </summary>
    public class ExportViewOptionData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExportViewOptionData()
        {
            // An empty list rather than null lets callers enumerate the views without a null
            // check.
            ExportViews = new List<View>();
            // -1 in both versions means no stored export option was found.
            MajorVersion = -1;
            MinorVersion = -1;
        }

        /// <summary>
        /// Views will be exported
        /// </summary>
        public List<View> ExportViews
        {
            get;
            set;
        }

        /// <summary>
        /// MajorVersion is the major version number in the data structure version.
        /// e.g. MajorVersion equals to 2 if the version string is "2.1"
        /// </summary>
        public int MajorVersion
        {
            get;
            set;
        }

        /// <summary>
        /// MinorVersion is the minor version number in the data structure version.
        /// e.g. MinorVersion equals to 1 if the version string is "2.1"
        /// </summary>
        public int MinorVersion
        {
            get;
            set;
        }
    }
}
