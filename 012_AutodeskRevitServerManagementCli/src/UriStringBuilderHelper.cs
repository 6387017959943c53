using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    /// Contains a static methods to build Uris for models service requests. 
    /// Query strings and path components are unescaped, use this class to build appropriate request Uri. 
    /// </summary>
    internal static class UriStringBuilderHelper
    {
        /// <summary>
        /// Create a <see cref="UriStringBuilder"/> for building the given enpoint..
        /// </summary>
        /// <param name="endpoint">the endpoint information</param>
        /// <returns>the builder</returns>
        public static UriStringBuilder CreateStringBuilder(EndpointElement endpoint)
        {
            // Scheme and host are required; port and path pass through unchecked.
            Guard.IsNullOrWhiteSpace(endpoint.Scheme, "endpoint");
            Guard.IsNullOrWhiteSpace(endpoint.Host, "endpoint");

            var result = new UriStringBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path);
            return result;
        }

        /// <summary>
        /// Get WL server URI for a Model.
        /// </summary>
        /// <param name="endpoint">the endpoint information</param>
        /// <param name="projectId">the project Id</param>
        /// <param name="includeDeletedModels">true to return all deleted models</param>
        /// <returns>the models WL URI</returns>
        public static Uri GetUriForModels(EndpointElement endpoint, string projectId, bool includeDeletedModels = false)
        {
            var uriStringBuilder = CreateStringBuilder(endpoint);
            uriStringBuilder.PathComponents.Add("projects");
            // projectId is added as an unescaped path component; the builder handles escaping.
            uriStringBuilder.PathComponents.Add(projectId);
            uriStringBuilder.PathComponents.Add("models");
            if (includeDeletedModels)
            {
                // The flag is only added when true; without it the server lists only models that
                // are not deleted.
                uriStringBuilder.QueryComponents["deletedModels"] = "true";
            }
            return uriStringBuilder.ToUri();
        }

        /// <summary>
        /// Get WL server URI for a Model.
        /// </summary>
        /// <param name="endpoint">the endpoint information</param>
        /// <param name="projectId">the project Id</param>
        /// <param name="modelId">the model Id</param>
        /// <returns>the model WL URI</returns>
        public static Uri GetUriForModel(EndpointElement endpoint, string projectId, Guid modelId)
        {
            var uriStringBuilder = CreateStringBuilder(endpoint);
            uriStringBuilder.PathComponents.Add("projects");
            uriStringBuilder.PathComponents.Add(projectId);
            uriStringBuilder.PathComponents.Add("models");
            uriStringBuilder.PathComponents.Add(modelId.ToString());
            return uriStringBuilder.ToUri();
        }

        /// <summary>
        /// Get URI for the projects with specific versions (if version set is empty, get all). 
        /// </summary>
        /// <param name="endpoint">the endpoint information</param>
        /// <param name="versions">accepted versions</param>
        /// <returns></returns>
        public static Uri GetUrlForProjects(EndpointElement endpoint, ISet<ProjectVersion> versions)
        {
            var uriStringBuilder = CreateStringBuilder(endpoint);
            uriStringBuilder.PathComponents.Add("projects");
            // The versions are joined by enum name, so an empty set leaves out the filter and all
            // projects are returned. For example, V1 and V7 give "filter[version]=V1,V7".
            var acceptedVersions = versions.Select(x => x.ToString());
            if (acceptedVersions.Any())
            {
                var filterQuery = string.Join(",", acceptedVersions);
                uriStringBuilder.QueryComponents.Add("filter[version]", filterQuery);
            }

            return uriStringBuilder.ToUri();
        }

        /// <summary>
        /// Get URI for the project.
        /// </summary>
        /// <param name="endpoint">the endpoint information</param>
        /// <param name="projectId">the project Id</param>
        /// <returns>The project URI</returns>
        public static Uri GetUrlForProject(EndpointElement endpoint, string projectId)
        {
            var uriStringBuilder = CreateStringBuilder(endpoint);
            uriStringBuilder.PathComponents.Add("projects");
            uriStringBuilder.PathComponents.Add(projectId);
            return uriStringBuilder.ToUri();
        }

        /// <summary>
        /// Get URI for the user.
        /// </summary>
        /// <param name="endpoint">the endpoint information</param>
        /// <param name="userId">the user Id</param>
        /// <returns>The user URI</returns>
        public static Uri GetUrlForUser(EndpointElement endpoint, string userId)
        {
            // userId is ignored; the path is always users/@me, and the user is identified through
            // the x-ads-ctx-user header instead.
            var uriStringBuilder = CreateStringBuilder(endpoint);
            uriStringBuilder.PathComponents.Add("users");
            // "@me" is the current user Id.
            uriStringBuilder.PathComponents.Add("@me");
            return uriStringBuilder.ToUri();
        }
    }
}
