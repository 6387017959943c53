// Stand-in for the model service's service contract and client proxies (vendor library, not served): only the
// members the cache service core (008) calls. A proxy is a WCF channel to the address it is given, or the service
// itself where one was served in process at that address (Serve: the model service's replacement, stubs/ModelServices).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model
{
    [ServiceContract]
    public interface IModelService
    {
        [OperationContract]
        Task<BeginReadDataResponseMessage> BeginReadDataAsync(BeginReadDataRequestMessage request);

        [OperationContract]
        Task EndReadDataAsync(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, Guid operationGuid);

        [OperationContract]
        Task<Uri> GetDataURIAsync(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, ModelDataResourceInfo resourceInfo);

        [OperationContract]
        Task<IDictionary<string, Uri>> GetDataURIsListAsync(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, List<ModelDataResourceInfo> resources);
    }
}

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    /// <summary>
    ///     One call a proxy makes.
    /// </summary>
    public interface IClientAction
    {
        string ActionName { get; }
    }
}

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    public interface IClientProxy<out T> : IDisposable
    {
        T Proxy { get; }
    }

    /// <summary>
    ///     Creates proxies and tells the address a call of a service goes to.
    /// </summary>
    public class ProxyProvider
    {
        public static ProxyProvider Instance { get; } = new ProxyProvider();

        private readonly ConcurrentDictionary<Type, Uri> _addresses = new ConcurrentDictionary<Type, Uri>();
        private readonly ConcurrentDictionary<string, object> _served = new ConcurrentDictionary<string, object>();

        /// <summary>
        ///     Serves the service in process: proxies of T to the address call it.
        /// </summary>
        public void Serve<T>(Uri address, T service)
        {
            _served[address.AbsoluteUri.TrimEnd('/')] = service;
        }

        /// <summary>
        ///     A proxy of the service at the address, over HTTP, its replies buffered or streamed.
        /// </summary>
        public IClientProxy<T> CreateClientProxy<T>(Uri address, bool streamed)
        {
            _addresses[typeof(T)] = address;
            if (_served.TryGetValue(address.AbsoluteUri.TrimEnd('/'), out var served) && served is T service)
            {
                return new ServedProxy<T>(service);
            }
            var binding = new BasicHttpBinding
            {
                TransferMode = streamed ? TransferMode.Streamed : TransferMode.Buffered,
                MaxReceivedMessageSize = int.MaxValue
            };
            return new ClientProxy<T>(new ChannelFactory<T>(binding, new EndpointAddress(address)));
        }

        /// <summary>
        ///     The address of the action on the service's last proxy.
        /// </summary>
        public Uri GetProxyUri<T>(IClientAction action)
        {
            if (!_addresses.TryGetValue(typeof(T), out var address))
            {
                throw new InvalidOperationException($"No proxy of {typeof(T).Name} was created.");
            }
            return new Uri(address.AbsoluteUri.TrimEnd('/') + "/" + action.ActionName);
        }

        private class ServedProxy<T> : IClientProxy<T>
        {
            public ServedProxy(T service)
            {
                Proxy = service;
            }

            public T Proxy { get; }

            public void Dispose()
            {
            }
        }

        private class ClientProxy<T> : IClientProxy<T>
        {
            private readonly ChannelFactory<T> _factory;

            public ClientProxy(ChannelFactory<T> factory)
            {
                _factory = factory;
                Proxy = factory.CreateChannel();
            }

            public T Proxy { get; }

            public void Dispose()
            {
                ((IClientChannel)Proxy).Abort();
                _factory.Abort();
            }
        }
    }

    /// <summary>
    ///     The sign-in headers the proxies send.
    /// </summary>
    public static class AuthHeaderInserter
    {
        public static string OAuthHeader { get; set; }
        public static string IdToken { get; set; }
    }
}
