/*
 * Carries the project id, model id, optional version URN and optional region handed to event
 * sources. Each longer constructor chains to the shorter one and sets one more value. A non-empty
 * VersionUrn routes the model to the default source only.
 */
using System;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public class ActivityModelInfo
    {
        public ActivityModelInfo(Guid projectId, Guid modelId)
        {
            ProjectId = projectId;
            ModelId = modelId;
        }

        public ActivityModelInfo(Guid projectId, Guid modelId, string versionUrn) : this(projectId, modelId)
        {
            VersionUrn = versionUrn;
        }

        public ActivityModelInfo(Guid projectId, Guid modelId, string versionUrn, string region) : this(projectId, modelId, versionUrn) 
        {
            Region = region;
        }

        public Guid ProjectId { get; }

        public Guid ModelId { get; }

        public string VersionUrn { get; }

        public string Region { get; }
    }
}
