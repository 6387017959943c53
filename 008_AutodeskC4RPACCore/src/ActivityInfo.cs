using System;
using Autodesk.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// One activity the host reported, with its time. The host's context is '|'-separated:
    /// model|project|region|version URN|Forge project id; the later parts may be missing. A model with
    /// both a version URN and a Forge project id is a controlled link. Only the activity, its context
    /// and its time are kept in the breadcrumb; the rest is read from the context.
    /// </summary>
    public class ActivityInfo
    {
        public ActivityInfo(Activity activity, string activityContext)
            : this(activity, activityContext, DateTime.UtcNow)
        {
        }

        [JsonConstructor]
        public ActivityInfo(Activity activity, string activityContext, DateTime timeStamp)
        {
            Activity = activity;
            ActivityContext = activityContext;
            TimeStamp = timeStamp;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public Activity Activity { get; }

        public string ActivityContext { get; }

        public DateTime TimeStamp { get; }

        [JsonIgnore]
        public string ModelGuidAsString => Part(0);

        [JsonIgnore]
        public string ProjectGuidAsString => Part(1);

        /// <summary>
        /// The model's region, the default one when the context names none.
        /// </summary>
        [JsonIgnore]
        public string Region => string.IsNullOrWhiteSpace(Part(2)) ? PacUtils.DefaultRegion : Part(2);

        [JsonIgnore]
        public Maybe<string> VersionUrn => string.IsNullOrWhiteSpace(Part(3)) ? Maybe.Empty<string>() : Part(3);

        [JsonIgnore]
        public Maybe<ControlledLinkInformation> ControlledLinkInformation =>
            VersionUrn.HasValue && !string.IsNullOrWhiteSpace(Part(4))
                ? new ControlledLinkInformation { ForgeProjectId = Part(4), VersionUrn = VersionUrn.Value }
                : Maybe.Empty<ControlledLinkInformation>();

        private string Part(int index)
        {
            var parts = ActivityContext?.Split('|');
            return parts != null && index < parts.Length ? parts[index].Trim() : null;
        }
    }
}
