/*
 * Exposes to the browser page's script a set of methods that forward to a management service
 * client and a versioning service client, converting string ids to Guids on the way. Most calls
 * are synchronous and hand the service's string result straight back. Publishing the latest
 * version and fetching a version's publish information instead run on a background thread, and
 * their results or exceptions are stored in a static dictionary keyed by model id. The page then
 * polls getPublishModelStatus, which returns each stored result, or rethrows each stored
 * exception, once and then removes it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using Autodesk.Revit.SSONET;

namespace Autodesk.Revit.UI.CollaborateBrowser
{
    /// <summary>
    /// COM visibility is required for an object assigned to WebBrowser.ObjectForScripting, which
    /// the MainWindow constructor does with this singleton.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet( SecurityAction.Demand, Name = "FullTrust" )]
    public class ScriptHelper
    {
        private static ScriptHelper instance;
        /// <summary>
        /// Both clients are created once in the private constructor and shared by every call from
        /// the page.
        /// </summary>
        private Services.ManagementServiceClient client= null;
        private Services.VersioningServiceClient versioningClient = null;


        /// <summary>
        /// Singleton pattern for this class
        /// </summary>
        /// <returns></returns>
        public static ScriptHelper GetInstance()
        {
            // Lazily creates the single instance. Closing MainWindow does not reset it, so later
            // windows reuse the same clients.
            if (instance == null)
            {
                instance = new ScriptHelper();
            }

            return instance;
        }

        private ScriptHelper()
        {
            client = new Services.ManagementServiceClient();
            versioningClient = new Services.VersioningServiceClient();
        }

        #region JavaScript functions
        /// <summary>
        /// Launches context sensitive help for the Revit Server Browser
        /// </summary>
        /// <param name="contextId">The help topic ID</param>
        public void launchHelp(string contextId)
        {
            // Builds a context-id help request from the topic id the page passes and launches it.
            ContextualHelp contextHelp =
                new ContextualHelp(
                    UI.ContextualHelpType.ContextId,
                    contextId);
            contextHelp.Launch();
        }

        public void requestLogin()
        {
            // The login result is not returned to the page.
            AdWebServicesBaseUI.GetInstance().Login();
        }

        public bool checkAccess()
        {
            return client.checkAccess();
        }

        public string getProjects()
        {
            return client.getProjects();
        }

        /// <summary>
        /// Each id string must be valid Guid text. Otherwise new Guid throws a FormatException that
        /// leaves this method, and the same holds for the other id-taking methods.
        /// </summary>
        public string getProjectModelData(string guidString)
        {
            // this will be retuned as JSON string
            string result = client.getProjectModelsData(new Guid(guidString));
            return result;
        }

        public string getModel(string projectId, string modelId)
        {
            string model = client.getModel(new Guid(projectId), new Guid(modelId));
            return model;
        }

        public string renameModel(string projectId, string modelId, string name)
        {
            string model = client.renameModel(new Guid(projectId), new Guid(modelId), name);
            return model;
        }

        public void deleteModel(string projectId, string modelId)
        {
            client.deleteModel(new Guid(projectId), new Guid(modelId));
            return;
        }

        public string relinquishElements(string projectId, string modelId, string users)
        {
            // An empty string maps to an empty array, because Split on an empty string would give
            // one empty entry. "a,b" becomes {"a","b"}, and spaces are not trimmed.
            string[] usersArray = users.Length == 0 ? new string[] {} : users.Split(',');
            return client.setModelBorrowingUsers(new Guid(projectId), new Guid(modelId), usersArray);
        }

        /// <summary>
        /// orderBy, offset and limit are passed through unchanged for the versioning service to
        /// sort and page.
        /// </summary>
        public string getModelVersions(string projectId, string modelId, int orderBy, int offset, int limit)
        {
            return versioningClient.getModelVersions(new Guid(projectId), new Guid(modelId), orderBy, offset, limit);
        }

        public void restoreToModelVersion(string projectId, string modelId, int restoreToVersion)
        {
            versioningClient.restoreToModelVersion(new Guid(projectId), new Guid(modelId), restoreToVersion);
        }

        public string getAllModelsPublishInfo(string projectId)
        {
            return versioningClient.getAllModelsPublishInfo(new Guid(projectId));
        }

        public void getModelVersionPublishInfo(string projectId, string modelId, int version)
        {
            // Returns at once. The work runs through the delegate's BeginInvoke on a thread-pool
            // thread, and AsyncCall_IsCompeleted records the outcome.
            StartGettingModelVersionPublishInfo DoTask = new StartGettingModelVersionPublishInfo(this.startGettingModelVersionPublishInfo);

            // use the AsyncState to transfer model id to the callback function
            Tuple<string, StartGettingModelVersionPublishInfo> tupleForInvoke = new Tuple<string, StartGettingModelVersionPublishInfo>(modelId, DoTask);
            // The state tuple carries both the model id and the delegate itself. That lets the
            // callback key a failure by model id and call EndInvoke on the same delegate.
            DoTask.BeginInvoke(projectId, modelId, version, new AsyncCallback(this.AsyncCall_IsCompeleted), tupleForInvoke);
        }

        public void publishModelLatestVersion(string projectId, string modelId)
        {
            StartPublishingModelLatestVersion DoTask = new StartPublishingModelLatestVersion(this.startPublishingModelLatestVersion);

            //use the AsyncState to transfer model id to the callback function
            Tuple<string, StartPublishingModelLatestVersion> tupleForInvoke = new Tuple<string, StartPublishingModelLatestVersion>(modelId, DoTask);
            // Follows the same pattern as getModelVersionPublishInfo. The callback tells the two
            // operations apart by the delegate type inside the tuple.
            DoTask.BeginInvoke(projectId, modelId, new AsyncCallback(this.AsyncCall_IsCompeleted), tupleForInvoke);
        }

        /// <summary>
        /// Returns null while nothing is stored for the model id. Otherwise it returns the stored
        /// JSON or rethrows the stored exception, and in both cases removes the entry, so each
        /// outcome is delivered once. Example: after publishModelLatestVersion completes for model
        /// m, the first poll returns its JSON and the next returns null.
        /// </summary>
        public string getPublishModelStatus(string modelId)
        {
            // Uses the same lock as the callback, which writes from a background thread.
            lock (lockObj)
            {
                if (PublishedModelStatus.ContainsKey(modelId))
                {
                    string result = null;
                    Exception exceptionfromBackgroundThread = PublishedModelStatus[modelId].Item2;
                    if (null == exceptionfromBackgroundThread)
                    {
                        // There is no exception thrown from the background thread, this means the task in background thred has completed successfully
                        result = PublishedModelStatus[modelId].Item1;
                        PublishedModelStatus.Remove(modelId);
                    }
                    else
                    {
                        // There is an exception thrown from the background thread, throw it in the main thread
                        PublishedModelStatus.Remove(modelId);
                        throw exceptionfromBackgroundThread;
                    }
                    return result;
                }
            }

            return (null);
        }

        public void clearPublishedModelStatus()
        {
            // Discards results of any background calls that finished but were never polled. Calls
            // still running add their entries after this.
            try
            {
                lock (lockObj)
                {
                    PublishedModelStatus.Clear();
                }
            }
            catch
            {
                // ignore any exception: this is used to clear all possibly existing publishStatus, exception (e.g. doucument not found) is ignored 
            }
        }
        #endregion

        #region end-user functions
        public void openA360ProjectLink(string HubUrl, string ProjectId)
        {
            // The hub URL and project id fill the format arguments {0} and {1} of
            // Constants.A360ProjectUrlSchema, in that order, and the resulting URL goes to
            // ServiceHelper.OxygenRedirectToUrl.
            string projectUrl = String.Format(Constants.A360ProjectUrlSchema, HubUrl, ProjectId);
            Autodesk.Revit.UI.CollaborateBrowser.Services.ServiceHelper.OxygenRedirectToUrl(projectUrl);
        }
        #endregion

        #region private functions
        private static object lockObj = new object();
        /// <summary>
        /// Static, so it is shared with the background callbacks. Each value is a (result JSON,
        /// exception) pair with exactly one side set.
        /// </summary>
        private static Dictionary<string, Tuple<string, Exception>> PublishedModelStatus = new Dictionary<string, Tuple<string, System.Exception>>();

        //delegate for publish/retrieve version publish information
        private delegate string StartPublishingModelLatestVersion(string projectId, string modelId);
        private delegate string StartGettingModelVersionPublishInfo(string projectId, string modelId, int version);

        private string startPublishingModelLatestVersion(string projectId, string modelId)
        {
            return versioningClient.publishModelLatestVersion(new Guid(projectId), new Guid(modelId));
        }

        private string startGettingModelVersionPublishInfo(string projectId, string modelId, int version)
        {
            return versioningClient.getModelVersionPublishInfo(new Guid(projectId), new Guid(modelId), version);
        }

        private void AsyncCall_IsCompeleted(IAsyncResult ret)
        {
            if (null == ret) return;
            string modelId = null;
            string result = null;

            try
            {
                // retrieve the operation result here
                Tuple<string, StartPublishingModelLatestVersion> tuple1 = ret.AsyncState as Tuple<string, StartPublishingModelLatestVersion>;
                if (null != tuple1)
                {
                    modelId = tuple1.Item1;
                    // EndInvoke returns the service string, or rethrows the exception raised on
                    // the background thread, which then lands in the catch below.
                    result = tuple1.Item2.EndInvoke(ret).ToString();
                }
                else
                {
                    Tuple<string, StartGettingModelVersionPublishInfo> tuple2 = ret.AsyncState as Tuple<string, StartGettingModelVersionPublishInfo>;
                    modelId = tuple2.Item1;
                    result = tuple2.Item2.EndInvoke(ret).ToString();
                }

                // The success entry is keyed by ModelGuid parsed from the result JSON, not by the
                // requested model id. getPublishModelStatus therefore finds it only when the page
                // polls with that value.
                PublishedModelStatus publishedModel = Services.ServiceHelper.parseJSON<PublishedModelStatus>(result);
                lock (lockObj)
                {
                    PublishedModelStatus[publishedModel.ModelGuid] = new Tuple<string, Exception>(result, null);
                }

            }
            catch (Exception ex)
            {
                // throw this exception in the main thread as this it caused by JObject parsing
                if (null != modelId)
                {
                    lock (lockObj)
                    {
                        // Failures are keyed by the requested model id. If that id was never read
                        // from the state tuple, modelId is still null and nothing is stored.
                        PublishedModelStatus[modelId] = new Tuple<string, Exception>(null, ex);
                    }
                }
            }
        }
        #endregion
    }
}
