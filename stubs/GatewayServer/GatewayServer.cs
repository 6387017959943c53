// Stand-in for the gateway's feature-flag, analytics, data management and notification services, which can't be
// reached here: a local HTTP server holding its state in memory. GET {path}/featureflags/{name} answers isEnabled from
// the flags set on it (per the x-ads-acm-namespace header when one is sent; the defaultResult query when the flag is
// unknown), and POST {path}/analytics keeps the posted properties. GET {path}/data/v1/projects/{project}/versions/{urn}/item
// answers the item's tip version set on it, GET {path}/notification/v1/channelconfiguration the push channels'
// configuration and GET {path}/notification/v2/projects/{project}/models/{model}/channel the model's channel (404 for
// what was not set). Every request is recorded with its headers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GatewayServer
{
    public sealed class Server : IDisposable
    {
        public class Request
        {
            public string Method;
            public Uri Url;
            public NameValueCollection Headers;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly string _path;
        private readonly Dictionary<string, string> _tips = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _channels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private object _channelConfiguration;

        /// <param name="address">Where to listen, e.g. http://127.0.0.1:18390/gateway/.</param>
        public Server(Uri address)
        {
            _path = address.AbsolutePath.TrimEnd('/') + "/";
            _listener.Prefixes.Add(address.GetLeftPart(UriPartial.Authority) + _path);
            _listener.Start();
            Task.Run(Serve);
        }

        public List<Request> Requests { get; } = new List<Request>();

        /// <summary>The properties of each analytics event posted, in order.</summary>
        public List<Dictionary<string, object>> Events { get; } = new List<Dictionary<string, object>>();

        public void SetFlag(string name, bool enabled, string featureNamespace = null)
        {
            lock (_flags)
            {
                _flags[featureNamespace + "/" + name] = enabled;
            }
        }

        /// <summary>The tip version of the item that the project's version belongs to.</summary>
        public void SetTip(string project, string versionUrn, string tipUrn)
        {
            lock (_tips) _tips[project + "/" + versionUrn] = tipUrn;
        }

        public void SetChannelConfiguration(string subscribeKey, string cipherKey, int presenceTimeout, int heartbeatInterval)
        {
            _channelConfiguration = new { subscribeKey, cipherKey, presenceTimeout, heartbeatInterval };
        }

        public void SetChannel(Guid model, string channelId)
        {
            lock (_channels) _channels[model.ToString()] = channelId;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Url = context.Request.Url,
                    Headers = new NameValueCollection(context.Request.Headers),
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                lock (Requests)
                {
                    Requests.Add(request);
                }

                var (status, body) = Answer(request, context.Request.QueryString["defaultResult"]);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string) Answer(Request request, string defaultResult)
        {
            var route = request.Url.AbsolutePath.Substring(_path.Length).Split('/');
            if (request.Method == "GET" && route.Length == 2 && route[0] == "featureflags")
            {
                bool enabled;
                bool known;
                lock (_flags)
                {
                    known = _flags.TryGetValue(request.Headers["x-ads-acm-namespace"] + "/" + Uri.UnescapeDataString(route[1]), out enabled);
                }

                if (known || bool.TryParse(defaultResult, out enabled))
                {
                    return (200, JsonConvert.SerializeObject(new { isEnabled = enabled }));
                }

                return (404, "{\"message\":\"Unknown feature flag\"}");
            }

            if (request.Method == "POST" && route.Length == 1 && route[0] == "analytics")
            {
                var properties = JsonConvert.DeserializeObject<Dictionary<string, object>>(request.Body);
                lock (Events)
                {
                    Events.Add(properties);
                }

                return (200, JsonConvert.SerializeObject(new { received = properties.Count }));
            }

            string found = null;
            if (request.Method == "GET" && route.Length == 7 && route[0] == "data" && route[2] == "projects" && route[6] == "item")
            {
                lock (_tips) _tips.TryGetValue(Uri.UnescapeDataString(route[3]) + "/" + Uri.UnescapeDataString(route[5]), out found);
                return found == null ? (404, "{\"message\":\"No such version\"}") : (200, JsonConvert.SerializeObject(new { item = new { tip = new { id = found } } }));
            }

            if (request.Method == "GET" && route.Length == 3 && route[0] == "notification" && route[2] == "channelconfiguration")
            {
                var configuration = _channelConfiguration;
                return configuration == null ? (404, "{\"message\":\"No channel configuration\"}") : (200, JsonConvert.SerializeObject(configuration));
            }

            if (request.Method == "GET" && route.Length == 7 && route[0] == "notification" && route[6] == "channel")
            {
                lock (_channels) _channels.TryGetValue(route[5], out found);
                return found == null ? (404, "{\"message\":\"No channel\"}") : (200, JsonConvert.SerializeObject(new { channelId = found }));
            }

            return (404, "{\"message\":\"No such route\"}");
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
