// Stand-in for the model service's data contracts (vendor library, not served): plain data, only the members the
// cache service core (008) uses.
using System;
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    public class GUIDValue
    {
        public GUIDValue(Guid guid) { GUID = guid; }
        public Guid GUID { get; set; }
        public override bool Equals(object obj) => obj is GUIDValue other && other.GUID == GUID;
        public override int GetHashCode() => GUID.GetHashCode();
        public override string ToString() => GUID.ToString();
    }

    public class ModelIdentity
    {
        public ModelIdentity(GUIDValue identityGuid) { IdentityGUID = identityGuid; }
        public GUIDValue IdentityGUID { get; set; }
    }

    public class EpisodeGuid
    {
        public static readonly EpisodeGuid Invalid = new EpisodeGuid(new GUIDValue(Guid.Empty));
        public EpisodeGuid(GUIDValue value) { GUIDValue = value; }
        public GUIDValue GUIDValue { get; set; }
    }

    public class VersionNumber : IComparable<VersionNumber>
    {
        public VersionNumber(int version) : this(version, 0) { }
        public VersionNumber(int version, int minorVersion) { Version = version; MinorVersion = minorVersion; }
        public int Version { get; set; }
        public int MinorVersion { get; set; }
        public int CompareTo(VersionNumber other) =>
            Version != other.Version ? Version.CompareTo(other.Version) : MinorVersion.CompareTo(other.MinorVersion);
        public override string ToString() => $"{Version}.{MinorVersion}";
    }

    public class ModelHistoryCheckInfo
    {
        public ModelHistoryCheckInfo(EpisodeGuid latestEpisodeGuid, GUIDValue clientModelGuid)
        {
            LatestEpisodeGuid = latestEpisodeGuid;
            ClientModelGuid = clientModelGuid;
        }
        public EpisodeGuid LatestEpisodeGuid { get; set; }
        public GUIDValue ClientModelGuid { get; set; }
    }

    /// <summary>
    ///     A model version; versions sort by number.
    /// </summary>
    public class ModelVersion : IComparable<ModelVersion>
    {
        public static readonly ModelVersion MaxModelVersion = new ModelVersion(new VersionNumber(int.MaxValue),
            new ModelHistoryCheckInfo(EpisodeGuid.Invalid, new GUIDValue(Guid.Empty)));
        public ModelVersion(VersionNumber version, ModelHistoryCheckInfo historyCheckInfo)
        {
            Version = version;
            HistoryCheckInfo = historyCheckInfo;
        }
        public VersionNumber Version { get; set; }
        public ModelHistoryCheckInfo HistoryCheckInfo { get; set; }
        public int CompareTo(ModelVersion other) => Version.CompareTo(other.Version);
        public override string ToString() => Version.ToString();
    }

    public class ResourceId
    {
        public int ResourceNumber { get; set; }
        public string ResourceType { get; set; }
    }

    /// <summary>
    ///     One stored resource of a model version; resources sort by revision, number and type.
    /// </summary>
    public class ModelDataResourceInfo : IComparable<ModelDataResourceInfo>
    {
        public int Revision { get; set; }
        public ResourceId ResourceId { get; set; }
        public string ResourceFileName { get; set; }
        public int CompareTo(ModelDataResourceInfo other)
        {
            var result = Revision.CompareTo(other.Revision);
            if (result == 0) result = ResourceId.ResourceNumber.CompareTo(other.ResourceId.ResourceNumber);
            return result != 0 ? result : string.CompareOrdinal(ResourceId.ResourceType, other.ResourceId.ResourceType);
        }
        public override string ToString() => $"{ResourceFileName} ({Revision}|{ResourceId?.ResourceNumber}|{ResourceId?.ResourceType})";
    }

    public class ModelDataResourceMetadata
    {
    }

    /// <summary>
    ///     The resources of each version, versions in ascending order.
    /// </summary>
    public class ModelDataResourceMap : SortedDictionary<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>>
    {
    }

    public enum ModelLocationType
    {
        OSS
    }

    public class ModelLocation
    {
        public ModelLocation(string hubGuid, string projectGuid, ModelLocationType modelLocationType, string region)
        {
            HubGuid = hubGuid;
            ProjectGuid = projectGuid;
            ModelLocationType = modelLocationType;
            Region = region;
        }
        public string HubGuid { get; set; }
        public string ProjectGuid { get; set; }
        public ModelLocationType ModelLocationType { get; set; }
        public string Region { get; set; }
    }

    public class ModelMissingFault { }

    public class ModelIncompatibleRollbackFault { }
}

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
    public class ModelDataAccessToken
    {
        public static readonly ModelDataAccessToken ModelDataAccessNoUpdateToken = new ModelDataAccessToken(Guid.Empty);
        public ModelDataAccessToken(Guid accessGuid) { AccessGuid = accessGuid; }
        public Guid AccessGuid { get; set; }
    }

    public enum ReadDataOption
    {
        UpdateEpisodes
    }
}

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    public class ServiceModelSessionToken
    {
        public ServiceModelSessionToken(ModelIdentity modelIdentity, string ssoUserName, string oxygenUserId, string oxygenAccessToken,
            string machineName, string operationGuid, string imsAuthKey, string imsUserId, string projectGuid)
        {
            ModelIdentity = modelIdentity;
            SSO_UserName = ssoUserName;
            OxygenUserId = oxygenUserId;
            OxygenAccessToken = oxygenAccessToken;
            MachineName = machineName;
            OperationGUID = operationGuid;
            ImsAuthKey = imsAuthKey;
            ImsUserId = imsUserId;
            ProjectGuid = projectGuid;
        }
        public ModelIdentity ModelIdentity { get; set; }
        public string SSO_UserName { get; set; }
        public string OxygenUserId { get; set; }
        public string OxygenAccessToken { get; set; }
        public string MachineName { get; set; }
        public string OperationGUID { get; set; }
        public string ImsAuthKey { get; set; }
        public string ImsUserId { get; set; }
        public string ProjectGuid { get; set; }
        public string ModelVersionUrn { get; set; }
        public ModelLocation ModelLocation { get; set; }
    }
}

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization
{
    public class UnauthorizedResourceFault { }
}

namespace Autodesk.C4R.Model.Common.ClientServer.DataContract.Message
{
    public class BeginReadDataRequestMessage
    {
        public ServiceModelSessionToken SessionToken { get; set; }
        public ModelVersion RequestedVersionFrom { get; set; }
        public ModelVersion RequestedVersionTo { get; set; }
        public ReadDataOption ReadOption { get; set; }
    }

    public class BeginReadDataResponseMessage
    {
        public ModelDataResourceMap ModelDataResourceMap { get; set; }
        public ModelDataAccessToken DataAccessToken { get; set; }
    }
}
