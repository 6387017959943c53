/*
 * Answers export-view queries from a named view sheet set. The project information element
 * carries, under its own schema, a string field holding a sheet set name, and GetExportViews
 * returns the views of the sheet set with that name. Export flags set through SetExportOption live
 * only in an in-memory list that GetExportOption reads. Nothing in this class writes those flags
 * to the document or to the sheet set.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
    internal class ViewSheetSetStorage : IExportViewDataStorage
    {
        #region Constructors

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="document">The given document which the data storage belongs to.</param>
        public ViewSheetSetStorage(Document document)
        {
            // Starts with an empty in-memory list, so every view reads as not exported until
            // SetExportOption marks it.
            Initialize(document);
        }

        #endregion

        #region-- Public methods --

        /// <summary>
        /// Set the export option of a view.
        /// </summary>
        /// <param name="view">The view to be checked.</param>
        /// <param name="isExport">Whether the view is to be exported.</param>
        public bool SetExportOption(View view, bool isExport)
        {
            if (null == view) return false;

            // Guarding Add with Contains keeps each view in the list at most once, and removing an
            // absent view does nothing; both branches report success.
            bool isInViewSet = ViewSet.Contains(view);
            if (isExport)
            {
                if (!isInViewSet) ViewSet.Add(view);
            }
            else
            {
                if (isInViewSet) ViewSet.Remove(view);
            }
            return true;
        }

        /// <summary>
        /// Get the export option of a view.
        /// </summary>
        /// <param name="view">The view to be checked.</param>
        /// <returns>True if the view need to be exported.</returns>
        public bool GetExportOption(View view)
        {
            if (null == view) return false;

            // Reflects only the in-memory list, not the stored sheet set name.
            return ViewSet.Contains(view);
        }

        public bool CanRetrieveOptions(Document activeDocument)
        {
            if (null == activeDocument) return false;

            // Only the project information element is checked. The result is true when that
            // element has a valid entity for this schema, even if the stored name is empty or
            // matches no sheet set.
            Element projInfo = activeDocument.ProjectInformation;
            if (null != projInfo)
            {
                var entity = projInfo.GetEntity(ExportOptionSchema);
                if (entity != null && entity.IsValid()) return true;
            }
            return false;
        }

        public List<View> GetExportViews(Document activeDocument)
        {
            List<View> retViews = new List<View>();
            if (null == activeDocument || !CanRetrieveOptions(activeDocument)) return retViews;

            var entity = activeDocument.ProjectInformation.GetEntity(ExportOptionSchema);
            if (null == entity || !entity.IsValid()) return retViews;

            // A missing or empty name yields an empty list.
            string selName = entity.Get<string>(ExportViewFieldName);
            if (string.IsNullOrEmpty(selName)) return retViews;

            FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
            FilteredElementIterator elementIterator = collector.OfClass(typeof(ViewSheetSet)).GetElementIterator();

            while (elementIterator.MoveNext())
            {
                ViewSheetSet thisElement = elementIterator.Current as ViewSheetSet;

                if (null == thisElement) continue;
                // The name comparison is exact and case-sensitive; the first sheet set with that
                // name is used, and the break below stops the search after it.
                if (thisElement.Name != selName) continue;
                if (thisElement.Views == null) continue;

                ViewSetIterator vsIterator = thisElement.Views.ForwardIterator();
                while (vsIterator.MoveNext())
                {
                    // Members of the set that are not View objects are skipped.
                    View view = vsIterator.Current as View;
                    if (null == view) continue;
                    retViews.Add(view);
                }
                break;
            }

            return retViews;
        }

        #endregion

        #region-- Private fields and properties --

        /// <summary>
        /// In-memory selection kept by SetExportOption, separate from the sheet set that
        /// GetExportViews reads.
        /// </summary>
        private List<View> ViewSet
        {
            get;
            set;
        }

        private Document Document
        {
            get;
            set;
        }

        private Guid SchemaGuid
        {
            get { return mGuid; }
        }

        private static readonly Guid mGuid = new Guid("{DC36DDE9-375E-482B-8A10-60BE071A0FB8}");

        private Schema ExportOptionSchema
        {
            get
            {
                // Built at most once per session; the single string field is readable by anyone
                // and writable only by the vendor id from ExportViewUtility.
                Schema schema = Schema.Lookup(SchemaGuid);
                if (schema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                    schemaBuilder.SetVendorId(ExportViewUtility.VendorId);
                    FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(ExportViewFieldName, typeof(string));
                    fieldBuilder.SetDocumentation(ExportViewFieldDocumentation);
                    schemaBuilder.SetSchemaName(ExportViewFieldName);

                    schema = schemaBuilder.Finish();
                }
                return schema;
            }
        }

        private string ExportViewFieldName
        {
            get { return "ExportViewViewSheetSetName"; }
        }

        private string ExportViewFieldDocumentation
        {
            get { return "A string field to retrieve the ViewSheetSet name for Views for A360"; }
        }

        #endregion

        private void Initialize(Document doc)
        {
            Document = doc;
            ViewSet = new List<View>();
        }
    }
}
