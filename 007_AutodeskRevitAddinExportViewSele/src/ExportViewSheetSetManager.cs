using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// This class controls persistent data layer.
    /// By using this class, the export-command who launched this addin gets 
    /// which ViewSheetSet is intended to export.
    /// </summary>
    internal class ExportViewSheetSetManager
    {
        /// <summary>
        /// Singletion object, which is the only way to get this object.
        /// </summary>
        public static ExportViewSheetSetManager Instance
        {
            get
            {
                // Created on first access and reset, so it starts with no Document until
                // Initialize is called.
                if (mInstance == null)
                {
                    mInstance = new ExportViewSheetSetManager();
                    mInstance.Reset();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// 
        /// Retrieves ExportView-SheetSetId.
        /// 
        /// -1 is returned if initialization is failed.
        /// 
        /// To determine the next behavior of export, you can distinguish the type of returned value;
        /// 
        /// -1 (Initialization failed) : The preparation is incompleted, no way to get varied data for now.
        ///   0 (Default)              : User does not select anything so far. The behavior is still undefined.
        /// > 0 (Other int)            : User-selected ViewSheetSet.
        /// 
        /// </summary>
        public int GetExportViewSheetSetId()
        {
            // Also returns -1 if the stored value is itself -1, so callers cannot tell that value
            // apart from a failure.
            return GetIntField(ExportViewViewSheetSetIdFieldName);
        }

        /// <summary>
        /// Retrieves major version.
        /// </summary>
        /// <returns>-1 if failed.</returns>
        public int GetMajorVersion()
        {
            return GetIntField(ExportViewMajorVersionFieldName);
        }

        /// <summary>
        /// Retrieves minor version.
        /// </summary>
        /// <returns>-1 if failed.</returns>
        public int GetMinorVersion()
        {
            return GetIntField(ExportViewMinorVersionFieldName);
        }

        /// <summary>
        /// Initialize of this system.
        /// This should be called from ExportViewSelectorApp.
        /// </summary>
        public bool Initialize(Document doc)
        {
            // A null document returns before Reset, so any earlier Document stays registered.
            if (doc == null)
            {
                return false;
            }

            // Reset completely
            Reset();

            // Register argument
            Document = doc;

            return true;
        }

        /// <summary>
        /// Indicates the addin has well processed setions and can produce varied data.
        /// </summary>
        /// <returns>True if ExportViewSelectorApp has called this module, and 
        /// necessary settings are retrieved well from Revit.</returns> 
        public bool CanRetrieveOptions()
        {
            if (!IsInitialized)
            {
                return false;
            }

            var dataStrage = DataStorage;

            if (dataStrage != null)
            {
                // The entity is read from the project information element, where
                // SaveExportViewSheetSetId writes it.
                var entity = dataStrage.GetEntity(ExportOptionSchema);

                if (entity != null && entity.IsValid())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if this system has a Document from Revit for now.
        /// </summary>
        public bool IsInitialized { get { return Document != null; } }

        /// <summary>
        /// Reset this system.
        /// </summary>
        public void Reset()
        {
            Document = null;
        }

        /// <summary>
        /// Save the ViewSheetSet data of the document.
        /// This is supposed to call only one which previously save data and treat each data are divergent.
        /// (e.g. ExportViewSelectorApp.) 
        /// </summary>
        internal bool SaveExportViewSheetSetId(int id)
        {
            // Requires Initialize first: DataStorage dereferences Document and throws without it.
            // SetEntity changes the document, so Revit requires an open transaction here. The
            // result is always true.
            var entity = new Entity(ExportOptionSchema); 
            var field = ExportOptionSchema.GetField(ExportViewViewSheetSetIdFieldName);
            entity.Set<int>(field, id);

            field = ExportOptionSchema.GetField(ExportViewMajorVersionFieldName);
            // The current data version is stamped alongside every id saved, so a reader can check
            // which layout wrote it.
            entity.Set<int>(field, MajorVersion);

            field = ExportOptionSchema.GetField(ExportViewMinorVersionFieldName);
            entity.Set<int>(field, MinorVersion);

            DataStorage.SetEntity(entity);
            return true;
        }
        
        private ExportViewSheetSetManager() { }

        private int GetIntField(string fieldName)
        {
            int retVal = -1;

            if (!IsInitialized || !CanRetrieveOptions())
            {
                return retVal;
            }

            var entity = Document.ProjectInformation.GetEntity(ExportOptionSchema);
            if (entity == null || !entity.IsValid())
            {
                return retVal;
            }

            try
            {
                // Get throws if the field is missing from the schema, and that case reports -1.
                retVal = entity.Get<int>(fieldName);
            }
            catch (Exception)
            {
                retVal = -1;
            }

            return retVal;
        }

        private Element DataStorage
        {
            get { return Document.ProjectInformation; }
        }

        private Autodesk.Revit.DB.Document Document { get; set; }

        private static ExportViewSheetSetManager mInstance = null;

        #region Schema related

        private Guid SchemaGuid
        {
            get { return mGuid; }
        }

        private Schema ExportOptionSchema
        {
            get
            {
                // The schema is registered once per session under this GUID and reused after that.
                var schema = Schema.Lookup(SchemaGuid);

                // When not found, create
                if (schema == null)
                {
                    var builder = new SchemaBuilder(SchemaGuid);
                    builder.SetReadAccessLevel(AccessLevel.Public);
                    // Anyone may read, but only an add-in whose vendor id matches VendorId may
                    // write. Revit checks this against the add-in manifest.
                    builder.SetWriteAccessLevel(AccessLevel.Vendor);
                    builder.SetVendorId(ExportViewUtility.VendorId);

                    var field = builder.AddSimpleField(ExportViewViewSheetSetIdFieldName, typeof(int));
                    field.SetDocumentation(ExportViewViewSheetSetIdFieldDocumentation);

                    field = builder.AddSimpleField(ExportViewMajorVersionFieldName, typeof(int));
                    field.SetDocumentation(ExportViewMajorVersionFieldDocumentation);

                    field = builder.AddSimpleField(ExportViewMinorVersionFieldName, typeof(int));
                    field.SetDocumentation(ExportViewMinorVersionFieldDocumentation);

                    builder.SetSchemaName(ExportViewSheetSetSchemaName);

                    // After Finish, the field layout for this GUID is fixed. Adding or changing
                    // fields needs a new GUID.
                    schema = builder.Finish();
                }

                return schema;
            }
        }

        private string ExportViewMajorVersionFieldDocumentation
        {
            get { return "An int field to get the major version of Views for A360"; }
        }

        private string ExportViewMinorVersionFieldDocumentation
        {
            get { return "An int field to get the minor version of Views for A360"; }
        }

        /// <summary>
        /// Name of schema. This requires only within ExportViewSheetSetManager.
        /// (not used in cross cutting.)
        /// </summary>
        private string ExportViewSheetSetSchemaName
        {
            get { return "ExportViewSheetSetSchema"; }
        }

        private string ExportViewMajorVersionFieldName
        {
            get { return "ExportViewMajorVersionField"; }
        }

        private string ExportViewMinorVersionFieldName
        {
            get { return "ExportViewMinorVersionField"; }
        }

        private int MajorVersion
        {
            // With MinorVersion, this gives version 2.0.
            get { return 2; }
        }

        private int MinorVersion
        {
            get { return 0; }
        }

        private string ExportViewViewSheetSetIdFieldName
        {
            get { return "ExportViewViewSheetSetId"; }
        }

        private string ExportViewViewSheetSetIdFieldDocumentation
        {
            get { return "An int field to retrieve the ViewSheetSet ID for Views for A360"; }
        }

        /// <summary>
        /// Data already stored in projects is found only through this GUID. A different value would
        /// leave it unreadable.
        /// </summary>
        private static readonly Guid mGuid = new Guid("{2C118BD4-CD5B-49CF-8124-56A5DC65DED7}");

        #endregion
    }
}
