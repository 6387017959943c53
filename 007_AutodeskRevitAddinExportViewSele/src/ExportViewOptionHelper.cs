using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// This make a proxy between ExportViewSheetSetManager and ExportViewOptionManager.
    /// ExportViewOptionManager is an older version of ExportViewSheetSetManager with a different view export management mechanism.
    /// </summary>
    public static class ExportViewOptionHelper
    {
        /// <summary>
        /// Get related option data for ExportViewSelectorDlg.
        /// </summary>
        /// <param name="doc">The active document.</param>
        /// <returns></returns>
        public static ExportViewOptionData GetExportViewData(Document doc)
        {
            // default option
            ExportViewOptionData data = new ExportViewOptionData();

            // With no document, callers get the defaults: versions -1 and no views.
            if (null == doc)
            {
                return data;
            }

            // try with ExportViewSheetSetManager first.
            ExportViewSheetSetManager.Instance.Initialize(doc);
            // Sheet-set storage takes precedence. The older per-view storage is read only when the
            // newer one has nothing to offer.
            if (!ExportViewSheetSetManager.Instance.CanRetrieveOptions())
            {
                // find older options
                ExportViewOptionManager.Instance.Initialize(doc);
                // If neither storage has options, the versions stay -1 and the list stays empty.
                if (ExportViewOptionManager.Instance.CanRetrieveOptions())
                {
                    // version 1.0
                    data.MajorVersion = 1;
                    // Version 1.0 tells the caller these views come from the older storage and
                    // still need a set of their own.
                    data.MinorVersion = 0;
                    // set up as upgraded
                    data.ExportViews = ExportViewOptionManager.Instance.GetExportViews();
                }
            }
            else
            {
                int sheetSetId = ExportViewSheetSetManager.Instance.GetExportViewSheetSetId();
                data.MajorVersion = ExportViewSheetSetManager.Instance.GetMajorVersion();
                data.MinorVersion = ExportViewSheetSetManager.Instance.GetMinorVersion();
                // we found the new option when the version of storage data is more than 1.0
                List<ViewSheetSet> list = ExportViewUtility.GetViewSheetSetList(doc);
                // The versions come from storage even when no set matches the stored id, in which
                // case the list stays empty.
                foreach (ViewSheetSet vss in list)
                {
                    if (vss.Id.IntegerValue == sheetSetId)
                    {
                        foreach (View v in vss.Views)
                        {
                            data.ExportViews.Add(v);
                        }
                    }
                }
            }

            return data;
        }
    }
}
