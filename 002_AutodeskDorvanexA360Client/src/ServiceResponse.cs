/*
 * Base for parsed service responses. It records the status code, reads the body as text and turns
 * error bodies into A360ClientSDKException, choosing the error code from the service's error id.
 * It also extracts the next-page link from paged results. Derived responses override
 * MarshalResponse and call handleResult with a JSON path type that selects the body part to
 * deserialize.
 */
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// This class represents a service response.  
    /// It is constructed by parsing the <see cref="T:HttpResponseMessage"/>
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>
        /// A360 Request ID. This property would not be null if A360 successfully received request.
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Get the HttpStatusCode
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Returns an empty string for a missing response, missing content, or content that was
        /// already disposed. Otherwise it blocks on the read and returns the whole body as text.
        /// </summary>
        protected string TryGetResponseContent(HttpResponseMessage response)
        {
            if(response == null || response.Content == null)
            {
                return string.Empty;
            }
            try
            {
                var task = response.Content.ReadAsStringAsync();
                task.ConfigureAwait(false);
                return task.Result;
            }
            catch (ObjectDisposedException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A non-success status or an empty body throws Unknown, carrying the status code and
        /// request URI. Otherwise the body is parsed through the converter for J. A 200 response
        /// can still fail: a body error with id EXCEPTION_SAME_DOCUMENT throws
        /// FileVersionAlreadyExist.
        /// </summary>
        internal virtual T handleResult<T,J>(HttpResponseMessage response) where J :JsonPathBase, new()
        {
            var responseContent = TryGetResponseContent(response);
            var responseUri =response.RequestMessage == null ? null : response.RequestMessage.RequestUri;
            if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(responseContent))
            {
                throw new A360ClientSDKException(ErrorCode.Unknown, string.IsNullOrEmpty(responseContent) == true ? "Response content is empty." : responseContent, null)
                {
                    StatusCode = response.StatusCode,
                    RequestURI = responseUri
                };
            }
            //parse body
            var bodyResult = ParseResult<T>.Parse(responseContent, new A360JsonPathConverter<J>());
            if (bodyResult.Error != null)
            {
                switch (bodyResult.Error.Id)
                {
                    case ErrorId.OAUTH_FAILED:
                        throw new A360ClientSDKException(ErrorCode.AuthenticationFail, bodyResult.Error.ToString(), null)
                        { RequestURI = responseUri };
                    case ErrorId.EXCEPTION_UPLOAD_FAILED:
                        throw new A360ClientSDKException(ErrorCode.FileUploadFail, bodyResult.Error.ToString(), null)
                        {
                            RequestURI = responseUri
                        };
                    case ErrorId.EXCEPTION_SAME_DOCUMENT:
                        throw new A360ClientSDKException(ErrorCode.FileVersionAlreadyExist, bodyResult.Error.ToString(), null)
                        {
                            RequestURI = responseUri
                        };
                    // Unmapped error ids go through GenerateA360Exception. Only an override that
                    // returns null lets the method return default(T) instead of throwing.
                    default:
                        {
                            var exception = GenerateA360Exception(bodyResult.Error);
                            if (exception != null)
                            {
                                exception.RequestURI = responseUri;
                                throw exception;
                            }
                            return default(T);
                        }
                        
                }
            }
            else
                return bodyResult.Result;
        }

        /// <summary>
        /// The base version never returns null, so the default branch above throws unless a
        /// subclass changes this.
        /// </summary>
        internal virtual A360ClientSDKException GenerateA360Exception(A360Error error)
        {
            return new A360ClientSDKException(ErrorCode.Unknown, error.ToString(), null);
        }

        /// <summary>
        /// A null response is treated as a timeout. Only the status code is stored here, and
        /// derived types read the body.
        /// </summary>
        internal virtual void MarshalResponse(HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new A360ClientSDKException(ErrorCode.RequestTimeout, "Request to A360 is time out.", null);
            }
            this.StatusCode = response.StatusCode;
        }

        /// <summary>
        /// Returns null when the body has no links or no link titled exactly "Next Page". The Href
        /// must be absolute, because the single-argument Uri constructor rejects relative strings.
        /// </summary>
        internal Uri FetchNextPageLink(HttpResponseMessage response)
        {
            var responseContent = TryGetResponseContent(response);
            var nextPageResult = ParseResult<NextPageLinkWrapper>.Parse(responseContent, new A360JsonPathConverter<SuccessToBodyJsonPath>());
            if(nextPageResult == null || nextPageResult.Result == null || nextPageResult.Result.Links == null)
            {
                return null;
            }
            var nextPageLink = nextPageResult.Result.Links.Find(x => "Next Page" == x.Title);
            if (nextPageLink == null || nextPageLink.Href == null)
            {
                return null;
            }
            return new Uri(nextPageLink.Href);
        }

        /// <summary>
        /// Lets the links list be read from its own JSON path through LinksJsonPath, separate from
        /// the main body converter.
        /// </summary>
        internal class NextPageLinkWrapper
        {
            [JsonConverter(typeof(A360JsonPathConverter<LinksJsonPath>))]
            public List<Link> Links { get; set; }
        }
    }
}
