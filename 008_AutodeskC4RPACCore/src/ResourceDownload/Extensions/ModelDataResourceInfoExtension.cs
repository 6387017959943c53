/*
 * Builds a text key from revision, resource number and resource type joined by '|'. For example,
 * revision 3, number 12 and type T give 3|12|T.
 */
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.C4R.PAC.Core.ResourceDownload.Extensions
{
    public static class ModelDataResourceInfoExtension
    {
        public static string GetResourceInfoKey(this ModelDataResourceInfo resourceInfo)
        {
            return $"{resourceInfo.Revision}|{resourceInfo.ResourceId.ResourceNumber}|{resourceInfo.ResourceId.ResourceType}";
        }
    }
}
