using System;
using System.Configuration;
using System.Linq;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.RevitServer.Versioning.Client;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using ModelServices;

namespace ModelBrowse
{
    /// <summary>
    ///     Starts the local stand-in of the model management and versioning services on the port of the appSettings,
    ///     stores two projects in it, then lists the projects, their models and each model's history through the clients.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            using (var server = new ModelServiceHost(int.Parse(ConfigurationManager.AppSettings["VersioningServicePort"])))
            {
                // Tower gets two models and Bridge one, so three histories are listed in total.
                Store(server, "Tower", ProjectVersion.V7, "Core", "Shell");
                Store(server, "Bridge", ProjectVersion.V4, "Deck");

                // Built from the server's own Port, so the clients reach this host rather than a
                // configured address.
                var endpoint = new EndpointElement { Scheme = "http", Host = "127.0.0.1", Port = server.Port, Path = "management" };
                var factory = new ManagementClientFactory();
                var versioning = new VersioningClientFactory().CreateVersioningClient();
                foreach (var project in factory.CreateProjectClient().GetAll(new GetAllProjectsRequest { Endpoint = endpoint }).Result)
                {
                    Console.WriteLine($"project {project.Name} ({project.Version})");
                    foreach (var model in factory.CreateModelClient().GetAll(new ModelRequest { Endpoint = endpoint, Project = project }).Result)
                    {
                        Console.WriteLine($"  model {model.Name}, borrowed by {string.Join(", ", model.Users)}");
                        // The token callback returns a fixed bearer string, whatever the URI and
                        // action.
                        var history = versioning.GetModelVersionsAsync(project.Id, model.Id, new ModelHistoryQueryCriteria(), (uri, action) => "Bearer example").Result;
                        foreach (var item in history.Result)
                        {
                            Console.WriteLine($"    version {item.Version} by {item.User}: {item.Comment}");
                        }
                    }
                }
            }

            return 0;
        }

        private static void Store(ModelServiceHost server, string name, ProjectVersion version, params string[] models)
        {
            var project = new Project { Id = Guid.NewGuid(), Name = name, Version = version };
            server.Projects.Add(project);
            // Each model lists ann as its only user, which the listing shows as borrowed by ann.
            server.Models[project.Id] = models.Select(m => new Model { Id = Guid.NewGuid(), Name = m, Users = new[] { "ann" } }).ToList();
            foreach (var model in server.Models[project.Id])
            {
                // Versions 1 to 3, with users alternating by parity: 1 is ann, 2 is bob, 3 is ann,
                // and the comments are sync 1 to sync 3.
                server.Versions[model.Id] = Enumerable.Range(1, 3)
                    .Select(v => new ModelHistoryItem { Version = v, User = v % 2 == 0 ? "bob" : "ann", Time = DateTime.UtcNow, Comment = "sync " + v }).ToList();
            }
        }
    }
}
