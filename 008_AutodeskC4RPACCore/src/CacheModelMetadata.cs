/*
 * Holds a model's ids, region, project location, cache locations and optional controlled link
 * data, and maps a resource file name onto each cache location. It starts with one cache location,
 * and the list stays open for callers to add more. All path joining goes through the injected file
 * system.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// A model to fetch and where its cache lives: the project location holds the model's version
    /// files, the cache locations its resources.
    /// </summary>
    public class CacheModelMetadata
    {
        private readonly IFileSystem _fileSystem;

        public CacheModelMetadata(string projectLocation, string projectGuid, string modelGuid, string region,
            string cacheLocation, Maybe<ControlledLinkInformation> controlledLinkInformation, IFileSystem fileSystem)
        {
            ProjectLocation = projectLocation;
            ProjectGuid = projectGuid;
            ModelGuid = modelGuid;
            Region = region;
            // Starts with just the given location; any location added later also shows up in
            // lookups and logging.
            CacheLocations = new List<string> { cacheLocation };
            ControlledLinkInformation = controlledLinkInformation;
            _fileSystem = fileSystem;
        }

        public string ProjectLocation { get; }
        public string ProjectGuid { get; }
        public string ModelGuid { get; }
        public string Region { get; }
        public List<string> CacheLocations { get; }
        public Maybe<ControlledLinkInformation> ControlledLinkInformation { get; }

        /// <summary>
        /// The resource's path in each cache location.
        /// </summary>
        public List<string> GetCacheModelResourceLocations(string resourceFileName)
        {
            // One path per location, in list order: "C:\a" and "D:\b" with "m.rvt" give
            // "C:\a\m.rvt", "D:\b\m.rvt".
            return CacheLocations.Select(location => _fileSystem.Path.Combine(location, resourceFileName)).ToList();
        }

        public void LogCacheLocations(ILog logger)
        {
            // One debug line, with the locations joined by ", ".
            logger.Debug($"Cache locations of model {ModelGuid}: {string.Join(", ", CacheLocations)}");
        }
    }
}
