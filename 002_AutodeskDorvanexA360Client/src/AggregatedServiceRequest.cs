/*
 * Service request whose endpoint is whatever URI the caller stores in GetHubEndPoint; GetEndpoint
 * returns that value as is, so it is null until it is set.
 */
using System;

namespace Autodesk.Dorvanex.A360Client
{
    public class AggregatedServiceRequest : ServiceRequest
    {
        public AggregatedServiceRequest()
        {
        }

        public AggregatedServiceRequest(string accessToken)
            : base(accessToken)
        {
        }

        internal override Uri GetEndpoint()
        {
            return GetHubEndPoint;
        }

        public Uri GetHubEndPoint
        {
            get;
            set;
        }
    }
}
