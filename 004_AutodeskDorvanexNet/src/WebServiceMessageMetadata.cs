using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    ///     Data that goes with a request or response; a request's data is sent as its headers.
    /// </summary>
    public class WebServiceMessageMetadata
    {
        public WebServiceMessageMetadata()
        {
            Data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public IDictionary<string, string> Data { get; private set; }

        /// <summary>
        ///     The identity the request is made for, sent as x-ads-ctx-identity.
        /// </summary>
        public string ContextIdentity
        {
            get { return Get("x-ads-ctx-identity"); }
            set { Set("x-ads-ctx-identity", value); }
        }

        /// <summary>
        ///     The id of the request, as sent in x-ads-request-id.
        /// </summary>
        public string RequestId
        {
            get { return Get("x-ads-request-id"); }
            set { Set("x-ads-request-id", value); }
        }

        private string Get(string key)
        {
            string value;
            return Data.TryGetValue(key, out value) ? value : null;
        }

        private void Set(string key, string value)
        {
            if (value == null)
            {
                Data.Remove(key);
            }
            else
            {
                Data[key] = value;
            }
        }
    }
}
