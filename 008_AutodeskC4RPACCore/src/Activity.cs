namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    ///  Describes possible activities PAC can be informed about.
    /// </summary>
    public enum Activity
    {
        /// <summary>
        /// Indicates that the model is beeing touched. Continue to serve requests for model elements and keep model Open event.
        /// </summary>
        Touch,

        /// <summary>
        /// Indicates that the model is Opened.
        /// </summary>
        OpenModel,        

        /// <summary>
        /// Indicates that the model is Closed and subscribtion should be removed.
        /// </summary>
        CloseModel,       

        /// <summary>
        /// Indicates that the background SWC started.
        /// </summary>
        BeginSync,

        /// <summary>
        /// Indicates that the background SWC completed.
        /// </summary>
        EndSync  ,

        /// <summary>
        /// Indicates that revit request pac to stream model this is only needed if PAC is configured to stream
        /// </summary>
        RequestStream      
    }
}
