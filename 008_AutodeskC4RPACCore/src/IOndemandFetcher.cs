using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Fetches data on demand, in response to Pac calls.
    /// </summary>
    public interface IOndemandFetcher
    {
        /// <summary>
        /// Set through constructor overrides in CreateOndemandStrategy, so each fetcher is fixed to
        /// one model version and region.
        /// </summary>
        string ProjectGuid { get; }
        string ModelGuid { get; }
        string MajorVersion { get; }
        string MinorVersion { get; }
        string EpisodeGuid { get; }
        string ClientModelGuid { get; }
        string ReadOption { get; }
        string Region { get; }        

        // allow revit to request data
        void AddStreamDownloadedByRevit(string stream);
        // indicate if revit has sync'd
        bool HasConvergedWithRevitSync();

        /// <summary>
        /// Fist step in three-stage process (eg first/second/third as metersticks) to fetch/refresh data.
        /// First stage is to fetch /model/$modelId/resources/all call */ 
        /// </summary>
        ModelDataResourceMap BeginReadData();
        
        /// <summary>
        /// Second step in three-stage process (eg first/second/third as metersticks) to fetch/refresh data.
        /// </summary>
        void ReadData(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList, CacheModelMetadata cacheMetadata, EpisodeGuid episodeGuid);

        /// <summary>
        /// Last step of three-stage process (eg first/second/third as metersticks) to fetch/refresh data.
        /// </summary>
        void EndReadData();
    }
}
