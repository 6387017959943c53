using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.Addin.ExportViewSelector.ExportViewDataStorage
{
   /// <summary>
   /// Each view carries its own export flag as an entity of this schema.
   /// </summary>
   internal class ViewDataStorage : IExportViewDataStorage
   {
      #region Public Methods

      /// <summary>
      /// Set the export option of a view. 
      /// </summary>
      /// <param name="view">The view to be checked.</param>
      /// <param name="isExport">Whether the view is to be exported.</param>
      public bool SetExportOption(View view, bool isExport)
      {
         if (view == null)
         {
            return false;
         }

         // Apply export mark to current view
         Entity entity = new Entity(ExportOptionSchema);
         Field exportViewField = ExportOptionSchema.GetField(ExportViewFieldName);
         // The entity replaces any earlier entity of this schema on the view, so only the latest
         // flag is kept.
         entity.Set(exportViewField, isExport);

         // Associate the entity with current schema and the given view.
         view.SetEntity(entity);
         return true;
      }

      /// <summary>
      /// Get the export option of a view.
      /// </summary>
      /// <param name="view">The view to be checked.</param>
      /// <returns>True if the view need to be exported.</returns>
      public bool GetExportOption(View view)
      {
         if (view == null)
         {
            return false;
         }

         Entity entity = view.GetEntity(ExportOptionSchema);
         // A view that was never marked has no entity of this schema and reads as not exported.
         if (entity == null)
         {
            return false;
         }

         // The field is looked up by name, so the name must stay "NeedToExport" for saved flags to
         // be read.
         Field exportViewField = ExportOptionSchema.GetField(ExportViewFieldName);
         if (exportViewField == null)
         {
            return false;
         }

         bool isExported = false;
         try
         {
            isExported = entity.Get<bool>(exportViewField);
         }
         catch (Exception)
         {
            isExported = false; // Bad document, or not schema data on this view, or some reason
         }
         return isExported;
      }

      public bool CanRetrieveOptions(Document activeDocument)
      {
         if (activeDocument == null)
         {
            return false;
         }

         // Returning early when no schema is registered avoids building one just to check.
         Schema schema = Schema.Lookup(SchemaGuid);
         if (schema == null)
         {
            return false;
         }

         FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
         // This returns true as soon as any single view carries a valid entity, whether its flag
         // is true or false.
         FilteredElementIterator elementIterator = collector.OfClass(typeof(View)).GetElementIterator();
         while (elementIterator.MoveNext())
         {
            View currentView = elementIterator.Current as View;
            if (currentView != null)
            {
               Entity entity = currentView.GetEntity(ExportOptionSchema);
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
         // When no view has ever been marked, the list comes back empty without a second scan.
         if (activeDocument == null || !CanRetrieveOptions(activeDocument))
         {
            return exportViews;
         }

         FilteredElementCollector collector = new FilteredElementCollector(activeDocument);
         FilteredElementIterator elementIterator = collector.OfClass(typeof(View)).GetElementIterator();
         while (elementIterator.MoveNext())
         {
            View currentView = elementIterator.Current as View;
            if ((currentView != null) && (GetExportOption(currentView)))
            {
               exportViews.Add(currentView);
            }
         }
         return exportViews;
      }

      /// <summary>
      /// Documentation string of the export view field.
      /// </summary>
      public string ExportViewFieldDocumentation
      {
         get { return mFieldDocumentatino; }
         set { mFieldDocumentatino = value; }
      }
      #endregion

      #region Private Members

      /// <summary>
      /// GUID of the schema in this case.
      /// </summary>
      private Guid SchemaGuid
      {
         get { return mGuid; }
      }

      /// <summary>
      /// Field name of the export view field.
      /// </summary>
      private string ExportViewFieldName
      {
         get { return "NeedToExport"; }
      }

      /// <summary>
      /// The type of export view field.
      /// </summary>
      private Type ExportViewFieldType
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
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema == null)
            {
               SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
               schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
               schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
               schemaBuilder.SetVendorId(ExportViewUtility.VendorId);
               // This is a simple bool field, so Get<bool> and Set with a bool must match it.
               FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(ExportViewFieldName, ExportViewFieldType);
               fieldBuilder.SetDocumentation(ExportViewFieldDocumentation);
               schemaBuilder.SetSchemaName(ExportViewFieldName);

               schema = schemaBuilder.Finish();
            }
            return schema;
         }
      }
      #endregion

      /// <summary>
      /// Each storage kind has its own GUID, so the views' flags never share a schema with the
      /// map-based storages.
      /// </summary>
      private static readonly Guid mGuid = new Guid("{0075C185-54BC-41BB-A927-D1BF11AF89CD}");
      private string mFieldDocumentatino = "A value indicates whether this view needs to be exported";
   }
}
