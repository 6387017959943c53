using System.IO;
using System.ServiceModel;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// PAC WCF service.
    /// </summary>
    [ServiceContract]
    public interface IPacService
    {
        /// <summary>
        /// Sends activity info to PAC.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="context">Context.</param>
        [OperationContract(IsOneWay = true)]
        void SendActivity(string activity, string context);

        /// <summary>
        /// Gets model stream from PAC.
        /// </summary>
        /// <param name="project">Project id.</param>
        /// <param name="model">Model id.</param>
        /// <param name="stream">Stream partition.</param>
        /// <returns>Model stream.</returns>
        [OperationContract]
        Stream GetStream(string project, string model, string stream);
    }
}
