// Stand-in for the CAD host's API: the application, its journal, its start and synchronisation events, and the
// state its UI objects share.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The application as add-ins see it at startup.</summary>
    public class ControlledApplication
    {
        /// <summary>Writes a comment into the session journal, which here is the console.</summary>
        public void WriteJournalComment(string comment, bool timeStamp)
        {
            Console.WriteLine("Journal: " + (timeStamp ? DateTime.Now.ToString("HH:mm:ss ") : "") + comment);
        }

        /// <summary>Raised once the application has started, after the add-ins' OnStartup; the sender is the application.</summary>
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;

        /// <summary>Host side: the application has started.</summary>
        public void RaiseApplicationInitialized()
        {
            ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
        }

        internal void RaiseDocumentSynchronizedWithCentral(Document document, string comments)
        {
            DocumentSynchronizedWithCentral?.Invoke(this, new DocumentSynchronizedWithCentralEventArgs(document, comments));
        }
    }

    /// <summary>The running application: its journal, documents, command bindings and panes.</summary>
    public class Application : ControlledApplication
    {
        internal readonly Dictionary<string, AddInCommandBinding> Bindings = new Dictionary<string, AddInCommandBinding>();
        internal readonly Dictionary<Guid, DockablePane> Panes = new Dictionary<Guid, DockablePane>();
        internal Document ActiveDocument;
        internal EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>Host side: the vendor id of the add-in the host is calling (from its manifest).</summary>
        public string ActiveAddInVendorId { get; set; }

        /// <summary>
        /// Opens a document from a text file, one element a line: "ViewType|name" for a view (the first
        /// is the active view; a sheet is a DrawingSheet), "ViewSheetSet|name|view;view" for a view sheet
        /// set, "Central|path[|project guid;model guid]" for the central model ("cloud://..." is a cloud path). A ".rfa" file opens
        /// as a family document.
        /// </summary>
        public Document OpenDocumentFile(string filePath)
        {
            var doc = new Document(this, Path.GetFileNameWithoutExtension(filePath),
                                   Path.GetExtension(filePath).Equals(".rfa", StringComparison.OrdinalIgnoreCase));
            foreach (string line in File.ReadAllLines(filePath))
            {
                string[] parts = line.Split('|');
                if (parts.Length >= 2)
                {
                    doc.Load(parts[0].Trim(), parts[1].Trim(), parts.Length > 2 ? parts[2] : "");
                }
            }
            return doc;
        }
    }
}
