#region Namespaces
using System.Collections.Generic;

using Autodesk.Revit.DB;
#endregion

namespace Autodesk.Revit.Addin.ExportViewSelector
{
    /// <summary>
    /// This is a backward compatible class.
    /// </summary>
    internal class ExportViewOptionManager
    {
        /// <summary>
        /// Created on first access to Instance and kept for the life of the process. Each
        /// Initialize call points it at one document.
        /// </summary>
        private static ExportViewOptionManager mInstance;

        private Document mActiveDocument;
        private IExportViewDataStorage mExportViewDataStorage;

        private ExportViewOptionManager()
        {
            Reset();
        }

        /// <summary>
        /// Static funcion for to get ExportViewOptionManager single instance.
        /// </summary>
        public static ExportViewOptionManager Instance
        {
            get
            {
                if (null == mInstance)
                {
                    mInstance = new ExportViewOptionManager();
                }
                return mInstance;
            }
        }
        
        /// <summary>
        /// Initialize current manager.
        /// </summary>
        public bool Initialize(Document activeDocument)
        {
            // A null document returns false and leaves the current document and storage as they
            // were.
            if (null == activeDocument)
            {
                return false;
            }

            Reset();
            ActiveDocument = activeDocument;
            // try to upgrade
            ExportViewDataStorage = new ExportViewDataStorage.ProjectInfoDataStorage(activeDocument);

            return true;
        }

        /// <summary>
        /// Disacrd any information from current uiapplication.
        /// </summary>
        public void Reset()
        {
            ExportViewDataStorage = null;
            ActiveDocument = null;
        }

        /// <summary>
        /// Set the option to storage that if a view will be exported.
        /// </summary>
        /// <param name="view">The export candidate view</param>
        /// <param name="isExport">True for export, false for not.</param>
        /// <returns>If set successfully</returns>
        public bool SetExportOption(View view, bool isExport)
        {
            // Until a storage object exists, every call returns false or an empty result.
            if (!IsInitialized)
            {
                return false;
            }
            return ExportViewDataStorage.SetExportOption(view, isExport);
        }

        /// <summary>
        /// Retrieve the option if a view is going to be exported.
        /// </summary>
        /// <param name="view">The candidate view for checking</param>
        /// <returns>True for export, false for not</returns>
        public bool GetExportOption(View view)
        {
            if (!IsInitialized)
            {
                return false;
            }
            return ExportViewDataStorage.GetExportOption(view);
        }

        /// <summary>
        /// Check if current application has export option stored.
        /// </summary>
        /// <returns>If any export options found.</returns>
        public bool CanRetrieveOptions()
        {
            if (!IsInitialized)
            {
                return false;
            }
            return ExportViewDataStorage.CanRetrieveOptions(ActiveDocument);
        }

        /// <summary>
        /// Gets the list of exporting views.
        /// </summary>
        /// <returns>The list of exporting views</returns>
        public List<View> GetExportViews()
        {
            // Always returns a list, never null; it is empty when there is nothing to read.
            List<View> exportViews = new List<View>();

            if (!IsInitialized || !ExportViewDataStorage.CanRetrieveOptions(ActiveDocument))
            {
                return exportViews;
            }
            return ExportViewDataStorage.GetExportViews(ActiveDocument);
        }

        /// <summary>
        /// Check if current manager has initialized.
        /// </summary>
        public bool IsInitialized
        {
            // True as soon as any storage object has been assigned.
            get { return null != ExportViewDataStorage; }
        }

        private IExportViewDataStorage ExportViewDataStorage
        {
            get { return mExportViewDataStorage; }
            set
            {
                if (null == value)
                    return;
                mExportViewDataStorage = value;
            }
        }

        private Document ActiveDocument
        {
            get { return mActiveDocument; }
            set { mActiveDocument = value; }
        }
    }
}
