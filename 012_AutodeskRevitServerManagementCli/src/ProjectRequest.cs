/*
 * Request object for a single project, with an empty placeholder project so Project is never null
 * when it is first created.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client;

public class ProjectRequest : IRequest
{
    /// <summary>
    /// The placeholder's Version is Undefined, so Update rejects this request until a real version
    /// is set.
    /// </summary>
    public ProjectRequest()
    {
        Project = new Project
        {
            Id = Guid.Empty,
            Name = string.Empty,
            Version = ProjectVersion.Undefined
        };
    }

    public Project Project { get; set; }

    public EndpointElement Endpoint { get; set; }

    /// <summary>
    /// Built from the endpoint and the project id on every read.
    /// </summary>
    public Uri UnsignedUri
    {
        get
        {
            return UriStringBuilderHelper.GetUrlForProject(Endpoint, Project.Id.ToString());
        }
    }
    public int Action { get; set; }

    public IEnumerable<KeyValuePair<string, string>> Headers { get; set; }
}
