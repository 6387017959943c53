using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.A360Client.DataClient
{
    /// <summary>
    /// The upload and document store calls; <see cref="A360ClientFactory.CreateDataClient"/> resolves it.
    /// </summary>
    public interface IDataClient
    {
        Task<UploadFilesResponse> UploadFilesAsync(UploadFilesRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
