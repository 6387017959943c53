// The project browser's (006) model services for the host example: their stand-in (stubs/ModelServices),
// started where the App.config points the add-in, holding one project of two models with a short history.
using System;
using System.Configuration;
using System.Linq;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;

namespace AddInHost
{
    internal static class ModelServices
    {
        /// <summary>Starts the stand-in and stores the project; it serves until the host exits.</summary>
        public static void Start()
        {
            int port = int.Parse(ConfigurationManager.AppSettings["VersioningServicePort"]);
            var server = new global::ModelServices.ModelServiceHost(port);
            var project = new Project { Id = Guid.NewGuid(), Name = "Tower", Version = ProjectVersion.V7 };
            server.Projects.Add(project);
            server.Models[project.Id] = new[] { "Core", "Shell" }.Select(n => new Model { Id = Guid.NewGuid(), Name = n, Users = new[] { "bob" } }).ToList();
            foreach (Model model in server.Models[project.Id])
            {
                server.Versions[model.Id] = Enumerable.Range(1, 3)
                    .Select(v => new ModelHistoryItem { Version = v, User = "bob", Time = DateTime.UtcNow, Comment = "sync " + v }).ToList();
            }
            server.Users[Environment.UserName] = new User { Id = Environment.UserName, IsAuthorized = true };
            Console.WriteLine("Model services on 127.0.0.1:" + port + ": project Tower, models Core, Shell");
        }
    }
}
