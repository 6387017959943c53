/*
 * Queries the cloud document service for hubs, their projects, and the models under each project's
 * folders whose item type is C4R_ITEM_TYPE. GetHubs lists hubs. GetHubProjects runs one paged
 * project listing per hub. GetProjectModelGuids walks the folder tree and hands each matching
 * model version to a caller-supplied callback instead of returning a list. Both fan-outs go
 * through a ParallelTaskQueue created with MAX_PARALLEL_REQUESTS. Every request is checked with
 * CollaborateUtils.CheckRequestSuccess before its Result is read, and failures give an empty
 * result, null or an early return.
 */
using Autodesk.C4R.Client;
using Autodesk.C4R.Client.Entities;
using Autodesk.C4R.Client.Forge;
using Autodesk.C4R.Client.Forge.Model;
using Autodesk.C4R.Client.Forge.Model.Generic;
using Autodesk.C4R.Model.Client.Apis;
using Autodesk.C4R.Model.Client.Generic;
using Autodesk.Extensions;
using Autodesk.JsonApi.Model;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.Revit.UI.CollaborateBrowserNative.Service;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Revit.UI.CollaborateBrowser.Services
{
    static class ForgeClientHelper
    {
        /// <summary>
        /// Parallelism limit handed to both ParallelTaskQueue instances.
        /// </summary>
        private const int MAX_PARALLEL_REQUESTS = 12;
        /// <summary>
        /// Compared with extension.type on folder items and on their versions to pick out models.
        /// </summary>
        private const string C4R_ITEM_TYPE = "items:autodesk.bim360:C4RModel";
        private const string C4R_VERSION_TYPE = "versions:autodesk.bim360:C4RModel";
        private const string SINGLEUSER_MODEL_TYPE = "singleuser";

        public static async Task<IEnumerable<Hub>> GetHubs()
        {
            CollaborateBrowserApplication.JournalComments("ForgeClientHelper.GetHubs", "get hubs");

            IForgeClient forgeClient = await CollaborateUtils.GetForgeClientAsync().ConfigureAwait(false);
            if (forgeClient == null)
                return Enumerable.Empty<Hub>();

            var request = new GetHubsRequest();
            var requestTask = forgeClient.GetHubsAsync(request);
            // WhenAny waits for the request to finish without rethrowing its exception. A faulted
            // or cancelled request is therefore judged by CheckRequestSuccess instead of throwing
            // here.
            await Task.WhenAny(requestTask).ConfigureAwait(false);

            if (!CollaborateUtils.CheckRequestSuccess("ForgeClientHelper.GetHubs", "get hubs", requestTask))
                return Enumerable.Empty<Hub>();

            return requestTask.Result.Hubs;
        }

        /// <summary>
        /// Returns one tuple per hub whose listing succeeded. Hubs whose region has no client, or
        /// whose paging failed, are dropped rather than given an empty list.
        /// </summary>
        public static async Task<IEnumerable<Tuple<Hub, IEnumerable<ProjectInformation>>>> GetHubProjects(IEnumerable<Hub> hubs, bool onlyWithC4RProject)
        {
            CollaborateBrowserApplication.JournalComments("ForgeClientHelper.GetHubProjects", "get projects");

            // The queue gets the per-hub fetch as its work function and is disposed once every
            // result has been drained.
            using (var taskQueue = ParallelTaskQueue.Create<Hub, Task<IEnumerable<ProjectInformation>>>(MAX_PARALLEL_REQUESTS, (hub, token) => GetHubProjects(hub, onlyWithC4RProject, token)))
            {
                foreach (var hub in hubs)
                {
                    taskQueue.Enqueue(hub);
                }

                var foundProjects = new List<Tuple<Hub, IEnumerable<ProjectInformation>>>();

                while (!taskQueue.IsEmpty)
                {
                    // Dequeue yields the hub together with its fetch task, which keeps each
                    // project list paired with its hub.
                    var (hub, task) = await taskQueue.Dequeue().ConfigureAwait(false);
                    var projects = await task.ConfigureAwait(false);
                    if (projects != null)
                        foundProjects.Add(new Tuple<Hub, IEnumerable<ProjectInformation>>(hub, projects));
                }

                return foundProjects;
            }
        }

        /// <summary>
        /// Pages through one hub's projects, 200 per request. Returns null if the region has no
        /// client or any page fails, discarding pages already read.
        /// </summary>
        private static async Task<IEnumerable<ProjectInformation>> GetHubProjects(Hub hub, bool onlyWithC4RProject, CancellationToken token)
        {
            IForgeClient forgeClient = await CollaborateUtils.GetForgeClientAsync(hub.Region).ConfigureAwait(false);
            if (forgeClient == null)
            {
                CollaborateBrowserApplication.JournalComments("ForgeClientHelper.GetHubProjects", $"the region '{hub.Region}' of the hub '{hub.Id}' is not available.");
                return null;
            }

            var projectsForHub = new List<ProjectInformation>();

            var pageToFetch = (Maybe<PageParams>)PageParams.CreateFirstPage(200);

            int currentPageNumber = 0;

            // Loops until a response has no NextPage. For example, two responses with a NextPage
            // and a third without make three requests, journaled as page# 0, 1 and 2.
            while (pageToFetch.HasValue)
            {
                var request = new GetProjectsRequest() { HubId = hub.Id, PageParams = pageToFetch.Value };
                var requestTask = forgeClient.GetProjectsAsync(request, token);
                await Task.WhenAny(requestTask).ConfigureAwait(false);

                if (!CollaborateUtils.CheckRequestSuccess("ForgeClientHelper.GetHubProjects", $"GetProjectsAsync(page#={currentPageNumber}, correlationId={request.Metadata.CorrelationId})", requestTask))
                    return null;

                var response = requestTask.Result;

                // Maps each project resource id to the id in its projectUrl relationship. Single
                // throws unless there is exactly one entry.
                var projectUrls = new Dictionary<string, string>();

                foreach (var resource in response.Document.Resources)
                {
                    if (resource.Relationships.TryGetValue("projectUrl", out var relationship))
                        projectUrls.Add(resource.Id, relationship.Data.Value.Single().Id);
                }

                foreach (var item in response.Projects)
                {
                    // A default Guid marks a project that is skipped when onlyWithC4RProject is
                    // set.
                    if (onlyWithC4RProject && item.Guid == default(Guid))
                        continue;

                    // Projects with no projectUrl relationship get an empty string rather than
                    // null.
                    if (!projectUrls.TryGetValue(item.Id, out var projectURL))
                        projectURL = string.Empty;

                    var projectInformation = new ProjectInformation { Project = item, ProjectUrl = projectURL };
                    projectsForHub.Add(projectInformation);
                }

                pageToFetch = response.NextPage;
                currentPageNumber++;
            }

            return projectsForHub;
        }

        /// <summary>
        /// Returns nothing. Each model is passed to callback as soon as its page is parsed, so
        /// callers keep partial results even if a later folder fails.
        /// </summary>
        public static async Task GetProjectModelGuids(string hubId, string region, string projectId, ModelFoundCallback callback)
        {
            CollaborateBrowserApplication.JournalComments("ForgeClientHelper.GetProjectModelGuids", $"get hub '{hubId}' project '{projectId}' model guids");

            IForgeClient forgeClient = await CollaborateUtils.GetForgeClientAsync(region).ConfigureAwait(false);
            if (forgeClient == null)
            {
                CollaborateBrowserApplication.JournalComments("ForgeClientHelper.GetProjectModelGuids", $"the region '{region}' of the hub '{hubId}' is not available.");
                return;
            }

            var request = new GetTopFoldersRequest { HubId = hubId, ProjectId = projectId };
            var topFoldersTask = forgeClient.GetTopFoldersAsync(request);
            await Task.WhenAny(topFoldersTask).ConfigureAwait(false);

            if (!CollaborateUtils.CheckRequestSuccess("ForgeClientHelper.GetProjectModelGuids", "get top folders", topFoldersTask))
                return;

            // Each top folder is a starting node. A folder task returns its subfolder URNs, which
            // are queued in turn, so the whole tree is visited until the queue is empty.
            using (var taskQueue = ParallelTaskQueue.Create<Urn, Task<List<Urn>>>(MAX_PARALLEL_REQUESTS, (folderUrn, token) =>
                                GetFolderContentsAsync(forgeClient, projectId, folderUrn, callback, token)))
            {
                foreach (var folder in topFoldersTask.Result.Folders)
                {
                    taskQueue.Enqueue(Urn.FromString(folder.Id));
                }

                while (!taskQueue.IsEmpty)
                {
                    var (_, task) = await taskQueue.Dequeue().ConfigureAwait(false);
                    var subFolderUrns = await task.ConfigureAwait(false);
                    // Null means that folder's listing failed, so its subtree is skipped while
                    // other folders continue.
                    if (subFolderUrns != null)
                        foreach (var subFolderUrn in subFolderUrns)
                            taskQueue.Enqueue(subFolderUrn);
                }
            }
        }

        /// <summary>
        /// Lists one folder page by page, reporting models through callback and returning its
        /// subfolders. Returns null if any page fails, losing subfolders gathered on earlier pages,
        /// though callbacks already made stand.
        /// </summary>
        private static async Task<List<Urn>> GetFolderContentsAsync(IForgeClient forgeClient, string projectId, Urn folderUrn, ModelFoundCallback callback, CancellationToken token)
        {
            var subFolderUrns = new List<Urn>();

            var pageToFetch = (Maybe<PageParams>)PageParams.CreateFirstPage(200);

            int currentPageNumber = 0;

            while (pageToFetch.HasValue)
            {
                var request = new GetFolderContentsRequest { ProjectId = projectId, FolderUrn = folderUrn, PageParams = pageToFetch.Value };
                var requestTask = forgeClient.GetFolderContentsAsync(request, token);
                await Task.WhenAny(requestTask).ConfigureAwait(false);

                if (!CollaborateUtils.CheckRequestSuccess("ForgeClientHelper.GetProjectModelGuids", $"GetFolderContentsAsync(page#={currentPageNumber}, correlationId={request.Metadata.CorrelationId})", requestTask))
                    return null;

                var response = requestTask.Result;
                // Rebuilt for every page. Keys are tip version ids, and values are model records
                // waiting for their version details from Included on the same page.
                var onlineModels = new Dictionary<string, ModelInformation>();

                foreach (var resource in response.Document.Resources)
                {
                    switch (resource.Type)
                    {
                        case "folders":
                            subFolderUrns.Add(Urn.FromString(resource.Id));
                            break;
                        case "items":
                            // Only items of C4R_ITEM_TYPE with a tip relationship count. Each
                            // versions entry in the tip creates one pending record.
                            if (((string)resource.Attributes.SelectToken("extension.type")) == C4R_ITEM_TYPE && resource.Relationships.TryGetValue("tip", out var wrapper))
                            {
                                if (wrapper.Data.HasValue)
                                {
                                    foreach (var entry in wrapper.Data.Value)
                                    {
                                        if (entry.Type == "versions")
                                        {
                                            var info = new ModelInformation { LineageURN = Urn.FromString(resource.Id) };
                                            // The display name from the included resource with the
                                            // item's id is a fallback. A fully matched version
                                            // below replaces it.
                                            var modelItem = response.Document.Included.SingleOrDefault(t => t.Id.Equals(resource.Id));
                                            if (modelItem is not null)
                                            {
                                                info.ModelName = modelItem.Attributes["displayName"].ToString();
                                            }
                                            // Dictionary.Add throws if the same version id appears
                                            // twice in one page.
                                            onlineModels.Add(entry.Id, info);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }

                foreach (var resource in response.Document.Included)
                {
                    // Links included versions back to pending records by id. Versions never
                    // referenced as a tip are ignored.
                    if (resource.Type == "versions" && onlineModels.TryGetValue(resource.Id, out var info))
                    {
                        // All four checks must hold. The TryParse calls write straight into the
                        // record's Guid fields, so a record that fails a later check may keep
                        // parsed Guids but is never reported.
                        if (((string)resource.Attributes.SelectToken("extension.type"))==C4R_VERSION_TYPE
                            && Guid.TryParse((string)resource.Attributes.SelectToken("extension.data.projectGuid"), out info.ProjectGuid)
                            && Guid.TryParse((string)resource.Attributes.SelectToken("extension.data.modelGuid"), out info.ModelGuid)
                            && resource.Attributes.TryGetValue("name", StringComparison.OrdinalIgnoreCase, out var jTokenName)
                        )
                        {
                            info.ModelName = (string)jTokenName;
                            // Null when the version has no extension.data.modelType.
                            info.ModelType = (string)resource.Attributes.SelectToken("extension.data.modelType");
                            callback(info);
                        }
                    }
                }

                pageToFetch = response.NextPage;
                currentPageNumber++;
            }

            return subFolderUrns;
        }

        /// <summary>
        /// Pairs a project with its projectUrl relationship id, or an empty string when there is
        /// none.
        /// </summary>
        public class ProjectInformation
        {
            public Project Project;
            public string ProjectUrl;
        }

        public class ModelInformation
        {
            public Urn LineageURN;
            public string ModelName;
            public Guid ProjectGuid;
            public Guid ModelGuid;
            public string ModelType;
        }

        public delegate void ModelFoundCallback(ModelInformation info);
    }
}
