/*
 * Request object for model operations, with Project and Model filled with empty placeholders so
 * the properties are never null when it is first created.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client;

public class ModelRequest : IModelRequest
{
    /// <summary>
    /// Empty ids are the markers: the service clients reject an empty project or model id, and
    /// UnsignedUri uses the model id to choose its address.
    /// </summary>
    public ModelRequest()
    {
        Project = new Project
        {
            Id = Guid.Empty,
            Name = string.Empty,
            Version = ProjectVersion.Undefined
        };

        Model = new Model
        {
            Id = Guid.Empty,
            Name = string.Empty,
            LineageURN = string.Empty,
            LogicalPath = string.Empty,
            LastUserEdited = string.Empty,
            LastTimeModified = DateTime.Now
        };
    }

    public Project Project { get; set; }

    public Model Model { get; set; }

    public bool IncludeDeletedModels { get; set; }

    public EndpointElement Endpoint { get; set; }

    /// <summary>
    /// A non-empty Model.Id selects the single-model address. Otherwise the request targets the
    /// project's model list, and IncludeDeletedModels is passed along to that address.
    /// </summary>
    public Uri UnsignedUri
    {
        get
        {
            if (Model.Id != Guid.Empty)
            {
                return UriStringBuilderHelper.GetUriForModel(Endpoint, Project.Id.ToString(), Model.Id);
            }
            return UriStringBuilderHelper.GetUriForModels(Endpoint, Project.Id.ToString(), IncludeDeletedModels);
        }
    }

    public int Action { get; set; }

    public IEnumerable<KeyValuePair<string, string>> Headers { get; set; }
}
