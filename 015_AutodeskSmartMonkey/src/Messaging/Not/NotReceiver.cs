/*
 * Long-polls the push service, one loop per channel. Init copies the settings; Subscribe checks
 * them, records a cancellation source for the channel in a shared concurrent dictionary and starts
 * the loop on its own task; Unsubscribe removes that source and cancels it. Init has to come
 * first: until then the settings are empty and Subscribe refuses. Each loop keeps its own
 * timetoken and hands each non-empty frame to the caller's callback on the loop's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.SmartMonkey.Utility;
using Newtonsoft.Json.Linq;

namespace SmartMonkey.Messaging.Not
{
    /// <summary>
    /// Receives the push service's messages by long polling GET {base}/subscribe/{key}/{channel}/{timetoken}
    /// (the channel prefixed with the namespace and "_" when one is set): each answer is one frame
    /// {"channel":…,"message":[…],"timetoken":…}, handed on whole when it holds a message, and its
    /// timetoken is where the next poll starts.
    /// </summary>
    public class NotReceiver : IMessageReceiver
    {
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _subscriptions = new ConcurrentDictionary<string, CancellationTokenSource>();
        private IDictionary<string, string> _configs = new Dictionary<string, string>();

        public void Init(IDictionary<string, string> configs)
        {
            // The settings are copied, so later changes to the caller's dictionary don't reach
            // later subscriptions.
            _configs = new Dictionary<string, string>(configs);
        }

        public bool Subscribe(string channel, Action<string> onMessage)
        {
            string baseUri, key, channelNamespace;
            // A missing or empty base URI or key starts nothing and records no subscription.
            if (!_configs.TryGetValue("Notifications_Server_Base_Uri", out baseUri) || string.IsNullOrEmpty(baseUri)
                || !_configs.TryGetValue("Subscribe_Key", out key) || string.IsNullOrEmpty(key))
            {
                return false;
            }
            var cancel = new CancellationTokenSource();
            // TryAdd is the duplicate check: a second Subscribe on the same channel name returns
            // false, and its new source is dropped. The key is the channel without the namespace.
            if (!_subscriptions.TryAdd(channel, cancel))
            {
                return false;
            }
            // With namespace "ns" and channel "abc" the name is "ns_abc". A trailing "/" on the
            // base is trimmed, and the URL ends in "/" so each poll only appends the timetoken.
            string name = _configs.TryGetValue("Channel_Namespace", out channelNamespace) ? channelNamespace + "_" + channel : channel;
            string url = string.Format("{0}/subscribe/{1}/{2}/", baseUri.TrimEnd('/'), Uri.EscapeDataString(key), Uri.EscapeDataString(name));
            // The loop blocks on each request, so it is started as a long-running task.
            Task.Factory.StartNew(() => Listen(url, onMessage, cancel.Token), TaskCreationOptions.LongRunning);
            return true;
        }

        public bool Unsubscribe(string channel)
        {
            CancellationTokenSource cancel;
            if (!_subscriptions.TryRemove(channel, out cancel))
            {
                return false;
            }
            // The token is also passed to GetAsync, so a pending poll is aborted too, and the loop
            // ends at its next check.
            cancel.Cancel();
            return true;
        }

        private void Listen(string url, Action<string> onMessage, CancellationToken cancel)
        {
            string timetoken = "0";
            // A long poll holds the request open until the server answers, so only cancellation
            // ends a wait.
            using (var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
            {
                while (!cancel.IsCancellationRequested)
                {
                    try
                    {
                        HttpResponseMessage response = client.GetAsync(url + timetoken, cancel).Result;
                        string frame = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
                        JObject parsed = JObject.Parse(frame);
                        // The timetoken advances even for an empty frame, so the next poll starts
                        // after it.
                        timetoken = (string)parsed["timetoken"];
                        if (((JArray)parsed["message"]).Count > 0 && !cancel.IsCancellationRequested)
                        {
                            // An exception from the callback is caught below and logged, and
                            // polling goes on from the advanced timetoken.
                            onMessage(frame);
                        }
                    }
                    catch (Exception e)
                    {
                        // After cancellation, errors are dropped silently. Otherwise the error is
                        // logged, and the same timetoken is retried after a one-second wait that
                        // cancellation cuts short.
                        if (!cancel.IsCancellationRequested)
                        {
                            LogUtilities.LogWarn(this, url + timetoken + ": " + e.Message, e);
                            cancel.WaitHandle.WaitOne(1000);
                        }
                    }
                }
            }
        }
    }
}
