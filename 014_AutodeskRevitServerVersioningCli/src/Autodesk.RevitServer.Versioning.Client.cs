/*
 * Builds request URIs for a versioning web service and issues the HTTP calls that list a model's
 * version history, restore a model to an earlier version, publish the latest version and read
 * publish status. Each public method of VersioningServiceClient first asks UriStringBuilderHelper
 * for a URI. It then hands that URI, the caller's signFunc and the cancellation token to a GET,
 * PUT or DELETE helper inherited from ServiceClientBase. UriStringBuilderHelper starts every URI
 * from CreateStringBuilder, which reads the scheme, host, root segment and port from application
 * settings with fallbacks. Fixed segments from UriNames are then appended, followed by the
 * project, model and version values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Unity;

namespace Autodesk.RevitServer.Versioning.Client
{
    // Service client to call cloud service for versioning.
    internal class VersioningServiceClient : ServiceClientBase, IVersioningClient
    {
        public VersioningServiceClient()
        { }

        /// <summary>
        /// Sends a GET to the history URI and reads the reply as a ModelHistoryQueryResult. The
        /// criteria must not be null, because the URI builder reads its Order, Offset and Limit.
        /// ConfigureAwait(false) lets the continuation run without going back to the caller's
        /// synchronization context.
        /// </summary>
        public async Task<ModelHistoryQueryResult> GetModelVersionsAsync(Guid projectId, Guid modelId, ModelHistoryQueryCriteria criteria, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            Uri uri = UriStringBuilderHelper.GetUriForModelVersions(projectId, modelId, criteria);
            return await CreateHttpGetTask<ModelHistoryQueryResult>(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Restores by sending an HTTP DELETE to the versions/{n}-latest URI. It returns the raw
        /// HttpResponseMessage instead of a parsed result, so the caller must read the status
        /// itself.
        /// </summary>
        public async Task<HttpResponseMessage> RestoreModelVerion(Guid projectId, Guid modelId, int restoreToVer, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            Uri uri = UriStringBuilderHelper.GetUriForRestoreModelVersion(projectId, modelId, restoreToVer);
            return await CreateHttpDeleteTask(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes by sending an HTTP PUT whose body is string.Empty, typed as string, and reads
        /// the reply as a ModelVersionPublishResult. All identifying data travels in the URI.
        /// </summary>
        public async Task<ModelVersionPublishResult> PublishModelLatestVersionAsync(Guid projectId, Guid modelId, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            Uri uri = UriStringBuilderHelper.GetUriForPublishModelLatestVersion(projectId, modelId);
            return await CreateHttpPutTask<string, ModelVersionPublishResult>(uri, signFunc, string.Empty, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the publish status of every model in the project in a single GET. The reply is
        /// read as a dictionary keyed by model Guid.
        /// </summary>
        public async Task<IDictionary<System.Guid, ModelVersionPublishResult>> GetAllPublicModelStatusAsync(System.Guid projectId, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            Uri uri = UriStringBuilderHelper.GetUriForGetAllModelPublishStatus(projectId);
            return await CreateHttpGetTask<IDictionary<System.Guid, ModelVersionPublishResult>>(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the publish info of one given version. Unlike the restore call, the version is a
        /// plain path segment, so version 3 yields .../versions/3/public.
        /// </summary>
        public async Task<ModelVersionPublishResult> GetSpecificPublishedModelVersionInfo(System.Guid projectId, System.Guid modelId, int version, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            Uri uri = UriStringBuilderHelper.GetSpecificPublishedModelVersionInfo(projectId, modelId, version);
            return await CreateHttpGetTask<ModelVersionPublishResult>(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Helper to build URI for versioning service.
    /// </summary>
    internal class UriStringBuilderHelper
    {
        /// <summary>
        /// These are keys looked up in ConfigurationManager.AppSettings. The Default values below
        /// are used when a key is missing, empty or whitespace.
        /// </summary>
        private static readonly string VersioningServiceScheme = "VersioningServiceScheme";
        private static readonly string VersioningServiceHost = "VersioningServiceHost";
        private static readonly string VersioningServiceRoot = "VersioningServiceRoot";
        private static readonly string VersioningServicePort = "VersioningServicePort";
        private static readonly string DefaultScheme = "https";
        private static readonly string DefaultHost = "versioning-service.example";
        private static readonly string DefaultRoot = "versioningApi";
        /// <summary>
        /// This port fallback is assigned to the builder as is when the port setting is missing or
        /// blank.
        /// </summary>
        private static readonly int DefaultPort = -1;

        /// <summary>
        /// Create URI string builder with scheme, host, port and 'Root'.
        /// </summary>
        /// <returns></returns>
        public static UriStringBuilder CreateStringBuilder()
        {
            // A new builder is made on each call, so every URI method works on its own instance,
            // and the settings are read again each time. The root segment added here always
            // precedes the resource segments that callers append.
            UriStringBuilder builder = new UriStringBuilder();

            // read scheme, host, root, port from app.config.
            string scheme = ConfigurationManager.AppSettings[VersioningServiceScheme];
            // IsNullOrWhiteSpace covers both an absent key (null) and a blank value, so a setting
            // of "   " also falls back to the default scheme.
            if (string.IsNullOrWhiteSpace(scheme))
            {
                scheme = DefaultScheme;
            }
            builder.Scheme = scheme;

            string serviceHost = ConfigurationManager.AppSettings[VersioningServiceHost];
            if (string.IsNullOrWhiteSpace(serviceHost))
            {
                serviceHost = DefaultHost;
            }
            builder.Host = serviceHost;

            string serviceRoot = ConfigurationManager.AppSettings[VersioningServiceRoot];
            if (string.IsNullOrWhiteSpace(serviceRoot))
            {
                serviceRoot = DefaultRoot;
            }
            // The root is added as the first path component. With the default it gives a path
            // starting /versioningApi, before projects/... is appended by the caller.
            builder.PathComponents.Add(serviceRoot);

            // A non-numeric port setting makes Convert.ToInt32 throw FormatException, and a value
            // beyond int range throws OverflowException. A bad setting therefore makes every URI
            // build fail instead of falling back to the default.
            if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[VersioningServicePort]))
                builder.Port = DefaultPort;
            else
                builder.Port = Convert.ToInt32(ConfigurationManager.AppSettings[VersioningServicePort]);

            return builder;
        }

        /// <summary>
        /// For model version resource as below:
        /// https://[Host]:[Port]/[Root]/projects/{PROJECT_ID}/models/{MODEL_ID}/history?orderBy=[ORDER BY VALUE]&offset=[OFFSET VALUE]&limit=[LIMIT VALUE]
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public static Uri GetUriForModelVersions(Guid projectId, Guid modelId, ModelHistoryQueryCriteria criteria)
        {
            // The path is appended in the order projects, project id, models, model id, history.
            // Guid.ToString() writes the default hyphenated 36-character form.
            UriStringBuilder builder = CreateStringBuilder();

            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.History);

            // orderBy is always sent, using whatever text criteria.Order.ToString() yields.
            builder.QueryComponents.Add(UriNames.OrderBy, criteria.Order.ToString());

            // Only -1 means "not set", so the parameter is left out; any other value, even another
            // negative one, is sent. For example, Offset 20 with Limit -1 yields
            // orderBy=...&offset=20 and no limit parameter.
            if (criteria.Offset != -1)
            {
                builder.QueryComponents.Add(UriNames.Offset, criteria.Offset.ToString());
            }

            if (criteria.Limit != -1)
            {
                builder.QueryComponents.Add(UriNames.Limit, criteria.Limit.ToString());
            }

            return builder.ToUri();
        }

        /// <summary>
        /// For restoring to a specific model version:
        /// https://[Host]:[Port]/[Root]/projects/{PROJECT_ID}/models/{MODEL_ID}/versions/{VERSION_NUM}-latest
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="restoreToVersion"></param>
        /// <returns></returns>
        public static Uri GetUriForRestoreModelVersion(Guid projectId, Guid modelId, int restoreToVersion)
        {
            UriStringBuilder builder = CreateStringBuilder();

            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.Versions);
            // The version and the suffix form one segment with no separator, so restoreToVersion 5
            // gives .../versions/5-latest. No range check is made, so 0 or -2 go into the URI
            // unchanged, for example -2-latest.
            builder.PathComponents.Add(restoreToVersion.ToString() + UriNames.ToLatest);

            return builder.ToUri();
        }

        /// <summary>
        /// For publish a version as the last public version
        /// https://[Host]:[Port]/[Root]/projects/{PROJECT_ID}/models/{MODEL_ID}/versions/latest/public
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public static Uri GetUriForPublishModelLatestVersion(Guid projectId, Guid modelId)
        {
            UriStringBuilder builder = CreateStringBuilder();

            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());

            // versions/latest/public is a fixed path that takes no version number, so the target
            // is always the latest version.
            builder.PathComponents.Add(UriNames.Versions);
            builder.PathComponents.Add(UriNames.Latest);
            builder.PathComponents.Add(UriNames.Public);

            return builder.ToUri();
        }

        /// <summary>
        /// For query all models' publish status
        /// https://[Host]:[Port]/[Root]/projects/{PROJECT_ID}/models/all/public
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public static Uri GetUriForGetAllModelPublishStatus(System.Guid projectId)
        {
            UriStringBuilder builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            // The literal segment all stands where a model id would go, giving
            // .../models/all/public.
            builder.PathComponents.Add(UriNames.All);
            builder.PathComponents.Add(UriNames.Public);
            return builder.ToUri();
        }

        /// <summary>
        /// For query a specific model's specific version's publish info
        /// https://[Host]:[Port]/[Root]/projects/{PROJECT_ID}/models/{MODEL_ID}/versions/{MODEL_VERSION}/public
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Uri GetSpecificPublishedModelVersionInfo(System.Guid projectId, System.Guid modelId, int version)
        {
            // This shares its prefix with the restore URI, but the version is a segment of its
            // own, followed by public.
            UriStringBuilder builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.Versions);
            builder.PathComponents.Add(version.ToString());
            builder.PathComponents.Add(UriNames.Public);
            return builder.ToUri();
        }
    }

    /// <summary>
    /// Interface for client to access versioning.
    /// </summary>
    public interface IVersioningClient
    {
        /// <summary>
        /// Query model version history with criteria.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="criteria"></param>
        /// <param name="signFunc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ModelHistoryQueryResult> GetModelVersionsAsync(System.Guid projectId, System.Guid modelId, ModelHistoryQueryCriteria criteria, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Restore to a specific version.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="restoreToVer"></param>
        /// <param name="signFunc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<HttpResponseMessage> RestoreModelVerion(System.Guid projectId, System.Guid modelId, int restoreToVer, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Publish the version as latest.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="signFunc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ModelVersionPublishResult> PublishModelLatestVersionAsync(System.Guid projectId, System.Guid modelId, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get publish status for all models in a project
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="signFunc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IDictionary<System.Guid, ModelVersionPublishResult>> GetAllPublicModelStatusAsync(System.Guid projectId, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get the specific version of one model's public version info
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modelId"></param>
        /// <param name="version"></param>
        /// <param name="signFunc"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ModelVersionPublishResult> GetSpecificPublishedModelVersionInfo(System.Guid projectId, System.Guid modelId, int version, Func<string, int, string> signFunc, CancellationToken cancellationToken = default(CancellationToken));
    }

    #region Uri names.

    /// <summary>
    /// These are the path segments and query names shared by the URI builders. Changing one changes
    /// every URI that uses it.
    /// </summary>
    internal static class UriNames
    {
        public const string ProjectsPath = "projects";
        public const string ModelsPath = "models";
        public const string History = "history";
        public const string Submitters = "submitters";
        public const string StartTime = "startTime";
        public const string EndTime = "endTime";
        public const string OrderBy = "orderBy";
        public const string Offset = "offset";
        public const string Limit = "limit";
        public const string Versions = "versions";
        /// <summary>
        /// This is a suffix, not a segment of its own: GetUriForRestoreModelVersion joins it
        /// directly to the version number.
        /// </summary>
        public const string ToLatest = "-latest";
        public const string Latest = "latest";
        public const string Public = "public";

        /// <summary>
        /// Used in place of a model id to address every model of a project.
        /// </summary>
        public const string All = "all";
    }
    #endregion
}
