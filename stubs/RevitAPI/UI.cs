// Stand-in for the CAD host's API: its UI side. Add-ins and their commands, command bindings whose
// events the host raises, task dialogs (printed; they return what a dialog-box-showing handler or the
// host gives), dockable panes, the view activated event and contextual help (printed).
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    /// <summary>The application as add-ins see it at startup, from its UI side.</summary>
    public class UIControlledApplication
    {
        private readonly Application mApplication;

        public UIControlledApplication(Application application) { mApplication = application; }

        public ControlledApplication ControlledApplication { get { return mApplication; } }

        /// <summary>Binds the host command to the add-in; a command is bound once.</summary>
        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId revitCommandId)
        {
            if (revitCommandId == null) throw new ArgumentNullException(nameof(revitCommandId));
            if (mApplication.Bindings.ContainsKey(revitCommandId.Name))
            {
                throw new InvalidOperationException("The command " + revitCommandId.Name + " is bound already.");
            }
            var binding = new AddInCommandBinding(revitCommandId);
            mApplication.Bindings.Add(revitCommandId.Name, binding);
            return binding;
        }

        /// <summary>Raised when a view becomes active, also the first view of a document opened.</summary>
        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add { mApplication.ViewActivated += value; }
            remove { mApplication.ViewActivated -= value; }
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            mApplication.Panes.Add(id.Guid, new DockablePane(title, data));
        }
    }

    public class UIApplication
    {
        private static EventHandler<DialogBoxShowingEventArgs> sDialogBoxShowing;

        public UIApplication(Application application) { Application = application; }

        public Application Application { get; }

        public UIDocument ActiveUIDocument
        {
            get { return Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument); }
        }

        /// <summary>The main window's frame: the stand-in has no window, so a fixed 1600 x 1000 frame.</summary>
        public Rectangle MainWindowExtents { get { return new Rectangle(0, 0, 1600, 1000); } }

        /// <summary>Raised before the host shows a dialog box; a handler may answer it instead.</summary>
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing
        {
            add { sDialogBoxShowing += value; }
            remove { sDialogBoxShowing -= value; }
        }

        /// <summary>The registered pane with the id, or null.</summary>
        public DockablePane GetDockablePane(DockablePaneId id)
        {
            DockablePane pane;
            return Application.Panes.TryGetValue(id.Guid, out pane) ? pane : null;
        }

        /// <summary>Host side: opens the document file (see Application.OpenDocumentFile) as the active document.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Application.ActiveDocument = Application.OpenDocumentFile(fileName);
            Application.ViewActivated?.Invoke(this, new ViewActivatedEventArgs(Application.ActiveDocument));
            return ActiveUIDocument;
        }

        /// <summary>Host side: asks the add-in bound to the command whether it can run now (unbound: yes).</summary>
        public bool RaiseCanExecute(RevitCommandId id)
        {
            AddInCommandBinding binding;
            if (!Application.Bindings.TryGetValue(id.Name, out binding)) return true;
            var e = new CanExecuteEventArgs(id, Application.ActiveDocument);
            binding.Raise(this, e);
            return e.CanExecute;
        }

        /// <summary>Host side: runs the command, through the add-in bound to it.</summary>
        public void RaiseExecuted(RevitCommandId id)
        {
            AddInCommandBinding binding;
            if (!Application.Bindings.TryGetValue(id.Name, out binding))
            {
                Console.WriteLine("The host runs its own command " + id.Name + ".");
                return;
            }
            binding.Raise(this, new ExecutedEventArgs(id, Application.ActiveDocument));
        }

        internal static int ShowDialogBox(string dialogId, int result)
        {
            var e = new DialogBoxShowingEventArgs(dialogId);
            sDialogBoxShowing?.Invoke(null, e);
            return e.Result ?? result;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
    }

    /// <summary>The id of one of the host's own commands.</summary>
    public class RevitCommandId
    {
        /// <summary>Host side: the names of the host's commands that add-ins may bind.</summary>
        public static readonly HashSet<string> HostCommands = new HashSet<string> { "ID_VIEWS_FOR_A360", "ID_COLLABORATE_BROWSER" };

        private RevitCommandId(string name) { Name = name; }

        public string Name { get; }

        /// <summary>The id of the host command of that name, or null.</summary>
        public static RevitCommandId LookupCommandId(string name)
        {
            return HostCommands.Contains(name) ? new RevitCommandId(name) : null;
        }
    }

    public class AddInCommandBinding
    {
        internal AddInCommandBinding(RevitCommandId id) { RevitCommandId = id; }

        public RevitCommandId RevitCommandId { get; }

        public event EventHandler<ExecutedEventArgs> Executed;
        public event EventHandler<CanExecuteEventArgs> CanExecute;

        internal void Raise(UIApplication sender, ExecutedEventArgs e) { Executed?.Invoke(sender, e); }
        internal void Raise(UIApplication sender, CanExecuteEventArgs e) { CanExecute?.Invoke(sender, e); }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    /// <summary>A task dialog: printed to the console. It returns what a dialog-box-showing handler
    /// answers, else the host's given answer.</summary>
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        /// <summary>Host side: what a shown task dialog returns when no handler answers it.</summary>
        public static TaskDialogResult Answer { get; set; } = TaskDialogResult.Close;

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }

        public TaskDialogResult Show()
        {
            Console.WriteLine("TaskDialog [" + Title + "] " + MainInstruction + (string.IsNullOrEmpty(MainContent) ? "" : " - " + MainContent));
            return (TaskDialogResult)UIApplication.ShowDialogBox("TaskDialog", (int)Answer);
        }
    }

    public enum ContextualHelpType { Url, ContextId }

    public class ContextualHelp
    {
        private readonly ContextualHelpType mHelpType;
        private readonly string mHelpPath;

        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            mHelpType = helpType;
            mHelpPath = helpPath;
        }

        /// <summary>Prints what the host's help would open.</summary>
        public void Launch()
        {
            Console.WriteLine("Help: would open " + (mHelpType == ContextualHelpType.Url ? mHelpPath : "the topic " + mHelpPath));
        }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }

        public Guid Guid { get; }
    }

    public enum DockPosition { Top, Left, Right, Bottom, Floating, Tabbed }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public class DockablePaneProviderData
    {
        /// <summary>The WPF element the pane shows (kept as object: the stand-in holds no WPF).</summary>
        public object FrameworkElement { get; set; }

        public DockablePaneState InitialState { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        private readonly string mTitle;
        private readonly DockablePaneProviderData mData;

        internal DockablePane(string title, DockablePaneProviderData data)
        {
            mTitle = title;
            mData = data;
        }

        /// <summary>Prints that the pane is shown.</summary>
        public void Show()
        {
            Console.WriteLine("Dockable pane shown: " + mTitle + " (" + mData.InitialState?.DockPosition + ")");
        }
    }

    /// <summary>The host's hook of the collaboration browser window to its main frame. The stand-in has
    /// no main frame: the window is owned by none.</summary>
    public class CollaborateBrowserHook : IDisposable
    {
        public CollaborateBrowserHook(IntPtr window) { }

        public static IntPtr getRevitMainFrame() { return IntPtr.Zero; }

        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(RevitCommandId commandId, Document activeDocument)
        {
            CommandId = commandId;
            ActiveDocument = activeDocument;
        }

        public RevitCommandId CommandId { get; }
        public Document ActiveDocument { get; }
    }

    public class CanExecuteEventArgs : EventArgs
    {
        public CanExecuteEventArgs(RevitCommandId commandId, Document activeDocument)
        {
            CommandId = commandId;
            ActiveDocument = activeDocument;
        }

        public RevitCommandId CommandId { get; }
        public Document ActiveDocument { get; }
        public bool CanExecute { get; set; }
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document) { Document = document; }

        /// <summary>The document of the view activated.</summary>
        public Document Document { get; }
    }

    public class DialogBoxShowingEventArgs : EventArgs
    {
        internal DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }

        public string DialogId { get; }

        internal int? Result { get; private set; }

        /// <summary>Answers the dialog box with the result, which is then not shown to the user.</summary>
        public bool OverrideResult(int resultCode)
        {
            Result = resultCode;
            return true;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The user's selection in a document (017 imports the namespace; nothing is called).</summary>
    public class Selection { }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs { }

    public class DocumentSynchronizedWithCentralEventArgs : EventArgs
    {
        internal DocumentSynchronizedWithCentralEventArgs(Document document, string comments)
        {
            Document = document;
            Comments = comments;
        }

        public Document Document { get; }

        /// <summary>The comment the user gave the synchronisation.</summary>
        public string Comments { get; }
    }
}
