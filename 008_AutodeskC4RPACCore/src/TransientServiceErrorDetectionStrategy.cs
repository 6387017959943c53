using Microsoft.Practices.TransientFaultHandling;
using System;
using System.ServiceModel;

namespace Autodesk.C4R.PAC.Core
{
    public class TransientServiceErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        /// <summary>
        /// Fault exceptions carry a reply from the service, so only other communication failures
        /// are retried.
        /// </summary>
        public bool IsTransient(Exception ex)
        {
            //if a connection can't be established, let's retry
            return (ex is CommunicationException && !(ex is FaultException));
        }
    }
}
