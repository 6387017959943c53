// Stand-in for the push-messaging service the chat panel subscribes to, which can't be had: an HTTP server
// on 127.0.0.1 holding its channels in memory. A test or example publishes a message (a JSON object, kept as
// written) to a channel; a subscriber long-polls GET /subscribe/{subscribeKey}/{channel}/{timetoken} and gets
// one frame {"channel":…,"message":[…],"timetoken":"…"}: with the next message after its timetoken, or none
// when nothing came within the wait. Timetoken 0 answers at once with the channel's current timetoken, so a
// subscriber gets only what is published after it subscribed. Another subscribe key is refused (403).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PushServer
{
    public sealed class PushServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, List<string>> _channels = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, int> _waiting = new Dictionary<string, int>();
        private readonly string _subscribeKey;

        /// <summary>Listens on http://127.0.0.1:{port}/ for subscribers with the given key.</summary>
        public PushServer(int port, string subscribeKey)
        {
            _subscribeKey = subscribeKey;
            Address = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Prefixes.Add(Address.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public Uri Address { get; }

        /// <summary>How long a subscriber's poll waits for a message.</summary>
        public TimeSpan Wait { get; set; } = TimeSpan.FromSeconds(5);

        public void Publish(string channel, string message)
        {
            JToken.Parse(message);
            lock (_channels)
            {
                Messages(channel).Add(message);
                Monitor.PulseAll(_channels);
            }
        }

        /// <summary>Whether a subscriber is waiting on the channel now.</summary>
        public bool HasSubscriber(string channel)
        {
            lock (_channels) return _waiting.TryGetValue(channel, out int count) && count > 0;
        }

        private List<string> Messages(string channel)
        {
            if (!_channels.TryGetValue(channel, out List<string> messages)) _channels[channel] = messages = new List<string>();
            return messages;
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
                var _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            int status = 200;
            string body;
            if (path.Length != 4 || path[0] != "subscribe" || !int.TryParse(path[3], out int timetoken))
            {
                (status, body) = (404, "\"no route\"");
            }
            else if (Uri.UnescapeDataString(path[1]) != _subscribeKey)
            {
                (status, body) = (403, "\"unknown subscribe key\"");
            }
            else
            {
                body = Poll(Uri.UnescapeDataString(path[2]), timetoken);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The subscriber left.
            }
        }

        /// <summary>The frame of the channel's next message after the timetoken (the message's index), waiting for it.</summary>
        private string Poll(string channel, int timetoken)
        {
            lock (_channels)
            {
                var messages = Messages(channel);
                if (timetoken == 0) return Frame(channel, null, messages.Count);
                _waiting[channel] = (_waiting.TryGetValue(channel, out int count) ? count : 0) + 1;
                DateTime until = DateTime.UtcNow + Wait;
                while (messages.Count < timetoken && DateTime.UtcNow < until && _listener.IsListening)
                {
                    Monitor.Wait(_channels, until - DateTime.UtcNow);
                }
                _waiting[channel]--;
                return messages.Count < timetoken ? Frame(channel, null, timetoken - 1) : Frame(channel, messages[timetoken - 1], timetoken);
            }
        }

        private static string Frame(string channel, string message, int timetoken)
        {
            return "{\"channel\":" + JsonConvert.ToString(channel) + ",\"message\":[" + message + "],\"timetoken\":\"" + (timetoken + 1) + "\"}";
        }

        public void Dispose()
        {
            _listener.Close();
            lock (_channels) Monitor.PulseAll(_channels);
        }
    }
}
