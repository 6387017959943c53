using System;

namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// A request whose results come in pages (see <see cref="A360PageAggregator{_RequestType,_ResponseType}"/>).
    /// </summary>
    public interface IPageableRequest
    {
    }

    /// <summary>
    /// One page of results.
    /// </summary>
    public interface IPageableResponse
    {
        /// <summary>
        /// The absolute link to the next page, or null on the last page.
        /// </summary>
        Uri NextPage { get; }
    }
}
