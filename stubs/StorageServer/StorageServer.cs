// Stand-in for the S3 object storage the chat panel uploads its files to, which can't be reached here: an HTTP
// server on 127.0.0.1 keeping objects in memory. It serves what the AWS SDK sends with path-style addressing:
// PUT /{bucket}/{key} (PutObject; the body as sent, or decoded from the SDK's aws-chunked encoding) and
// GET /{bucket}/{key} (GetObject). A request is accepted only when the access key of its signature is one the
// given check accepts (the chat server's temporary credentials).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StorageServer
{
    public sealed class StorageServer : IDisposable
    {
        public class StoredObject
        {
            public byte[] Content;
            public string ContentType;
            public string AccessKeyId;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, bool> _isAccessKeyValid;

        /// <summary>Listens on http://127.0.0.1:{port}/; isAccessKeyValid tells the access keys it accepts.</summary>
        public StorageServer(int port, Func<string, bool> isAccessKeyValid)
        {
            _isAccessKeyValid = isAccessKeyValid;
            Address = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Prefixes.Add(Address.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public Uri Address { get; }

        /// <summary>The objects stored, by "{bucket}/{key}".</summary>
        public Dictionary<string, StoredObject> Objects { get; } = new Dictionary<string, StoredObject>();

        public void Dispose()
        {
            _listener.Close();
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
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Error(context.Response, 500, "InternalError", e.Message);
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            // Only the access key in the Credential part of the Authorization header is checked
            // here. S3 also verifies the signature, answering SignatureDoesNotMatch when it is
            // wrong, and accepts presigned requests that carry their credentials in the query
            // string, which get 403 here.
            Match key = Regex.Match(request.Headers["Authorization"] ?? string.Empty, @"Credential=([^/,\s]+)/");
            if (!key.Success || !_isAccessKeyValid(key.Groups[1].Value))
            {
                Error(response, 403, "InvalidAccessKeyId", "The access key is not valid.");
                return;
            }
            string name = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            StoredObject stored;
            if (request.HttpMethod == "PUT")
            {
                byte[] content;
                using (var memory = new MemoryStream())
                {
                    request.InputStream.CopyTo(memory);
                    content = memory.ToArray();
                }
                if ((request.Headers["x-amz-content-sha256"] ?? string.Empty).StartsWith("STREAMING-"))
                {
                    // The chunk signatures are dropped unchecked, whereas S3 verifies each one
                    // against the previous signature.
                    content = DecodeChunks(content);
                }
                lock (Objects)
                {
                    Objects[name] = new StoredObject { Content = content, ContentType = request.ContentType, AccessKeyId = key.Groups[1].Value };
                }
                response.AddHeader("ETag", "\"" + BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(content)).Replace("-", "").ToLowerInvariant() + "\"");
                response.StatusCode = 200;
            }
            else if (request.HttpMethod == "GET" && Objects.TryGetValue(name, out stored))
            {
                response.StatusCode = 200;
                response.ContentType = stored.ContentType;
                response.ContentLength64 = stored.Content.Length;
                response.OutputStream.Write(stored.Content, 0, stored.Content.Length);
            }
            else
            {
                // HEAD, DELETE and any other method on an existing object also end here as 404
                // NoSuchKey, whereas S3 serves them.
                Error(response, 404, "NoSuchKey", "The specified key does not exist.");
            }
        }

        /// <summary>The data of an aws-chunked body: "{hex size}[;chunk-signature=…]\r\n{data}\r\n" chunks up to a 0-size one (and its trailers).</summary>
        private static byte[] DecodeChunks(byte[] body)
        {
            var data = new MemoryStream();
            int position = 0;
            while (true)
            {
                int lineEnd = IndexOfCrLf(body, position);
                string header = Encoding.ASCII.GetString(body, position, lineEnd - position);
                int size = Convert.ToInt32(header.Split(';')[0], 16);
                if (size == 0)
                {
                    return data.ToArray();
                }
                data.Write(body, lineEnd + 2, size);
                position = lineEnd + 2 + size + 2;
            }
        }

        private static int IndexOfCrLf(byte[] body, int start)
        {
            for (int i = start; i < body.Length - 1; i++)
            {
                if (body[i] == '\r' && body[i + 1] == '\n')
                {
                    return i;
                }
            }
            throw new InvalidDataException("An aws-chunked chunk lacks its line end.");
        }

        private static void Error(HttpListenerResponse response, int status, string code, string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{0}</Code><Message>{1}</Message></Error>", code, message));
            response.StatusCode = status;
            response.ContentType = "application/xml";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
