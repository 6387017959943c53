/*
 * Watches Pubnub presence on per-model channels and reports models whose state signals a finished
 * swc. Initialize must succeed first: it fetches channel configuration from the gateway, builds a
 * Pubnub connection through a proxy and registers the listeners. Subscribe then asks the gateway
 * for a model's channel, subscribes to it and records the channel against the model. The presence
 * listener uses that record to turn a channel back into the model guid it passes to the callback.
 * A request signer here also adds authorization, id-token and user headers from the current login.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.C4R.PAC.Core.GatewayClient;
using Autodesk.Extensions;
using Autodesk.Gateway.Client.Notification;
using Autodesk.Gateway.Client.Notification.Requests;
using Autodesk.Http;
using Unity;
using PubnubApi;
using PubnubApi.Security.Crypto;
using PubnubApi.Security.Crypto.Cryptors;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    public interface IPubnubNotificationClient
    {
        bool Initialize(Action<Guid> swcCallback);

        bool Subscribe(ActivityModelInfo activityModelInfo);
        void UnsubscribeAllModels();

        void Unsubscribe(Guid modelGuid);
    }
    public class PubnubNotificationClient : IPubnubNotificationClient
    {
        private IPubnubProxy _pubnubProxy;
        /// <summary>
        /// This flag is set only after a full successful Initialize. It guards against repeat
        /// initialization and gates both unsubscribe methods.
        /// </summary>
        private bool _isPubnubNotificationClientInitialized = false;

        private const string _uuidHeaderName = "x-ads-ctx-pubnub-uuid";
        /// <summary>
        /// One id per instance, used both as the Pubnub UserId and as the uuid header value on each
        /// gateway request.
        /// </summary>
        private readonly string _uuid = $"{Guid.NewGuid()}|PAC";
        /// <summary>
        /// Maps a Pubnub channel id to the model guid it was obtained for. Subscribe and the
        /// unsubscribe methods write it, and the presence listener reads it.
        /// </summary>
        private readonly ConcurrentDictionary<string, Guid> _channelIdModelIdMap = new ConcurrentDictionary<string, Guid>();

        private readonly IExecutionContext _context;
        private readonly ILog _logger;
        private readonly ICloudConfigClient _configClient;
        private readonly IGatewayClientProvider<INotificationClient> _channelClientProvider;
        private Action<Guid> _downloadCallback;


        public PubnubNotificationClient(
            IGatewayClientProvider<INotificationClient> channelClientProvider,
            ICloudConfigClient configClient,
            ILog logger,
            IExecutionContext context)
        {
            _logger = logger;
            _channelClientProvider = channelClientProvider;
            _configClient = configClient;
            _context = context;
        }

        public bool Initialize(Action<Guid> swcCallback)
        {
            // Later calls return true without touching the stored callback, so the first caller's
            // callback stays in effect.
            if (_isPubnubNotificationClientInitialized)
            {
                return true;
            }

            try
            {
                _downloadCallback = swcCallback;

                var getChannelConfigurationRequest = new GetChannelConfigurationRequest();
                getChannelConfigurationRequest.Headers.Add(_uuidHeaderName, _uuid);

                // The container flag picks which region's gateway client serves the configuration
                // request.
                var envFedRAMPRegion = _context.Container.Resolve<bool>("IsFedrampEnvironment");
                // The call blocks on the async request. An exception here is caught below and
                // leaves the client uninitialized.
                GetChannelConfigurationResponse channelConfig = _channelClientProvider.GetClient(envFedRAMPRegion ? PacUtils.FedRampRegion : PacUtils.DefaultRegion)
                    .GetChannelConfigurationAsync(getChannelConfigurationRequest).ConfigureAwait(false).GetAwaiter().GetResult();

                if (channelConfig.StatusCode != HttpStatusCode.OK)
                {
                    _logger.Error(
                        $"{nameof(Pubnub)} can not be is initialized. Error at receiving channel configuration. Status code: {channelConfig.StatusCode}");
                    return false;
                }

                var pubnubOrigin = _configClient.GetPubnubOrigin();
                // The gateway response supplies the subscribe key, the cipher key, the presence
                // timeout and the heartbeat interval. Payloads use the AES-CBC cryptor with that
                // cipher key, and the legacy cryptor with the same key is kept for decryption.
                PNConfiguration pnConfiguration = new PNConfiguration(new UserId(_uuid))
                {
                    SubscribeKey = channelConfig.SubscribeKey,
                    CryptoModule = new CryptoModule(new AesCbcCryptor(channelConfig.CipherKey), new List<ICryptor> { new LegacyCryptor(channelConfig.CipherKey) }),
                    Secure = true,
                    ReconnectionPolicy = PNReconnectionPolicy.EXPONENTIAL,
                    PresenceTimeout = channelConfig.PresenceTimeout,
                    Origin = pubnubOrigin
                };
                pnConfiguration.SetPresenceTimeoutWithCustomInterval(channelConfig.PresenceTimeout, channelConfig.HeartbeatInterval);
                _pubnubProxy = this._context.CreatePubnubProxyClient(pnConfiguration);
                _pubnubProxy.AddListener(new SubscribeCallbackExt(
                    this.OnPubNubMessage<object>, OnPubNubPresence, OnPubNubStatus
                ));

                _logger.Info($"{nameof(Pubnub)} is initialized");
                // The flag is set last, so an exception anywhere above leaves it false and a later
                // call starts again from scratch.
                _isPubnubNotificationClientInitialized = true;
            }
            catch (Exception e)
            {
                _logger.Error($"{nameof(Pubnub)} can not be is initialized: " + e.Message);
            }

            return _isPubnubNotificationClientInitialized;
        }

        public bool Subscribe(ActivityModelInfo activityModelInfo)
        {
            // Initialize must have succeeded, since _pubnubProxy is used below. The channel is
            // only looked up here, never created.
            Check.IsNotNull(activityModelInfo, nameof(activityModelInfo));

            var getChannelRequest = new GetChannelRequestV2(activityModelInfo.ProjectId, activityModelInfo.ModelId)
            {
                SkipChannelCreation = true,
                VersionUrn = activityModelInfo.VersionUrn
            };

            getChannelRequest.Headers.Add(_uuidHeaderName, _uuid);
            // The region comes from the model info, not from the environment flag used in
            // Initialize.
            var channelResult = _channelClientProvider.GetClient(activityModelInfo.Region).GetChannelV2Async(getChannelRequest).ConfigureAwait(false).GetAwaiter().GetResult();
            if (!string.IsNullOrWhiteSpace(channelResult.ChannelId))
            {
                _pubnubProxy.Subscribe(channelResult.ChannelId);
                // If the same channel is returned again, TryAdd keeps the first model recorded for
                // it.
                _channelIdModelIdMap.TryAdd(channelResult.ChannelId, activityModelInfo.ModelId);
                return true;
            }
            else
            {
                _logger.Warn($"Received empty Pubnub channel for model {activityModelInfo.ModelId}");
                return false;
            }
        }

        public void UnsubscribeAllModels()
        {
            // Unsubscribes only when some channel is recorded. Clearing the map stops later
            // presence events from being matched to models.
            if (_isPubnubNotificationClientInitialized && _channelIdModelIdMap.Any())
            {
                _pubnubProxy.UnsubscribeAll();
                _channelIdModelIdMap.Clear();
            }
        }

        public void Unsubscribe(Guid modelGuid)
        {
            if (_isPubnubNotificationClientInitialized)
            {
                // The channel is found by scanning the map's values. When the model has no
                // channel, the default key is null, which the check below skips.
                string modelChannel = _channelIdModelIdMap.FirstOrDefault(x => x.Value == modelGuid).Key;
                if (!string.IsNullOrWhiteSpace(modelChannel))
                {
                    _pubnubProxy.Unsubscribe(modelChannel);
                    _channelIdModelIdMap.TryRemove(modelChannel, out _);
                }
            }
        }

        #region listeners

        /// <summary>
        /// Message payloads are not used; only presence and status events drive behavior.
        /// </summary>
        private void OnPubNubMessage<T>(Pubnub pubnub, PNMessageResult<T> message)
        {
        }

        private void OnPubNubPresence(Pubnub pubnub, PNPresenceEventResult presence)
        {
            var isStateChanged = presence.Event == "state-change";
            if (presence.State == null)
            {
                return;
            }

            // The callback fires for a state-change whose state holds swc converting to false. For
            // example, swc set to false on a recorded channel reports that channel's model. A
            // state without swc, or with swc converting to true, does nothing.
            var swcSwitch = presence.State.TryGetValue("swc", out var swc) && !Convert.ToBoolean(swc, CultureInfo.InvariantCulture);
            if (isStateChanged && swcSwitch)
            {
                if (_channelIdModelIdMap.TryGetValue(presence.Channel, out Guid modelId))
                {
                    _downloadCallback.Invoke(modelId);
                }
            }
        }

        private void OnPubNubStatus(Pubnub pubnub, PNStatus status)
        {
            switch (status.Operation)
            {
                case PNOperationType.PNSubscribeOperation:
                case PNOperationType.PNUnsubscribeOperation:
                    // Only subscribe and unsubscribe statuses are logged. Reconnection is logged
                    // at error level with the failures, and other categories are ignored.
                    switch (status.Category)
                    {
                        case PNStatusCategory.PNConnectedCategory:
                            _logger.Info($"Pubnub status is {status.Category}");
                            break;
                        case PNStatusCategory.PNUnexpectedDisconnectCategory:
                        case PNStatusCategory.PNTimeoutCategory:
                        case PNStatusCategory.PNNetworkIssuesCategory:
                        case PNStatusCategory.PNReconnectedCategory:
                        case PNStatusCategory.PNDisconnectedCategory:
                        case PNStatusCategory.PNTLSConnectionFailedCategory:
                            _logger.Error($"Pubnub status is {status.Category}");
                            break;
                    }

                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// Signs outgoing web service requests with the current login, and leaves them unchanged when
    /// the login is not valid.
    /// </summary>
    internal class SsoSigner : IWebServiceRequestSigner
    {
        private readonly IPacAuth _pacAuth;

        public SsoSigner(IPacAuth pacAuth)
        {
            Check.IsNotNull(pacAuth, nameof(pacAuth));
            _pacAuth = pacAuth;
        }

        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            if (_pacAuth.IsValidLogin())
            {
                // GetSignedURL signs the method number, the URL without its query and the request
                // parameters. Its result is parsed as an authorization header value and written
                // back as text.
                int verb = MapHttpMethodToInt(data.Method);
                List<KeyValuePair<string, string>> parameters = GetParameters(data);
                var url = data.RequestUri.GetLeftPart(UriPartial.Path);

                AuthenticationHeaderValue authorizationHeaderValue = AuthenticationHeaderValue.Parse(_pacAuth.GetSignedURL(url, verb, parameters));
                data.Headers["Authorization"] = authorizationHeaderValue.ToString();

                var idToken = _pacAuth.GetIdToken();
                data.Headers["x-ads-id-token"] = idToken;

                var user = _pacAuth.OxygenUserId;
                data.Headers["x-ads-ctx-user"] = user;
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Maps Get, Post, Head, Put and Delete to 0 through 4; any other method, such as Patch,
        /// throws.
        /// </summary>
        private int MapHttpMethodToInt(System.Net.Http.HttpMethod method)
        {
            if (method == System.Net.Http.HttpMethod.Get)
                return 0;
            else if (method == System.Net.Http.HttpMethod.Post)
                return 1;
            else if (method == System.Net.Http.HttpMethod.Head)
                return 2;
            else if (method == System.Net.Http.HttpMethod.Put)
                return 3;
            else if (method == System.Net.Http.HttpMethod.Delete)
                return 4;

            // Should never get here
            throw new InvalidOperationException("Invalid HttpMethod passed to SSOSigner: " + method);
        }

        private List<KeyValuePair<string, string>> GetParameters(IRequestMetadata data)
        {
            // Each parameter is signed with its value.
            return data.Parameters.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value)).ToList();
        }
    }
}
