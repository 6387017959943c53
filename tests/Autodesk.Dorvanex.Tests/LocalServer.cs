/*
 * Runs one HttpListener loop on a background task. Requests are read one at a time, recorded in
 * Hits under a lock, and answered with the status and body that the test's function returns for
 * the hit and its index. Tests read Hits after awaiting their calls. Dispose closes the listener,
 * which makes the pending GetContextAsync throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Tests
{
    /// <summary>
    ///     A small HTTP server on 127.0.0.1 and a free port (or the address given): it records each request and answers with
    ///     what the test's function gives for it (status and body) and its number (0 for the first).
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public class Hit
        {
            public string Method;
            public Uri Url;
            /// <summary>
            /// Copied so the header values stay readable after the response is closed.
            /// </summary>
            public NameValueCollection Headers;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Hit, int, (int Status, string Body)> _respond;

        public LocalServer(Func<Hit, int, (int Status, string Body)> respond, string address = null)
        {
            _respond = respond;
            // Binding port 0 lets the system pick a free port, which is released again for the
            // HTTP listener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with '/', hence the trailing slash.
            Address = new Uri(address ?? "http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(Address.ToString());
            _listener.Start();
            // Not awaited; the loop runs until the listener is closed.
            Task.Run(Serve);
        }

        public Uri Address { get; private set; }

        public List<Hit> Hits { get; } = new List<Hit>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener in Dispose makes this throw, and returning ends the
                    // loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var hit = new Hit
                {
                    Method = context.Request.HttpMethod,
                    Url = context.Request.Url,
                    Headers = new NameValueCollection(context.Request.Headers),
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                int index;
                // Reading Count and adding together under the lock gives each hit a distinct index
                // that matches its place in Hits.
                lock (Hits)
                {
                    index = Hits.Count;
                    Hits.Add(hit);
                }

                var (status, body) = _respond(hit, index);
                // A null body is sent as an empty one.
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                // The length is set before writing, so the response is sent with a fixed length
                // rather than chunked.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
