/*
 * Request object for listing projects. Its URI is built from the endpoint and a set of project
 * versions that starts empty and can be filled before the request is sent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client;

public class GetAllProjectsRequest : IRequest
{
    public GetAllProjectsRequest()
    {
        ProjectVersions = new HashSet<ProjectVersion>();
    }
    public ISet<ProjectVersion> ProjectVersions { get; set; }

    public Project Project { get; set; }

    public EndpointElement Endpoint { get; set; }

    /// <summary>
    /// Rebuilt on every read, so changes to Endpoint or ProjectVersions after construction still
    /// show up. Project has no part in this URI.
    /// </summary>
    public Uri UnsignedUri
    {
        get
        {
            return UriStringBuilderHelper.GetUrlForProjects(Endpoint, ProjectVersions);
        }
    }

    public int Action { get; set; }

    public IEnumerable<KeyValuePair<string, string>> Headers { get; set; }
}
