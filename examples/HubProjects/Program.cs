/*
 * Seeds a local hub server, then reads it back through the A360 clients: the hubs, and each hub's
 * projects looked up by its site URL, keeping the first project listed. A file is then uploaded to
 * that project under its file name, titled without the extension. When no path is given, a temp
 * file example.rvt holding short text is written first. The server is opened on the port of the
 * hub address that a GetHubsRequest carries, so the clients reach it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Dorvanex.A360Client;
using Autodesk.Dorvanex.A360Client.DataClient;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.HubClient;
using Autodesk.Dorvanex.A360Client.ProjectClient;
using HubService;

namespace HubProjects
{
    /// <summary>
    /// Starts the replacement hub service on the registry address of App.config with one team hub and two
    /// projects, lists the hubs and their projects, and uploads the file given (or a small one) to the first project.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The port comes from the address a new GetHubsRequest targets, which is where the hub
            // client sends its requests.
            using (var server = new HubServer(new GetHubsRequest("token").Hub.Port))
            {
                // This consumer key and secret match the credentials the clients use below.
                server.Consumers["example-key"] = "example-secret";
                var team = server.AddHub("Example hub", HubEdition.Business, "me");
                server.AddProject(team, "p1", "Tower");
                server.AddProject(team, "p2", "Bridge");

                var credentials = new BasicCredentials("example-key", "example-secret");
                var projects = A360ClientFactory.CreateProjectClient(credentials);
                Project first = null;
                foreach (var hub in A360ClientFactory.CreateHubClient(credentials).GetHubsAsync(new GetHubsRequest("my-token")).Result.Hubs)
                {
                    Console.WriteLine("hub {0} ({1}) at {2}", hub.Name, hub.Edition, hub.SiteUrl);
                    foreach (var project in projects.GetProjectsAsync(new GetProjectsRequest("my-token", hub.SiteUrl)).Result.Projects)
                    {
                        Console.WriteLine("  project {0}: {1}", project.Id, project.Name);
                        // ?? keeps the first project seen across all hubs; later ones don't
                        // replace it.
                        first = first ?? project;
                    }
                }

                var file = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "example.rvt");
                if (args.Length == 0) File.WriteAllText(file, "example model");
                var upload = new UploadFilesWithFolderRequest(new AccessTokenIdentity("my-token"), first.Hub.SiteUrl, first.Id,
                    new Dictionary<string, string> { { Path.GetFileName(file), file } }) { Title = Path.GetFileNameWithoutExtension(file) };
                var stored = A360ClientFactory.CreateDataClient(credentials).UploadFilesAsync(upload).Result;
                // Prints what the data client returned: the stored name, latest version number,
                // title and permanent link.
                Console.WriteLine("uploaded {0} to {1}: version {2} of \"{3}\" at {4}", stored.FileName, first.Name, stored.LatestVersionNo, stored.Title, stored.PermanentLinkUrl);
                return 0;
            }
        }
    }
}
