/*
 * Defines the property keys for the skybase and skyclient log facets that the LogItem setters
 * write, and lists for each facet the keys it treats as required.
 */
using System.Collections.Generic;

namespace Autodesk.C4R.Client.Diagnostics
{
    public static class SkyBaseFacet
    {
        public const string FacetName = "skybase";
        public const string ModelSize = "skybase_model_size_bytes";
        public const string ModelGuid = "skybase_model_guid";
        public const string CorrelationId = "skybase_correlation_id";
        public const string ProjectGuid = "skybase_project_guid";
        /// <summary>
        /// Model size, model GUID and project GUID are required; the correlation id is left out and
        /// stays optional.
        /// </summary>
        private static readonly string[] _requiredFields = {ModelSize, ModelGuid, ProjectGuid};

        public static IEnumerable<string> RequiredFields => _requiredFields;
    }

    public static class SkyClientFacet
    {
        public const string FacetName = "skyclient";
        public const string NumberOfElements = "skyclient_element_count";
        public const string NumberOfCollaborators = "skyclient_collaborator_count";
        public const string Delta = "skyclient_model_delta";
        public const string TimeDuration = "skyclient_time_duration";
        /// <summary>
        /// Only element and collaborator counts are required; delta and time duration are optional.
        /// </summary>
        private static readonly string[] _requiredFields = {NumberOfElements, NumberOfCollaborators};

        public static IEnumerable<string> RequiredFields => _requiredFields;
    }
}
