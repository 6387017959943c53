using System.Collections.Generic;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     Property keys for the error facet.
    /// </summary>
    public static class ErrorFacet
    {
        // common constants
        public const string FacetName = "error";

        // error constants
        public const string Code = "error_code";
        public const string Description = "error_description";
        public const string Traceback = "error_traceback";

        // descriptive constants
        public const string Context = "error_context";

        /// <summary>
        ///     Fields required by the error facet.
        /// </summary>
        public static IEnumerable<string> RequiredFields
        {
            get { return _requiredFields; }
        }

        // internals

        private static readonly string[] _requiredFields;

        static ErrorFacet()
        {
            // Only description and traceback are required; code and context are optional.
            _requiredFields = new[] {Description, Traceback};
        }
    }
}
