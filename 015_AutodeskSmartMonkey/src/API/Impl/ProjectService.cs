/*
 * Keeps the signed-in user's project cache in step with the remote hub service and with the
 * central model that is currently open. A document change writes the active project and model ids
 * into the per-user ProjectCache and, if they changed, starts a background refresh. The refresh
 * fetches aggregated projects, each project's members and the active project's models, merges
 * member profiles with user data from RestfulAPI, and syncs users and then projects into the cache
 * through DBProxy before publishing a ProjectListUpdatedEvent. _isRefreshing blocks overlapping
 * refreshes, and _isOpenModeling makes a refresh wait while active ids are being written. The last
 * document is buffered so sign-in can replay it and pre-sign-out can clear the active model
 * without losing it.
 */
using Autodesk.Dorvanex.A360Client;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.HubClient;
using Autodesk.Dorvanex.A360Client.ProjectClient;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.SDK;
using Autodesk.SmartMonkey.SDK.Model;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;
using Unity;
using SmartMonkey.Common;
using SmartMonkeyDB.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Autodesk.SmartMonkey.API.Impl
{
    class ProjectService : IProjectService
    {
        private IProjectClient _a360ProjectClient;
        private IA360Adapter _a360Adapter;
        /// <summary>
        /// Set only for the length of RefreshProjects' using block; a call made while it is set
        /// returns at once instead of queuing.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// Set while OnRevitDocumentChangedImpl writes the three active-model fields, so a refresh
        /// waiting on it never reads a half-written set.
        /// </summary>
        private bool _isOpenModeling;
        /// <summary>
        /// Last document passed to OnRevitDocumentChangedImpl, kept even when no user is signed in,
        /// so OnSignedIn can replay it.
        /// </summary>
        private CentralFileInfo _bufferedModel;
        /// <summary>
        /// Used as the page size with offset 0 in GetMembersAsync, so at most this many members are
        /// requested per project in one refresh.
        /// </summary>
        static int Maximum_Member_Count = 200;
        [InjectionConstructor]
        public ProjectService(IA360Adapter a360Adapter, IProjectClient a360ProjectClient)
        {
            _a360Adapter = a360Adapter;
            _a360ProjectClient = a360ProjectClient;
            _bufferedModel = new CentralFileInfo();

            // Sign-in and sign-out both route through OnRevitDocumentChangedImpl, so the active model
            // follows the signed-in user.
            SignInEvent.Instance.Subscribe(OnSignedIn);
            PreSignOutEvent.Instance.Subscribe(OnPreSignOut);
        }

        /// <summary>
        /// Reads the bound collection held in the current user's cache item; nothing is fetched
        /// here, as RefreshProjectsImpl is what fills it.
        /// </summary>
        public ObservableCollection<ProjectDataBindingDecorator> GetProjects()
        {
            string sHostId = UserService.GetCurrentUserId();
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(sHostId);

            return mdci.ProjectCache.Items;
        }

        public void RefreshProjects()
        {
            if (_isRefreshing)
            {
                return;
            }

            using (BeforeAndAfterBlock ba = new BeforeAndAfterBlock(() => _isRefreshing = true,
                                                                    () => _isRefreshing = false))
            {
                // Spins until a running document change has finished writing the active ids, so
                // needRefreshProjects and the refresh see a consistent active model.
                while (_isOpenModeling)
                {
                    Thread.Yield();
                }

                if (needRefreshProjects())
                {
                    RefreshProjectsImpl();
                }
            }
        }

        private bool needRefreshProjects()
        {
            var projectCache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());

            // A refresh runs when an active central model is known or the cache holds no projects;
            // for example, a cache with five projects and no active model id skips the refresh.
            bool shouldRefreshSinceOfActiveModel = projectCache != null && !string.IsNullOrEmpty(projectCache.ActiveCentralModelId);
            bool emptyProjectCahe = projectCache == null || projectCache.Items == null || projectCache.Items.Count == 0;

            return shouldRefreshSinceOfActiveModel || emptyProjectCahe;
        }

        public void OnRevitDocumentChanged(CentralFileInfo doc)
        {
            // Runs the change handler through DBProxy, as UpdateProjectCache and OnPreSignOut do,
            // so cache writes go through the same invoker.
            DBProxyHelper.DBProxy.Invoke(() => OnRevitDocumentChangedImpl(doc));
        }

        private void OnRevitDocumentChangedImpl(CentralFileInfo doc)
        {
            // buffer doc by default. OnSignedIn will use it by default.
            _bufferedModel = doc;

            string currentHostId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(currentHostId))
            {
                return;
            }
            ProjectCache projectCache = MonkeyDataCacheManager.GetProjectCache(currentHostId);
            if (projectCache == null)
            {
                return;
            }

            // Compared before the writes below, so any difference in model id, model name or
            // project id marks the change; ProjectId goes through object Equals rather than string
            // comparison.
            bool hasToSynchronizeWebApi = (!string.Equals(projectCache.ActiveCentralModelId, doc.CentralModelId) ||
                                           !string.Equals(projectCache.ActiveCentralModelName, doc.CentralFileName) ||
                                           !Equals(projectCache.ActiveProjectId, doc.ProjectId));

            using (BeforeAndAfterBlock ba = new BeforeAndAfterBlock(() => _isOpenModeling = true,
                                                                    () => _isOpenModeling = false))
            {
                projectCache.ActiveProjectId = doc.ProjectId;
                projectCache.ActiveCentralModelId = doc.CentralModelId;
                projectCache.ActiveCentralModelName = doc.CentralFileName;
            }

            // The mapped id is stored so later activity and active-model calls use it instead of
            // the catalog Guid.
            string a360ProjectId = _a360Adapter.MapA360ProjectId(doc.ProjectId);
            projectCache.ActiveA360ProjectId = a360ProjectId;

            // An empty CentralFileInfo, as sent by OnPreSignOut, clears the active fields but
            // starts no refresh because its model id is empty.
            if (hasToSynchronizeWebApi && !string.IsNullOrEmpty(doc.CentralModelId))
            {
                // Goes through RefreshProjects rather than RefreshProjectsImpl, so the
                // _isRefreshing guard drops it if a refresh is already running.
                Task.Factory.StartNew(() => RefreshProjects(), TaskCreationOptions.PreferFairness);
            }
        }

        public void OnRevitDocumentSynchronizedWithCentral(CollaborationActionType actionType, CollaborationFollowupActionType followupActionType, string comment)
        {
            string currentHostId = UserService.GetCurrentUserId();
            ProjectCache projectCache = MonkeyDataCacheManager.GetProjectCache(currentHostId);

            // Activity is recorded only while an active central model is known; the call runs in
            // the background and the caller does not wait for it.
            if (projectCache != null && !string.IsNullOrEmpty(projectCache.ActiveCentralModelId))
            {
                // call rest api
                Task.Factory.StartNew(() => RestfulAPI.AddCollaborationActivity(projectCache.ActiveA360ProjectId, projectCache.ActiveCentralModelId, actionType, followupActionType, projectCache.ActiveCentralModelName, comment))
                    .ContinueWith(t =>
                    {
                        // The continuation runs only on fault, so a failed activity post is just
                        // logged as a warning and never reaches the caller.
                        Exception e = t.Exception.InnerException;
                        LogUtilities.LogWarn(this, e.ToString(), e);
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// implement logic similar to ProjectService.GetProjectsAsyncImpl so that SmartMonkey Studio can also use this check
        /// </summary>
        /// <returns></returns>
        public bool HasNonPersonalHubs()
        {
                // A new hub client is built on each call, and Wait blocks the caller until the hub
                // list request ends.
                IHubClient _hubClient = A360ClientFactory.CreateHubClient(new ExternalCredentials(OAuthHelper.GetSignedUrl));
                var taskHubs = _hubClient.GetHubsAsync(new GetHubsRequest(traceId:"RemoveMeLater", hubRegistryUri: new Uri(OAuthHelper.GetA360HubRegistry())));
                taskHubs.Wait();
                // A faulted or canceled task, a null result, a non-OK status or a null hub list
                // all give false; true needs at least one hub whose Edition is not Personal.
                if (taskHubs.IsCompleted && !taskHubs.IsCanceled && !taskHubs.IsFaulted && taskHubs.Result != null
                    && taskHubs.Result.StatusCode == HttpStatusCode.OK)
                {
                    if(taskHubs.Result.Hubs != null)
                    {
                        return taskHubs.Result.Hubs.Any(h => h.Edition != HubEdition.Personal);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

        }


        /// <summary>
        /// Builds a ProjectDTO from the first hub link only; Members stays unset here and is filled
        /// by RefreshProjectsImpl.
        /// </summary>
        private ProjectDTO GenerateProjectDTO(Autodesk.Dorvanex.A360Client.DTO.Project project)
        {
            string sHubUri    = string.Empty;
            string sHubId     = string.Empty;
            string sUrl       = string.Empty;
            string sCompositeId = string.Empty;

            if (project.Hub != null && project.Hub.Links != null && project.Hub.Links.Count > 0)
            {
                sHubUri = project.Hub.Links[0].Href;

                if (!string.IsNullOrEmpty(sHubUri))
                {
                    try
                    {
                        // sUrl is assigned after the Uri parses, so a malformed href leaves Url
                        // and HubId empty while HubUri keeps the raw text.
                        Uri hubUri = new Uri(sHubUri);
                        sUrl = string.Format(HardCodedProjectSettings.UrlSchema, sHubUri, project.Id);
                        string[] hostParts = hubUri.Host.Split(new char[] { '.' });
                        // Example: a hub host whose first dot-separated label is "abc" gives HubId
                        // "abc".
                        sHubId = hostParts[0]; // hubId is the first part of the host
                    }
                    catch (UriFormatException)
                    { }
                }
            }

            // The composite id is built even when HubId is empty, so projects without a usable hub
            // link still get one.
            sCompositeId = string.Format(HardCodedProjectSettings.CompositeIdTemplate, sHubId, project.Id);

            // Models starts empty; only the active project gets its models assigned later in
            // RefreshProjectsImpl.
            ProjectDTO dto = new ProjectDTO() { Id = project.Id, CompositeId = sCompositeId, Name = project.Name, Url = sUrl, HubUri = sHubUri, HubId = sHubId, Models = new List<SDK.Model.RevitDoc>() };

            return dto;
        }

        private void RefreshProjectsImpl()
        {
            string currentUserId = UserService.GetCurrentUserId();
            // The user may have signed out between scheduling this refresh and running it; then
            // nothing is fetched.
            if (string.IsNullOrEmpty(currentUserId))
            {
                LogUtilities.LogWarn(typeof(ProjectService), "User already signed out.", null);
                return;
            }
            string currentAutodeskId = UserService.GetInstance().GetAutodeskId();
            var taskProjects = _a360ProjectClient.GetAggregatedProjectsAsync(new GetAggregatedProjectsRequest(traceId: "RemoveMeLater", hubRegistryUri: new Uri(OAuthHelper.GetA360HubRegistry())));
            taskProjects.Wait();
            if (taskProjects.IsCompleted && !taskProjects.IsCanceled && !taskProjects.IsFaulted)
            {
                var projects = taskProjects.Result.Projects;
                if (projects != null)
                {
                    // A bag's enumeration order is not the insertion order, so later steps look
                    // projects up by id rather than by position.
                    ConcurrentBag<ProjectDTO> projectDTOs = new ConcurrentBag<ProjectDTO>();

                    // HACK : active model is in projectcache. Only the one with projectcache contain valid active model info.
                    ProjectCache projectCache = MonkeyDataCacheManager.GetProjectCache(currentUserId);
                    IList<Task> getMemberTasks = new List<Task>();
                    foreach (var project in projects)
                    {
                        ProjectDTO projectDTO = GenerateProjectDTO(project);
                        projectDTOs.Add(projectDTO);

                        // Get members
                        Uri memberHubUri;
                        // Without an absolute hub URI no member request is sent, and Members is
                        // set to an empty list so UpdateProjectCache can still flatten it.
                        if (!Uri.TryCreate(projectDTO.HubUri, UriKind.Absolute, out memberHubUri))
                        {
                            projectDTO.Members = new List<A360User>();
                            continue;
                        }
                        // Each continuation writes Members on its own DTO; the tasks are collected
                        // so the loop can finish before any of them complete.
                        getMemberTasks.Add(_a360ProjectClient.GetMembersAsync(new GetMembersRequest("RemoveMeLater", memberHubUri, project.Id, 0, Maximum_Member_Count)).ContinueWith(
                            (ut) =>
                            {
                                // Any failed, canceled or non-OK member call leaves the project
                                // with an empty member list instead of null.
                                if (ut.IsCompleted && !ut.IsFaulted && !ut.IsCanceled && ut.Result.StatusCode == HttpStatusCode.OK)
                                {
                                    var profileUsers = from x in ut.Result.Members.Profiles.Where(x => (x.BasicInfo != null))
                                              select new A360User()
                                              {
                                                  A360Id = x.AccountId,
                                                  AutodeskId = x.BasicInfo.Guid,
                                                  DisplayName = x.BasicInfo.FullName,
                                                  Email = x.BasicInfo.Email
                                              };
                                    // Members holds a deferred query, re-evaluated on each
                                    // enumeration, that keeps only profiles with basic info and a
                                    // non-empty AutodeskId.
                                    projectDTO.Members = profileUsers.Where(x => !string.IsNullOrEmpty(x.AutodeskId));
                                }
                                else
                                {
                                    projectDTO.Members = new List<A360User>();
                                }
                            }
                                ));
                    }
                    // Waits for every member continuation, so each DTO has Members set before the
                    // cache update reads it.
                    Task.WaitAll(getMemberTasks.ToArray());

                    IEnumerable<RevitDoc> models = null;
                    string localActiveProjectId = string.Empty;
                    // Models are loaded only for an active project with a non-empty Guid;
                    // otherwise localActiveProjectId stays empty and no project gets models.
                    if (projectCache != null && projectCache.ActiveProjectId != null && projectCache.ActiveProjectId.HasValue && projectCache.ActiveProjectId.Value != Guid.Empty)
                    {
                        Guid activeCatalogProjectId = projectCache.ActiveProjectId.Value;
                        // models are guaranteed not null
                        models = _a360Adapter.GetAllModels(activeCatalogProjectId);
                        // project id could be too long for websocket. Map it to smaller string if needed.
                        localActiveProjectId = _a360Adapter.MapA360ProjectId(activeCatalogProjectId);
                    }

                    Dictionary<string, string> modelMapping = new Dictionary<string, string>();
                    if (!string.IsNullOrEmpty(localActiveProjectId))
                    {
                        // The DTO is found by the mapped id, since DTO ids come from the remote
                        // service rather than the catalog Guid.
                        var pdto = projectDTOs.FirstOrDefault(x => x.Id == localActiveProjectId);
                        if(pdto != null && models != null)
                        {
                            pdto.Models = models;
                            // Maps ModelId to ModelName for UpdateCentralModel and
                            // FillEmptyProfiles; a duplicate ModelId would make ToDictionary
                            // throw.
                            modelMapping = models.ToDictionary( m => m.ModelId, m => m.ModelName);
                        }
                    }

                    // update active project id
                    if (projectCache != null)
                    {
                        // Written even when empty, so a refresh with no active project clears the
                        // previously mapped id.
                        projectCache.ActiveA360ProjectId = localActiveProjectId;
                    }
                    
                    UpdateProjectCache(currentUserId, projectDTOs, modelMapping);
                    if (projectCache != null)
                    {
                        // Runs after the cache update and uses the same model mapping to check
                        // whether the active model was renamed.
                        UpdateCentralModel(currentUserId, projectCache, modelMapping);
                    }
                }
            }
        }

        private void UpdateProjectCache(string hostId, ConcurrentBag<ProjectDTO> projectDTOs, Dictionary<string, string> modelMapping)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(hostId);

            if (projectDTOs != null && mdci != null && mdci.UsersDataCache != null && mdci.ProjectCache != null)
            {
                // Flattens all members, drops duplicates with A360UserComparer and maps them to
                // UserDTOs; as a deferred query it builds new UserDTO objects each time it is
                // enumerated.
                var a360Users = (from p in projectDTOs
                                 from u in p.Members
                                 select u).Distinct(new A360UserComparer()).Select(u => new UserDTO { AutodeskID = u.AutodeskId, DisplayName = u.DisplayName, ContactInfo = new ContactInfo() { Email = u.Email } });

                // If RestfulAPI returns null, neither users nor projects are synced and no event
                // is published.
                IEnumerable<UserDTO> fullUserInfos = RestfulAPI.MapA360ProUsers(a360Users);

                if (fullUserInfos != null)
                {
                    FillEmptyProfiles(fullUserInfos, a360Users, modelMapping);

                    ProjectListUpdatedEventArgs arg = new ProjectListUpdatedEventArgs();

                    // Computed before the sync below, so both lists compare against the old cache
                    // contents; with cached {A,B} and fetched {B,C}, C is added and A is removed.
                    arg.NewAddedProjects = projectDTOs.Select(p => p.CompositeId).Except(mdci.ProjectCache.Items.Select(c => c.ProjectId)).ToList();

                    arg.RemovedProjects = mdci.ProjectCache.Items.Select(c => c.ProjectId).Except(projectDTOs.Select(p => p.CompositeId)).ToList();


                    DBProxyHelper.DBProxy.Invoke(() =>
                    {
                        // sync users first as projects may have reference to users
                        CacheSynchServerHelper.SynchWithServer(mdci.UsersDataCache, fullUserInfos, x => new UserDataBindingDecorator(x, hostId), true);
                        CacheSynchServerHelper.SynchWithServer(mdci.ProjectCache, projectDTOs, x => new ProjectDataBindingDecorator(x, hostId), false);
                        ProjectListUpdatedEvent.Instance.Publish(arg);
                    });
                }
            }
        }

        private void UpdateCentralModel(string hostId, ProjectCache projectCache, Dictionary<string, string> modelMapping)
        {
            // Only acts when an active model id is known and appears in the fresh model mapping of
            // the active project.
            string fileId = projectCache.ActiveCentralModelId;

            if (!string.IsNullOrEmpty(fileId))
            {
                bool shouldSet = false;
                if (modelMapping.ContainsKey(fileId))
                {
                    string newFileName = modelMapping[fileId];
                    // 1, there is projectId and it's different than what stored in shared catalog(file is moved to a different project)
                    // or 2, the file name get changed
                    if (projectCache.ActiveCentralModelName != newFileName && projectCache.ActiveA360ProjectId != null)
                    {
                        projectCache.ActiveCentralModelName = newFileName;
                        shouldSet = true;
                    }
                }

                if (shouldSet)
                {
                    // The renamed model is pushed to the server in the background; the cache name
                    // was already updated above, so the next refresh finds no difference.
                    Task.Factory.StartNew(() => RestfulAPI.SetActiveModel(projectCache.ActiveA360ProjectId,
                                                                          projectCache.ActiveCentralModelId,
                                                                          projectCache.ActiveCentralModelName),
                                          TaskCreationOptions.PreferFairness);
                }
            }
        }
        /// <summary>
        /// Fills a missing DisplayName and ContactInfo from the matching member by AutodeskID, and
        /// sets ModelName from the mapping when ModelId resolves, leaving it unchanged otherwise.
        /// </summary>
        private void FillEmptyProfiles(IEnumerable<UserDTO> smkUsers, IEnumerable<UserDTO> a360Users, Dictionary<string, string> modelMapping)
        {
            foreach (var u in smkUsers)
            {
                if (string.IsNullOrEmpty(u.DisplayName))
                {
                    UserDTO a360User = a360Users.FirstOrDefault(x => x.AutodeskID == u.AutodeskID);
                    if (a360User != null)
                    {
                        u.DisplayName = a360User.DisplayName;
                        u.ContactInfo = a360User.ContactInfo;
                    }
                }
                bool bResolved = !string.IsNullOrEmpty(u.ModelId) && modelMapping.ContainsKey(u.ModelId);
                u.ModelName = bResolved ? modelMapping[u.ModelId] : u.ModelName;
            }
        }

        private void OnSignedIn(SignInEventArgs args)
        {
            // Replays the buffered document so the new user's cache gets the active model and, if
            // it changed, a refresh.
            OnRevitDocumentChanged(_bufferedModel);
        }

        private void OnPreSignOut(PreSignOutEventArgs args)
        {
            // Passes an empty document through the change handler to clear the active ids while
            // the user is still signed in, then restores the buffer the handler overwrote so the
            // next sign-in replays the real document.
            DBProxyHelper.DBProxy.Invoke(() =>
            {
                CentralFileInfo openModel = _bufferedModel;
                OnRevitDocumentChangedImpl(new CentralFileInfo());
                _bufferedModel = openModel;
            });
        }
    }
}
