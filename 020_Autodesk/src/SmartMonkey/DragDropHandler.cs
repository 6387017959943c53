namespace Autodesk.SmartMonkey
{
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.SmartMonkey.DBAPI;

    /// <summary>
    /// The drag drop handler
    /// </summary>
    internal class DragDropHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DragDropHandler" /> class.
        /// </summary>
        protected DragDropHandler()
        {
        }

        /// <summary>
        /// get the DragDropHandler
        /// </summary>
        /// <param name="sourceControl">the source control</param>
        /// <param name="sourceControlData">the source control data</param>
        /// <param name="targetControl">the target control data</param>
        /// <param name="targetControlData">the target control data</param>
        /// <param name="e">the parameter value</param>
        /// <returns>the DragDropHandler</returns>
        public static DragDropHandler GetDragDropHandler(
            Control sourceControl,
            object sourceControlData,
            Control targetControl,
            object targetControlData,
            DragEventArgs e)
        {
            // Factories are tried in order, and the first one that recognises the source and
            // target wins. Contact drops are checked before category reordering.
            DragDropHandler handler;
            handler = DragCategoryUserToOtherCategoryHandler.CreateDragDropHandler(
                                       sourceControl, sourceControlData, targetControl, targetControlData, e);
            if (handler != null)
            {
                return handler;
            }

            handler = DragCategoryToOtherCategoryHandler.CreateDragDropHandler(
                                       sourceControl, sourceControlData, targetControl, targetControlData, e);
            if (handler != null)
            {
                return handler;
            }

            // Neither factory matched this pair of controls, so callers must handle a null
            // handler.
            return null;
        }

        /// <summary>
        /// Handles the drag drop.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        public virtual void DoDragDrop(DragEventArgs e)
        {
          
        }
    }
}
