/*
 * Uploads one or more local files to a hub and then registers them as one document.
 * UploadFilesAsync checks the request and asks the service for one upload token per file. It pairs
 * each file with a token, then streams the files in parallel through the dedicated
 * _uploadFileClient via SendWithUploadFileClientAsync. Only after the parallel loop returns does
 * it send the DocStore request built from the same token list. A failing upload cancels an
 * internal token source shared by the parallel loop, so later uploads stop early. Failures after
 * validation are logged against the request and rethrown as A360ClientSDKException.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.A360Client.DataClient
{
    public class DataClient : ServiceClient, IDataClient
    {
        /// <summary>
        /// A separate HttpClient with effectively unlimited timeouts, so large file streams are not
        /// cut off. It is created once per DataClient and shared by every parallel upload.
        /// </summary>
        private HttpClient _uploadFileClient;

        public DataClient(A360Credentials credentials)
            : base(credentials)
        {
            var webRequestHandler = new WebRequestHandler();
            // Int32.MaxValue milliseconds is roughly 24.8 days, which in practice means no
            // read/write timeout on the upload stream.
            webRequestHandler.ReadWriteTimeout = Int32.MaxValue; //refer https://msdn.microsoft.com/en-us/library/system.net.servicepointmanager.maxservicepointidletime(v=vs.110).aspx
            _uploadFileClient = new HttpClient(webRequestHandler);
            // HttpClient.Timeout accepts at most Int32.MaxValue milliseconds (or Infinite), so
            // this is the largest finite timeout it allows.
            _uploadFileClient.Timeout = TimeSpan.FromMilliseconds(Int32.MaxValue);//refer https://msdn.microsoft.com/en-us/library/system.net.http.httpmessagehandler.sendasync(v=vs.110).aspx
        }

        /// <summary>
        /// Uploads the files in parallel, limited to UploadFilesRequest.MaxConcurrncy concurrent uploads,
        /// and then stores the document.
        /// </summary>
        /// <param name="request">Upload file request</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. The default value is System.Threading.CancellationToken.None.</param>
        /// <returns>Upload file response</returns>
        public async Task<UploadFilesResponse> UploadFilesAsync(UploadFilesRequest request, CancellationToken cancellationToken = new CancellationToken())
        {
            
            Autodesk.Dorvanex.Http.Guard.IsNull(request, "request");

            // A non-blank HostName marks a composite design, and that host file must be one of the
            // FilePaths keys. For example, HostName "asm.iam" requires a key "asm.iam".
            var isCompositeDesgin = !String.IsNullOrWhiteSpace(request.HostName);
            if (isCompositeDesgin && !request.FilePaths.ContainsKey(request.HostName))
            {
                throw new ArgumentException("The file corresponding to host name cannot be found.");
            }
            // These checks run before any network call, so an oversized or inconsistent request
            // costs no tokens.
            if (request.FilePaths.Count > 300)
            {
                throw new ArgumentException($"This API doesn't support uploading more than {300} files once.");
            }
            if (!isCompositeDesgin && request.FilePaths.Count > 1)
            {
                throw new NotImplementedException("Have not implemented multi-file upload without composite design.");
            }

            try
            {
                //fetch the upload token
                var count = request.FilePaths.Count;
                // A fresh GUID per call serves as a shared folder prefix for the composite files
                // of this upload, giving paths such as "<guid>/asm.iam".
                var folderName = Guid.NewGuid().ToString();
                var getTokenRequest = new GetUploadTokenRequest(request.UserIdenetity, request.Hub, count);
                var getTokenResponse = await SendAsync<GetUploadTokenResponse>(getTokenRequest, cancellationToken).ConfigureAwait(false);
                // Tokens are matched to files by position, so a count mismatch must stop the
                // upload before any file is sent.
                if (getTokenResponse.UploadTokens.Count != count)
                {
                    throw new A360ClientSDKException(ErrorCode.FileUploadFail,
                        $"Fetching Upload tokens failed. the returned count is not equal with the value in request.", null);
                }

                //upload files and fetch upload token.
                var tokenEnumerator = getTokenResponse.UploadTokens.GetEnumerator();
                // Each call advances the shared enumerator by one step. Because ToList below runs
                // the Select on one thread in dictionary order, the i-th file receives the i-th
                // token.
                Func<IEnumerator<string>, string> fetchToken = (x =>
                {
                    x.MoveNext();
                    return x.Current;
                });
                // One entry per file. FilePath is the remote path, prefixed with the folder only
                // for composite designs. Only the entry whose key equals HostName is marked
                // Parent. LocalPath is the dictionary value, and FileName is the key.
                var uploadTokenList = request.FilePaths.Select((x)
                => new DocStoreRequest.UploadToken
                {
                    FilePath = isCompositeDesgin ? $"{folderName}/{x.Key}" : x.Key,
                    Token = fetchToken(tokenEnumerator),
                    RelationshipType = string.Equals(x.Key, request.HostName) ? DocStoreRequest.RelationshipType.Parent : DocStoreRequest.RelationshipType.Null,
                    LocalPath = x.Value,
                    FileName = x.Key
                }).ToList();

                //to optimize the performance, set max concurrency
                var parallelUploadCount = request.MaxConcurrncy;

                // The internal source lets any failing upload cancel its siblings. Linking it with
                // the caller's token means either source stops the loop.
                var internalTokenSource = new CancellationTokenSource();
                using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(internalTokenSource.Token, cancellationToken))
                {
                    // MaxDegreeOfParallelism caps concurrent uploads at request.MaxConcurrncy.
                    // Once the token is cancelled, Parallel.ForEach stops starting new items.
                    ParallelOptions uploadActionPoolOption = new ParallelOptions()
                    {
                        CancellationToken = linkedTokenSource.Token,
                        MaxDegreeOfParallelism = parallelUploadCount
                    };
                    //upload files in parallel
                    Parallel.ForEach(uploadTokenList,
                        uploadActionPoolOption,
                        (x) =>
                        {
                            try
                            {
                                // Skips the work before opening the file when another upload has
                                // already failed or the caller cancelled.
                                if (linkedTokenSource.IsCancellationRequested)
                                    return;
                                var fileInfo =  new System.IO.FileInfo(x.LocalPath);
                                // Uses the dictionary key as the upload name and falls back to the
                                // on-disk name only when the key is blank.
                                var fileName = string.IsNullOrWhiteSpace(x.FileName) ? fileInfo.Name : x.FileName;
                                // FileShare.Read lets other readers, including another entry
                                // pointing at the same local file, open it at the same time.
                                using (var fs = System.IO.File.Open(x.LocalPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                                {
                                    var uploadRequest = new UploadRequest(request.UserIdenetity, request.Hub,
                                    x.Token , fs, fileName);
                                    var uploadTask = SendWithUploadFileClientAsync<UploadResponse>(uploadRequest, linkedTokenSource.Token);
                                    uploadTask.ConfigureAwait(false);
                                    // Waiting inside the using keeps the stream open until the
                                    // upload completes. Any fault from the task arrives here as an
                                    // AggregateException.
                                    uploadTask.Wait();  // We can assure that all upload request are finished, amd fetch DocStore successful responses
                                }
                                
                            }
                            catch (AggregateException aggregateEx)
                            {
                                // The match is on the exact type, so both cancellation types are
                                // listed. TaskCanceledException derives from
                                // OperationCanceledException but would not match it here.
                                var innerCancelError =
                                    aggregateEx.InnerExceptions.FirstOrDefault(
                                        y =>
                                            y.GetType() == typeof(TaskCanceledException) ||
                                            y.GetType() == typeof(OperationCanceledException));
                                if (innerCancelError != null)
                                {
                                    // Siblings are cancelled before throwing, and the file name
                                    // and path are added to the message.
                                    internalTokenSource.Cancel();
                                    throw new A360ClientSDKException(ErrorCode.FileUploadFail,
                                        $"Task upload-file ({x.FileName}:{x.FilePath}) is canceled",
                                        innerCancelError);
                                }
                                else
                                {
                                    // A single inner exception is unwrapped so callers see the
                                    // real error. Several inner exceptions are rethrown as the
                                    // aggregate.
                                    if (aggregateEx.InnerExceptions != null && aggregateEx.InnerExceptions.Count == 1)
                                    {
                                        internalTokenSource.Cancel();
                                        throw aggregateEx.InnerExceptions[0];
                                    }
                                    internalTokenSource.Cancel();
                                    throw aggregateEx;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors that are not aggregate exceptions, such as a failure to
                                // open the local file, also cancel the remaining uploads.
                                internalTokenSource.Cancel();
                                throw ex;
                            }
                        });
                }

                //get composite design
                var docRequest = request.GetDocStoreRequest(uploadTokenList);
                // Runs only after every upload finished without error. It uses the caller's token
                // only, not the internal one.
                var docResult = await SendAsync<DocStoreResponse>(docRequest, cancellationToken).ConfigureAwait(false);

                var docInfo = docResult.Info;
                // A null Info means the document was not stored. The payload is appended to the
                // message to help diagnose the failure.
                if(docInfo== null)
                {
                    throw new A360ClientSDKException(ErrorCode.FileUploadFail,
                        $"DocStore Failed. (docStoreResponseInfo is null)" + docRequest.Payload, null);
                }
                // Description and Title are wrapper objects, so their Content is read only when
                // the wrapper is present.
                var conclusionStatus = new UploadFilesResponse()
                {
                    StatusCode = HttpStatusCode.OK,
                    PermanentLinkUrl = docInfo.PermalinkUrl,
                    PermalinkId = docInfo.Id,
                    MimeType = docInfo.MimeType,
                    FileName = docResult.Info.LatestFileName,
                    LatestVersionNo = docInfo.LatestVersionNo,
                    Description = docInfo.Description == null ? null : docInfo.Description.Content,
                    Title = docInfo.Title == null ? null : docInfo.Title.Content
                };
                return conclusionStatus;
            }
            catch (TaskCanceledException ex)
            {
                // Catch order matters: TaskCanceledException derives from
                // OperationCanceledException, so it must be caught first to get its own message.
                var taskCanceledException = new A360ClientSDKException(ErrorCode.FileUploadFail, $"Upload-file operation is canceled, and this error maybe caused by expiration of task or cancellation", ex);
                Log.Error(Autodesk.Dorvanex.A360Client.Utilities.LogUtility.RequestToString(request, taskCanceledException, "A360ClientSDK"), taskCanceledException);
                throw taskCanceledException;
            }
            catch (OperationCanceledException ex)
            {
                var operationCanceledException = new A360ClientSDKException(ErrorCode.FileUploadFail, $"Upload-file operation is canceled, and this error maybe caused by cancellation through cancellationToken", ex);
                Log.Error(Autodesk.Dorvanex.A360Client.Utilities.LogUtility.RequestToString(request, operationCanceledException, "A360ClientSDK"), operationCanceledException);
                throw operationCanceledException;
            }
            catch(A360ClientSDKException a360Ex)
            {
                // SDK exceptions are already in final form, so they are only logged and rethrown
                // unchanged.
                Log.Error(Autodesk.Dorvanex.A360Client.Utilities.LogUtility.RequestToString(request, a360Ex, "A360ClientSDK"), a360Ex);
                throw;
            }
            catch (Exception ex)
            {
                // Anything else is wrapped here. This includes the AggregateException from
                // Parallel.ForEach, which carries any exception thrown inside the upload bodies.
                var exception = new A360ClientSDKException(ErrorCode.FileUploadFail, $"Upload-file operation failed.", ex);
                Log.Error(Autodesk.Dorvanex.A360Client.Utilities.LogUtility.RequestToString(request, exception, "A360ClientSDK"), exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sends a request through the long-timeout upload client with retries, then builds a T
        /// with Activator.CreateInstance. This requires T to have a public parameterless
        /// constructor, and its MarshalResponse fills the result from the HTTP response.
        /// </summary>
        private async Task<T> SendWithUploadFileClientAsync<T>(ServiceRequest request, CancellationToken cancellationToken)
            where T : ServiceResponse
        {
            try
            {
                var uri = request.GetEndpoint();

                var response = await _uploadFileClient
                    .SendWithRetryAsync(() =>
                    {
                        // SendWithRetryAsync takes a factory because an HttpRequestMessage cannot
                        // be sent twice, so each attempt builds and signs a fresh message.
                        var uploadFilesRequest = new HttpRequestMessage(request.Method, uri);
                        // The OAuth header value is a signature over the endpoint URI and the HTTP
                        // method name, computed separately for each attempt.
                        uploadFilesRequest.Headers.Authorization = new AuthenticationHeaderValue("OAuth",
                            Credentials.SignRequest(uri, request.Method.ToString()));

                        // The service request writes its own method, headers and body onto the
                        // message.
                        request.MarshallRequest(uploadFilesRequest);

                        return uploadFilesRequest;
                    }, request.RetryOptions, cancellationToken)
                    .ConfigureAwait(false);

                var result = Activator.CreateInstance<T>();
                result.MarshalResponse(response);
                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged with the request details and rethrown unchanged. In
                // UploadFilesAsync they then surface through the waited task.
                Log.Error(Autodesk.Dorvanex.A360Client.Utilities.LogUtility.RequestToString(request, ex, "A360ClientSDK"), ex);
                throw;
            }
        }
    }
}
