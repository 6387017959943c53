// Stand-in for the model storage client (vendor library, not served): only the members the cache service core (008)
// calls. The S3 storage downloads the signed link over HTTP (a failure status throws the framework's
// HttpRequestStatusException); the file-system storage copies the file a file: link names. Both create the target's
// folder.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Http;

namespace Autodesk.RevitServer.Storage
{
    public class GetDataRequest
    {
        public Uri Uri { get; set; }
    }

    public interface IDataStorage
    {
        /// <summary>
        ///     Writes the data the request names to the file, creating its folder.
        /// </summary>
        Task GetFileAsync(GetDataRequest request, string filePath);
    }
}

namespace Autodesk.RevitServer.Storage.FileSystem
{
    public class FileSystemDataStorage : IDataStorage
    {
        public Task GetFileAsync(GetDataRequest request, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.Copy(request.Uri.LocalPath, filePath, true);
            return Task.FromResult(0);
        }
    }
}

namespace Autodesk.RevitServer.Storage.S3
{
    public enum S3HashingAlgorithm
    {
        Sha256
    }

    /// <summary>
    ///     The hashing the storage checks downloads with.
    /// </summary>
    public class StreamHasher
    {
        public StreamHasher(S3HashingAlgorithm algorithm)
        {
            Algorithm = algorithm;
        }

        public S3HashingAlgorithm Algorithm { get; }
    }

    public class S3DataStorage : IDataStorage
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly StreamHasher _hasher;

        public S3DataStorage(StreamHasher hasher)
        {
            _hasher = hasher;
        }

        public async Task GetFileAsync(GetDataRequest request, string filePath)
        {
            using (var response = await Client.GetAsync(request.Uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestStatusException(response.StatusCode);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                using (var file = File.Create(filePath))
                {
                    await response.Content.CopyToAsync(file).ConfigureAwait(false);
                }
            }
        }
    }
}
