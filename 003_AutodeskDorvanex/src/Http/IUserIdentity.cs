using System;
using System.Net.Http;

namespace Autodesk.Dorvanex.Http
{
    /// <summary>
    ///     The identity of the user a request is made for, written into the request.
    /// </summary>
    public interface IUserIdentity
    {
        string Identity { get; }

        void MarshallRequest(HttpRequestMessage request);
    }

    /// <summary>
    ///     Signs a request for the url and HTTP method, giving the Authorization header's value.
    /// </summary>
    public delegate string SignUrlDelegate(Uri url, string method);
}
