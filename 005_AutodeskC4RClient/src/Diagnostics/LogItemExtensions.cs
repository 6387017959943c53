/*
 * Extension methods that put skybase and skyclient facet values on a LogItem. Each setter first
 * marks its facet as included on the item, then writes the value under that facet's property key
 * from SkyBaseFacet or SkyClientFacet. The setters can be called in any order, and calling one
 * again for the same item overwrites the earlier value under that key.
 */
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.Client.Diagnostics
{
    public static class LogItemSkyBaseExtensions
    {
        public static void SetModelSize(this LogItem item, long value)
        {
            // Every skybase setter makes this same call, so the facet is requested whichever
            // setter runs first.
            item.AddIncludedFacet(SkyBaseFacet.FacetName);
            item.Properties[SkyBaseFacet.ModelSize] = value;
        }

        public static void SetModelGuid(this LogItem item, string value)
        {
            item.AddIncludedFacet(SkyBaseFacet.FacetName);
            item.Properties[SkyBaseFacet.ModelGuid] = value;
        }

        public static void SetCorrelationId(this LogItem item, string value)
        {
            item.AddIncludedFacet(SkyBaseFacet.FacetName);
            item.Properties[SkyBaseFacet.CorrelationId] = value;
        }

        public static void SetProjectGuid(this LogItem item, string value)
        {
            item.AddIncludedFacet(SkyBaseFacet.FacetName);
            item.Properties[SkyBaseFacet.ProjectGuid] = value;
        }
    }

    public static class LogItemSkyClientExtensions
    {
        /// <summary>
        /// Same pattern for the skyclient facet; counts, delta and duration are all passed as long.
        /// </summary>
        public static void SetNumberOfElements(this LogItem item, long value)
        {
            item.AddIncludedFacet(SkyClientFacet.FacetName);
            item.Properties[SkyClientFacet.NumberOfElements] = value;
        }

        public static void SetNumberOfCollaborators(this LogItem item, long value)
        {
            item.AddIncludedFacet(SkyClientFacet.FacetName);
            item.Properties[SkyClientFacet.NumberOfCollaborators] = value;
        }

        public static void SetDelta(this LogItem item, long value)
        {
            item.AddIncludedFacet(SkyClientFacet.FacetName);
            item.Properties[SkyClientFacet.Delta] = value;
        }

        public static void SetTimeDuration(this LogItem item, long value)
        {
            item.AddIncludedFacet(SkyClientFacet.FacetName);
            item.Properties[SkyClientFacet.TimeDuration] = value;
        }
    }
}
