/*
 * Exposes the RevitServer versioning service to the browser page: listing a model's versions,
 * restoring one, publishing the latest, and reading publish status for a project or a single
 * version. Each method calls ServiceHelper.getCredentials before its try block, which can force a
 * login and throws if that fails, then journals a start entry, waits on the service task and
 * journals success or the exception message before rethrowing. Results are serialized to JSON by
 * ServiceHelper, and every service call is given ManageSSO.getSignedUrl to sign its requests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client;
using Autodesk.RevitServer.Versioning.Client;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.Revit.UI.CollaborateBrowser.Services
{
    class VersioningServiceClient
    {
        IVersioningClient versioningClient;

        public VersioningServiceClient()
        {
            VersioningClientFactory factory = new VersioningClientFactory();
            versioningClient = factory.CreateVersioningClient();
        }

        public String getModelVersions(Guid projectId, Guid modelId, int orderBy, int offset, int limit)
        {
            // Built before the try so the catch can log which model and paging values failed.
            var journalContent = "model: " + modelId + " orderBy:" + orderBy + " offset:" + offset + " limit:" + limit;

            // Called outside the try block, so a failed login reaches the caller without a journal
            // entry.
            ServiceHelper.getCredentials();
            try
            {

                CollaborateBrowserApplication.JournalComments("getModelVersions", "Start getting model versions for " + journalContent);
                // The int is cast straight to ModelHistoryOrder, and the cast accepts values that
                // name no member; offset and limit pass through unchecked.
                ModelHistoryQueryCriteria queryCriteria = new ModelHistoryQueryCriteria((ModelHistoryOrder)orderBy, offset, limit);
                // getSignedUrl is passed as a method for the versioning client to call when
                // signing, in place of the header hook the management client uses.
                Task<ModelHistoryQueryResult> task = versioningClient.GetModelVersionsAsync(projectId, modelId, queryCriteria, Autodesk.Revit.DB.Collaborate.ManageSSO.getSignedUrl);

                // getJSONFromTask rethrows the task's inner exception, so the catch below logs the
                // service's own message rather than an AggregateException's.
                var jsonString = ServiceHelper.getJSONFromTask(task);

                CollaborateBrowserApplication.JournalComments("getModelVersions", "Success to get model versions for " + journalContent);

                return jsonString;
            }
            catch (Exception e)
            {
                CollaborateBrowserApplication.JournalComments("getModelVersions", "Exception occurs on getting versions for " + journalContent + ", details are " + e.Message);
                throw;
            }
        }

        public void restoreToModelVersion(Guid projectId, Guid modelId, int restoreToVersion)
        {
            ServiceHelper.getCredentials();

            // The journal shows one less than the number sent: restoreToVersion 5 is logged as
            // version 4 but passed to the service as 5.
            var journalContent = "model: " + modelId + " to version " + (restoreToVersion - 1);
            try
            {
                CollaborateBrowserApplication.JournalComments("restoreToModelVersion", "Start restoring " + journalContent);
                Task task = versioningClient.RestoreModelVerion(projectId, modelId, restoreToVersion, Autodesk.Revit.DB.Collaborate.ManageSSO.getSignedUrl);

                // Waiting directly yields an AggregateException, which is logged and replaced by
                // its inner exception; other exceptions fall to the general handler.
                task.Wait(); // to raise exception
                CollaborateBrowserApplication.JournalComments("restoreToModelVersion", "Success to restore " + journalContent);
            }
            catch (AggregateException e)
            {
                CollaborateBrowserApplication.JournalComments("restoreToModelVersion", "Aggregate exception occurs on restoring " + journalContent + ", details are " + e.Message);
                throw e.InnerException;
            }
            catch (Exception e)
            {
                CollaborateBrowserApplication.JournalComments("restoreToModelVersion", "Exception occurs on restoring " + journalContent + ", details are " + e.Message);
                throw;
            }
        }

        public String publishModelLatestVersion(Guid projectId, Guid modelId)
        {
            ServiceHelper.getCredentials();

            var journalContent = "model: " + modelId;
            try
            {
                CollaborateBrowserApplication.JournalComments("publishModelLatestVersion", "Start publishing " + journalContent);

                Task<ModelVersionPublishResult> task = versioningClient.PublishModelLatestVersionAsync(projectId, modelId, Autodesk.Revit.DB.Collaborate.ManageSSO.getSignedUrl);

                // As in the other methods, a failure reaches the catch as the unwrapped inner
                // exception and is rethrown with throw, keeping its stack trace.
                var jsonString = ServiceHelper.getJSONFromTask(task);

                CollaborateBrowserApplication.JournalComments("publishModelLatestVersion", "Success to publish " + journalContent);

                return jsonString;
            }
            catch (Exception e)
            {
                CollaborateBrowserApplication.JournalComments("Publish", "Exception occurs on publishing " + journalContent + ", details are " + e.Message);
                throw;
            }
        }

        public String getAllModelsPublishInfo(Guid projectId)
        {
            ServiceHelper.getCredentials();

            var journalContent = "project:" + projectId;
            try
            {
                CollaborateBrowserApplication.JournalComments("getAllModelsPublishInfo", "Start getting all models publish info in " + journalContent);
                // The dictionary is keyed by model Guid; DataContractJsonSerializer writes it by
                // default as an array of Key and Value objects, not as a JSON object.
                Task<IDictionary<Guid, ModelVersionPublishResult>> task = versioningClient.GetAllPublicModelStatusAsync(projectId, Autodesk.Revit.DB.Collaborate.ManageSSO.getSignedUrl);
                
                var jsonString = ServiceHelper.getJSONFromTask(task);
                CollaborateBrowserApplication.JournalComments("getAllModelsPublishInfo", "Success to get all models publish info in " + journalContent);

                return jsonString;
            }
            catch (Exception e)
            {
                CollaborateBrowserApplication.JournalComments("getAllModelsPublishInfo", "Exception occurs on getAllModelsPublishInfo " + journalContent + ", details are " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// A version left at -1 is passed unchanged to the service and appears as -1 in the
        /// journal.
        /// </summary>
        public String getModelVersionPublishInfo(Guid projectId, Guid modelId, int version = -1)
        {
            ServiceHelper.getCredentials();

            var journalContent = "model:" + modelId + " version:" + version;
            try
            {
                CollaborateBrowserApplication.JournalComments("getModelVersionPublishInfo", "Start getting model publish info for " + journalContent);
                Task<ModelVersionPublishResult> task = versioningClient.GetSpecificPublishedModelVersionInfo(projectId, modelId, version, Autodesk.Revit.DB.Collaborate.ManageSSO.getSignedUrl);

                var jsonString = ServiceHelper.getJSONFromTask(task);
                CollaborateBrowserApplication.JournalComments("getModelVersionPublishInfo", "Success to get specific models publish info for " + journalContent);

                return jsonString;
            }
            catch (Exception e)
            {
                CollaborateBrowserApplication.JournalComments("getModelVersionPublishInfo", "Exception occurs on getModelVersionPublishInfo for " + journalContent + ", details are " + e.Message);
                throw;
            }
        }
    }
}
