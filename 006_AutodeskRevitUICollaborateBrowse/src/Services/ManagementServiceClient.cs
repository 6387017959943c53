/*
 * Wraps the RevitServer management clients for project, model and user requests, returning results
 * as JSON strings for the browser page. Each public method builds a request carrying the shared
 * endpoint and an Action value, runs the call synchronously by waiting on its task, and serializes
 * the result through ServiceHelper. Model reads strip the signed-in user's name from each model's
 * Users, while setModelBorrowingUsers adds it back, so the page works only with other users'
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.Revit.UI.CollaborateBrowser.Services
{
    class ManagementServiceClient
    {
        IProjectClient projectClient;
        IModelClient modelClient;
        IUserClient userClient;
        // The service's address: the endpoint of this name in the framework's endpointSettings.
        EndpointElement endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("ManagementService");

        public ManagementServiceClient()
        {
            ManagementClientFactory factory = new ManagementClientFactory();
            // Set before the three clients are created; ServiceHelper.SignRequest turns each
            // request's address and Action into an authorization header via ManageSSO.
            ManagementClientFactory.SignRequest = ServiceHelper.SignRequest;
            projectClient = factory.CreateProjectClient();
            modelClient = factory.CreateModelClient();
            userClient = factory.CreateUserClient();
        }

        public Boolean checkAccess()
        {
            UserRequest request = new UserRequest()
            {
                Action = 0,
                Endpoint = endpoint,
                User = new User() { Id = ServiceHelper.getLoginId() }
            };


            // Waiting on Result surfaces a service failure as an AggregateException, whereas the
            // methods using ServiceHelper.getJSONFromTask rethrow the inner exception. The check
            // sends the login ID, not the login name.
            return userClient.GetUserInformationAsync(request).ContinueWith(t => {return t.Result.IsAuthorized;}).Result;
        }


        public String getProjects()
        {
            GetAllProjectsRequest request = new GetAllProjectsRequest() { Action = 0, Endpoint = endpoint };

            return ServiceHelper.getJSONFromTask(projectClient.GetAll(request));
        }

        public String getProjectData(Guid guid)
        {
            ProjectRequest request = new ProjectRequest();
            request.Action = 0;
            request.Endpoint = endpoint;
            request.Project = new Project();
            request.Project.Id = guid;

            return ServiceHelper.getJSONFromTask(projectClient.Get(request)); 
        }

        public String getProjectModelsData(Guid guid)
        {
            ModelRequest request = new ModelRequest();
            request.Action = 0;
            request.Endpoint = endpoint;
            request.Project = new Project();
            request.Project.Id = guid;
            var task = modelClient.GetAll(request);
            // A failure here also comes out as an AggregateException; the result must be complete
            // before its users can be filtered.
            task.Wait();
            // Filtering happens before serialization so the returned JSON omits the current user's
            // name from every model.
            removeCurrentUserFromUsersInModels(task.Result);
            // convertJSON strips the \/Date( and )\/ markers from date values in the resulting
            // text.
            return ServiceHelper.convertJSON(typeof(IEnumerable<Model>), task.Result);
            
        }

        public String getModel(Guid projectGuid, Guid modelGuid)
        {
            ModelRequest request = new ModelRequest()
            {
                Action = 0,
                Endpoint = endpoint,
                Project = new Project() { Id = projectGuid },
                Model = new Model() { Id = modelGuid }
            };

            var task = modelClient.Get(request);
            task.Wait();
            removeCurrentUserFromUsersInModel(task.Result);
            return ServiceHelper.convertJSON(typeof(Model), task.Result); 
        }

        /// <summary>
        /// Users is replaced by a new array without the signed-in name, so the page never shows the
        /// current user as a borrower. A null Users (nobody borrows the model) stays null.
        /// </summary>
        private void removeCurrentUserFromUsersInModel(Model baseModel)
        {
            baseModel.Users = baseModel.Users?.Where(x => !x.Equals(ServiceHelper.getLoginName())).ToArray();
        }

        private void removeCurrentUserFromUsersInModels(IEnumerable<Model> models)
        {
            foreach (var model in models)
            {
                removeCurrentUserFromUsersInModel(model);
            }
        }

        public void deleteModel(Guid projectGuid, Guid modelGuid)
        {
            // The Action value goes into the signature that ServiceHelper.SignRequest requests;
            // delete sends 4, rename and relinquish send 3, reads send 0.
            ModelRequest request = new ModelRequest() { 
                Action = 4,
                Endpoint = endpoint,
                Project = new Project() { Id = projectGuid },
                Model = new Model() { Id = modelGuid }
            };
           
            // runTask waits and rethrows the inner failure; the HTTP response itself is discarded,
            // so success only means no exception was raised.
            ServiceHelper.runTask<System.Net.Http.HttpResponseMessage>(modelClient.Delete(request));
        }

        public String renameModel(Guid projectGuid, Guid modelGuid, String name)
        {
            ModelRequest request = new ModelRequest() { 
                Action = 3,
                Endpoint = endpoint,
                Project = new Project() { Id = projectGuid },
                Model = new Model() { Id = modelGuid, Name = name}
            };

            return ServiceHelper.getJSONFromTask(modelClient.Rename(request));
        }

        public String setModelBorrowingUsers(Guid projectGuid, Guid modelGuid, String[] userIds)
        {
            //add current login user
            var userIdList = userIds.ToList();
            // The signed-in name is appended with no duplicate check, e.g. ["a","b"] becomes
            // ["a","b",login]; a null userIds throws at ToList.
            userIdList.Add(ServiceHelper.getLoginName());

            ModelRequest request = new ModelRequest()
            {
                Action = 3,
                Endpoint = endpoint,
                Project = new Project() { Id = projectGuid },
                Model = new Model() { Id = modelGuid, Users = userIdList.ToArray() }
            };

            return ServiceHelper.getJSONFromTask(modelClient.RelinquishUsers(request));
        }

    }
}
