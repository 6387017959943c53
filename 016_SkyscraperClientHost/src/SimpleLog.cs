/*
 * Writes a titled message to the Revit journal and, unless showDialog is false, also shows it in a
 * task dialog.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SkyscraperClientHost;

namespace SkyscraperClientHost
{
    class SimpleLog
    {
        /// <summary>
        /// Set in OnStartup; until then messages reach only the dialog, or nowhere when showDialog
        /// is false.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.ControlledApplication sm_Application = null;

        public static void Message(string title, string message, bool showDialog = true)
        {
            string m = title + ": " + message;
            if (sm_Application != null) sm_Application.WriteJournalComment(m, true);
            if (showDialog) TaskDialog.Show(title, message);
        }
    }
}
