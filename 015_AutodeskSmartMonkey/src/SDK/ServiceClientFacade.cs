/*
 * Gives the services one adapter to the cloud's model management service and one client for the
 * push service's settings. Both are created once in static fields and handed out by the getters.
 * For every call, the adapter sets the management factory's static signing callback and builds a
 * fresh factory, so each request carries an OAuth header from the cloud sign-in. Both of its
 * lookups log a failure and return an empty result instead of throwing. The settings client copies
 * the chat server's settings into NotProps field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.SDK.Model;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.SDK
{
    /// <summary>What the services ask of the cloud's model management service.</summary>
    public interface IA360Adapter
    {
        void AddProductInfo(string productName, string productVersion);

        /// <summary>The hub project of the model management service's project (empty when unknown).</summary>
        string MapA360ProjectId(Guid? projectId);

        /// <summary>The project's models (empty when they can't be had).</summary>
        IEnumerable<RevitDoc> GetAllModels(Guid projectId);
    }

    /// <summary>The push service's settings, from the chat server.</summary>
    public interface INotPropsClient
    {
        /// <summary>
        /// The implementation below returns null when the chat server gives no settings.
        /// </summary>
        NotProps GetNotConfig();
    }

    /// <summary>The clients the services use, one of each per process.</summary>
    public static class ServiceClientFacade
    {
        /// <summary>
        /// ServiceFactory registers this same instance in its container, so the services and any
        /// direct caller share it.
        /// </summary>
        private static readonly IA360Adapter s_a360Adapter = new A360Adapter();
        private static readonly INotPropsClient s_notPropsClient = new NotPropsClient();

        public static IA360Adapter GetA360Adapter()
        {
            return s_a360Adapter;
        }

        public static INotPropsClient GetNotPropsClient()
        {
            return s_notPropsClient;
        }

        /// <summary>
        /// Through the model management client (012) at the endpoint named "ManagementService", signed by
        /// the cloud sign-in. A project's hub project is its first external service, as the project
        /// browser (006) reads it.
        /// </summary>
        private class A360Adapter : IA360Adapter
        {
            public void AddProductInfo(string productName, string productVersion)
            {
                ManagementClientFactory.AddProductInformation(productName, productVersion);
            }

            public string MapA360ProjectId(Guid? projectId)
            {
                // A null or empty project id returns an empty string without a request.
                if (projectId == null || projectId.Value == Guid.Empty)
                {
                    return string.Empty;
                }
                try
                {
                    // The call blocks on the result; a failed request surfaces as an exception
                    // caught below, so callers get an empty string both on failure and for a
                    // project with no external service.
                    var project = Factory().CreateProjectClient().Get(new ProjectRequest { Endpoint = Endpoint(), Project = new Project { Id = projectId.Value } }).Result;
                    // Null entries are skipped; a project without external services gives an empty
                    // string.
                    var service = project.ExternalServices == null ? null : project.ExternalServices.FirstOrDefault(s => s != null);
                    return service == null ? string.Empty : service.Id;
                }
                catch (Exception e)
                {
                    LogUtilities.LogWarn(this, e.Message, e);
                    return string.Empty;
                }
            }

            public IEnumerable<RevitDoc> GetAllModels(Guid projectId)
            {
                try
                {
                    var models = Factory().CreateModelClient().GetAll(new ModelRequest { Endpoint = Endpoint(), Project = new Project { Id = projectId } }).Result;
                    // ToList runs the mapping inside the try, so mapping errors are caught too;
                    // ids become strings.
                    return models.Select(m => new RevitDoc { ModelId = m.Id.ToString(), ModelName = m.Name }).ToList();
                }
                catch (Exception e)
                {
                    LogUtilities.LogWarn(this, e.Message, e);
                    return new List<RevitDoc>();
                }
            }

            private static ManagementClientFactory Factory()
            {
                // SignRequest is static on the factory, so it is set before each new factory;
                // every request is signed as a GET of its unsigned URI.
                ManagementClientFactory.SignRequest = request => new AuthenticationHeaderValue("OAuth", OAuthHelper.GetSignedUrl(request.UnsignedUri, "GET"));
                return new ManagementClientFactory();
            }

            private static EndpointElement Endpoint()
            {
                // The "ManagementService" endpoint is read from the settings on every call.
                return Settings.EndpointSettings.Endpoints.GetEndpoint("ManagementService");
            }
        }

        private class NotPropsClient : INotPropsClient
        {
            public NotProps GetNotConfig()
            {
                NotPropsDTO props = RestfulAPI.GetNotProps();
                // A null answer from the chat server stays null; otherwise the four settings are
                // copied one by one.
                return props == null ? null : new NotProps
                {
                    BaseUri = props.BaseUri, SubscribeKey = props.SubscribeKey, SubscribeCipher = props.SubscribeCipher, ChannelNamespace = props.ChannelNamespace
                };
            }
        }
    }
}
