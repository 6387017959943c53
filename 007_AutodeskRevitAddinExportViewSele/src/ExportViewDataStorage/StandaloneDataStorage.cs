/*
 * Keeps a per-view export flag for a Revit document in extensible storage, as one string-to-bool
 * map field keyed by view element id text and held on a single host element. The DataStorage
 * property finds that host lazily: it reuses the first element of DataStorageType whose entity
 * carries a non-null map, or else creates one in its own transaction with an empty map, and caches
 * the result in mDataStorage. Every read and write goes through GetExportViewMap, and each write
 * replaces the whole entity. ProjectInfoDataStorage reuses the same logic but puts the map on the
 * project information element under a separate schema GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
   /// <summary>
   /// Retrieve/record export option via standalone DataStorage instance.
   /// </summary>
   internal class StandaloneDataStorage : IExportViewDataStorage
   {
      #region Public Methods

      /// <summary>
      /// Only stores the document; nothing is looked up or created until a map is first needed.
      /// </summary>
      public StandaloneDataStorage(Document activeDoc)
      {
         Document = activeDoc;
      }

      public bool SetExportOption(View view, bool isExport)
      {
         if (view == null)
         {
            return false;
         }

         // Fetching the map also resolves or creates the host element and fills mDataStorage,
         // which is used below. A null map means no host could be obtained, for example when the
         // creating transaction did not start.
         IDictionary<string, bool> exportViewMap = GetExportViewMap();
         if (exportViewMap == null)
         {
            return false;
         }

         string viewID = GetViewIDString(view);
         // Indexer assignment adds a new key or overwrites an existing one. Example: map
         // {"12":true} with view 34 set to false becomes {"12":true,"34":false}.
         exportViewMap[viewID] = isExport;

         // The whole map is written back in a fresh entity, replacing the host's previous entity
         // for this schema.
         Entity entity = new Entity(ExportOptionSchema);
         Field exportViewField = ExportOptionSchema.GetField(ExportViewFieldName);
         entity.Set(exportViewField, exportViewMap);
         mDataStorage.SetEntity(entity);
         return true;
      }

      public bool GetExportOption(View view)
      {
         if (view == null)
         {
            return false;
         }

         IDictionary<string, bool> exportViewMap = GetExportViewMap();
         if (exportViewMap == null)
         {
            return false;
         }

         string viewID = GetViewIDString(view);
         // A view with no entry reads as false, the same as one stored as false.
         return (exportViewMap.ContainsKey(viewID) && exportViewMap[viewID]);
      }

      public bool CanRetrieveOptions(Document activeDocument)
      {
         if (activeDocument == null)
         {
            return false;
         }

         // Checking for the schema first avoids the ExportOptionSchema getter, which would build
         // and register the schema just to answer this query.
         Schema schema = Schema.Lookup(SchemaGuid);
         if (schema == null)
         {
            return false;
         }

         // Searches activeDocument rather than the stored Document. Returns true as soon as any
         // element of DataStorageType has a valid entity for this schema, even if its map is empty
         // or every flag is false.
         FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
         FilteredElementIterator elementIterator = collector.OfClass(DataStorageType).GetElementIterator();
         while (elementIterator.MoveNext())
         {
            Element element = elementIterator.Current;
            if (element != null)
            {
               Entity entity = element.GetEntity(ExportOptionSchema);

               if (entity != null && entity.IsValid())
               {
                  return true;
               }
            }
         }
         return false;
      }

      public List<View> GetExportViews(Document activeDocument)
      {
         List<View> exportViews = new List<View>();
         // Returns an empty list when nothing is stored, so callers never receive null.
         if (activeDocument == null || !CanRetrieveOptions(activeDocument))
         {
            return exportViews;
         }

         IDictionary<string, bool> exportViewMap = GetExportViewMap();
         if (exportViewMap == null)
         {
            return exportViews;
         }

         // Every view in the document is visited and kept only if its id key maps to true; map
         // entries whose ids match no view are ignored.
         FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
         FilteredElementIterator elementIterator = collector.OfClass(typeof(View)).GetElementIterator();
         while (elementIterator.MoveNext())
         {
            View currentView = elementIterator.Current as View;
            if (currentView != null)
            {
               string viewID = GetViewIDString(currentView);
               if (exportViewMap.ContainsKey(viewID) && exportViewMap[viewID])
               {
                  exportViews.Add(currentView);
               }
            }
         }
         return exportViews;
      }

      /// <summary>
      /// Documentation string of the export view field.
      /// </summary>
      public string ExportViewFieldDocumentation
      {
         // The text is only used if it is set before the schema is first built in the session;
         // once Schema.Lookup finds the schema, this value is not read again.
         get { return mFieldDocumentatino; }
         set { mFieldDocumentatino = value; }
      }
      #endregion

      #region Protected Members

      /// <summary>
      /// Element class searched for an existing host. ProjectInfoDataStorage overrides it so that
      /// lookups match ProjectInfo instead of DataStorage elements.
      /// </summary>
      protected virtual Type DataStorageType
      {
         get { return typeof(DataStorage); }
      }

      /// <summary>
      /// The physical document where the DataStorage lives in.
      /// </summary>
      protected Document Document
      {
         get; private set;
      }

      /// <summary>
      /// Called inside the transaction opened by CreateDataStorage; the override returns the
      /// existing project information element rather than creating a new one.
      /// </summary>
      protected virtual Element CreateDataStorageElement()
      {
         return Autodesk.Revit.DB.ExtensibleStorage.DataStorage.Create(Document);
      }

      /// <summary>
      /// GUID of the schema in this case.
      /// </summary>
      protected virtual Guid SchemaGuid
      {
         // Overridden so that each storage variant uses a separate schema and never reads the
         // other's map.
         get { return mGuid; }
      }
      #endregion

      private string GetViewIDString(View view)
      {
         // Map keys are the view's ElementId as text, so GetExportOption, SetExportOption and
         // GetExportViews must all derive keys through this same method.
         return view.Id.ToString();
      }

      /// <summary>
      /// Get the export view map from the data storage.
      /// </summary>
      private IDictionary<string, bool> GetExportViewMap()
      {
         // Evaluating DataStorage here may search the document or open a transaction to create the
         // host.
         if (DataStorage != null)
         {
            Entity entity = DataStorage.GetEntity(ExportOptionSchema);

            return entity.Get<IDictionary<string, bool>>(ExportViewFieldName);
         }
         return null;
      }

      /// <summary>
      /// Resolved once and cached in mDataStorage; later calls return the cached element without
      /// searching again.
      /// </summary>
      private Element DataStorage
      {
         get
         {
            if (mDataStorage == null)
            {
               Schema schema = Schema.Lookup(SchemaGuid);
               // With no registered schema, no element can hold the map yet, so the search is
               // skipped.
               if (schema == null)
               {
                  // There is no schema, we can directly create the data storage.
                  CreateDataStorage();
               }
               else
               {
                  // Try to find that data storage.
                  FilteredElementCollector collector = new FilteredElementCollector(Document);
                  FilteredElementIterator elementIterator = collector.OfClass(DataStorageType).GetElementIterator();
                  while (elementIterator.MoveNext())
                  {
                     Element currentElement = elementIterator.Current;
                     if (currentElement != null)
                     {
                        // Elements without a valid entity for this schema are skipped and the
                        // search continues.
                        Entity entity = currentElement.GetEntity(ExportOptionSchema);
                        if (entity != null && entity.IsValid())
                        {
                           IDictionary<string, bool> exportViewMap = entity.Get<IDictionary<string, bool>>(ExportViewFieldName);
                           // The first element with a non-null map wins. If the first valid entity
                           // has a null map, a new host is created and the search stops there
                           // instead of trying later elements.
                           if (exportViewMap != null)
                           {
                              mDataStorage = currentElement;
                              break;
                           }
                           else
                           {
                              CreateDataStorage();
                              break;
                           }
                        }
                     }
                  }

                  // Reached when no element carried a valid entity.
                  if (mDataStorage == null)
                  {
                     // Didn't find the instance of data storage
                     CreateDataStorage();
                  }
               }
            }
            return mDataStorage;
         }
      }

      /// <summary>
      /// Create the data storage instance that will manage the export option field.
      /// </summary>
      private void CreateDataStorage()
      {
         Document doc = Document;
         using (Transaction trans = new Transaction(doc))
         {
            // If the transaction does not start, mDataStorage stays null and DataStorage returns
            // null. The public methods then report false or an empty list.
            if (trans.Start("Create DataStorage") == TransactionStatus.Started)
            {
               mDataStorage = CreateDataStorageElement();
               if (mDataStorage != null)
               {
                  Entity entity = new Entity(ExportOptionSchema);
                  Field expotViewField = ExportOptionSchema.GetField(ExportViewFieldName);
                  // Seeds an empty map so that later reads find the field present on a freshly
                  // created host.
                  entity.Set<IDictionary<string, bool>>(expotViewField, new Dictionary<string, bool>());
                  mDataStorage.SetEntity(entity);
               }

               // A failed commit is only traced; mDataStorage still points at the element assigned
               // above.
               TransactionStatus status = trans.Commit();
               if (status != TransactionStatus.Committed)
               {
                  Trace.WriteLine("transaction committed failed");
               }
            }
         }
      }

      /// <summary>
      /// Field name of the export view field.
      /// </summary>
      private string ExportViewFieldName
      {
         // Also used as the schema name in ExportOptionSchema.
         get { return "ExportViewMap"; }
      }

      /// <summary>
      /// The type of exporting view as key in map.
      /// </summary>
      private Type ExportViewKeyType
      {
         get { return typeof(string); }
      }

      /// <summary>
      /// The type of exporting view as value in map.
      /// </summary>
      private Type ExportViewValueType
      {
         get { return typeof(bool); }
      }

      /// <summary>
      /// The schema for export option management.
      /// </summary>
      private Schema ExportOptionSchema
      {
         get
         {
            // Looked up on every access; the schema is built at most once per session under
            // SchemaGuid, and Lookup returns it after that.
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema == null)
            {
               SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
               schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
               // Anyone may read the map, but only the vendor id from ExportViewUtility may write
               // it.
               schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
               schemaBuilder.SetVendorId(ExportViewUtility.VendorId);
               FieldBuilder fieldBuilder = schemaBuilder.AddMapField(
                  ExportViewFieldName,
                  ExportViewKeyType,
                  ExportViewValueType);

               fieldBuilder.SetDocumentation(ExportViewFieldDocumentation);
               schemaBuilder.SetSchemaName(ExportViewFieldName);

               schema = schemaBuilder.Finish();
            }
            return schema;
         }
      }


      /// <summary>
      /// Cached host element, null until DataStorage first resolves or creates it; it is protected
      /// so derived storage classes can reach it.
      /// </summary>
      protected Element mDataStorage;
      private static readonly Guid mGuid = new Guid("{929DB29F-C5AE-4BDD-B244-4DE957C2110F}");
      private string mFieldDocumentatino = "A map looks up whether a view needs to be exported";
   }


   /// <summary>
   /// Retrieve/record export option via ProjectInfo instance.
   /// </summary>
   internal class ProjectInfoDataStorage : StandaloneDataStorage
   {
      public ProjectInfoDataStorage(Document activeDoc)
         : base(activeDoc)
      {
      }

      /// <summary>
      /// Makes the host search look at ProjectInfo elements.
      /// </summary>
      protected override Type DataStorageType
      {
         get
         {
            return typeof(ProjectInfo);
         }
      }

      protected override Element CreateDataStorageElement()
      {
         // Reuses the document's project information element as the host, so CreateDataStorage
         // only attaches the initial empty map to it.
         return Document.ProjectInformation;
      }

      /// <summary>
      /// GUID of the schema in this case.
      /// </summary>
      protected override Guid SchemaGuid
      {
         get { return mGuid; }
      }

      /// <summary>
      /// Distinct from the base class GUID, so a map on ProjectInfo is kept apart from one in a
      /// standalone DataStorage element.
      /// </summary>
      private static readonly Guid mGuid = new Guid("{DDD8FCBA-2A8F-43B3-BD13-7546FE6DDA20}");
   }
}
