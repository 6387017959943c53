using System;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Provide operation result about Project like add or remove user
    /// </summary>
    public class ProjectOpResult
    {
        /// <summary>
        /// This mirrors GroupOpResult, but with auto-properties.
        /// </summary>
        public bool OpResult { get; set; }

        public string OpMessage { get; set; }

        public SystemException Exception { get; set; }
    }
}
