/*
 * Converts a Revit config client EndpointElement into the Dorvanex EndpointElement by copying
 * scheme, host, name, port and path one-to-one.
 */
using Autodesk.Dorvanex.Configuration;
using Autodesk.Extensions;
using Autodesk.Revit.Config.Client.Configuration;

namespace Autodesk.C4R.PAC.Core.Settings.Extensions
{
    public static class EndpointElementExtensions
    {
        public static Autodesk.Dorvanex.Configuration.EndpointElement ToBcgEndpointElement(this global::Autodesk.Revit.Config.Client.Configuration.EndpointElement endpointElement)
        {
            // Checked with IsNotNull before any property is read.
            endpointElement.IsNotNull(nameof(endpointElement));

            return new Autodesk.Dorvanex.Configuration.EndpointElement
            {
                Scheme = endpointElement.Scheme,
                Host = endpointElement.Host,
                Name = endpointElement.Name,
                Port = endpointElement.Port,
                Path = endpointElement.Path
            };
        }
    }
}
