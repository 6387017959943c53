using System.Collections.Generic;
using System.Linq;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Supplies the activity queue for an on-demand cache request.
    /// </summary>
    public interface ICacheWorker
    {
        /// <summary>
        /// Creates a breadcrumb from the supplied arguments.  This is when the firm tries to open the model
        /// for an ondemand cache operation.
        /// </summary>
        /// <returns></returns>
        Queue<ActivityInfo> CreateBreadcrumb();
    }
}
