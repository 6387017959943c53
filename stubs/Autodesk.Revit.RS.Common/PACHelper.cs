// Stand-in for the model service's client helper (vendor library, not served): the version file of a cached model.
// The "{model}.ver" file lists the cached versions, one "number|minor|episode" line each, in ascending order, and the
// "{model}.res" file the resources of each, one "number|resource file" line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    public interface ICacheModelManager
    {
        /// <summary>
        ///     The newest cached version, null when none is.
        /// </summary>
        ModelVersion LatestVersion { get; }

        void Append(ModelDataResourceMap versions);

        /// <summary>
        ///     Drops the cached versions the map doesn't hold.
        /// </summary>
        void RemoveObsolete(ModelDataResourceMap versions);
    }

    public static class PACHelper
    {
        public static ICacheModelManager GetCacheModelManager(string projectLocation, Guid modelGuid, List<string> cacheLocations)
        {
            return new CacheModelManager(Path.Combine(projectLocation, modelGuid + ".ver"), Path.Combine(projectLocation, modelGuid + ".res"));
        }

        private class CacheModelManager : ICacheModelManager
        {
            private readonly string _versionFile;
            private readonly string _resourceFile;

            public CacheModelManager(string versionFile, string resourceFile)
            {
                _versionFile = versionFile;
                _resourceFile = resourceFile;
            }

            public ModelVersion LatestVersion => ReadVersions().LastOrDefault();

            public void Append(ModelDataResourceMap versions)
            {
                File.AppendAllLines(_versionFile, versions.Keys.Select(v =>
                    $"{v.Version.Version}|{v.Version.MinorVersion}|{v.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID}"));
                File.AppendAllLines(_resourceFile, versions.SelectMany(v => v.Value.Select(r => $"{v.Key.Version.Version}|{r.Key.ResourceFileName}")));
            }

            public void RemoveObsolete(ModelDataResourceMap versions)
            {
                var kept = new HashSet<int>(versions.Keys.Select(v => v.Version.Version));
                if (File.Exists(_versionFile))
                    File.WriteAllLines(_versionFile, File.ReadAllLines(_versionFile).Where(l => kept.Contains(int.Parse(l.Split('|')[0]))));
                if (File.Exists(_resourceFile))
                    File.WriteAllLines(_resourceFile, File.ReadAllLines(_resourceFile).Where(l => kept.Contains(int.Parse(l.Split('|')[0]))));
            }

            private IEnumerable<ModelVersion> ReadVersions()
            {
                if (!File.Exists(_versionFile))
                    return Enumerable.Empty<ModelVersion>();
                return File.ReadAllLines(_versionFile).Where(l => l.Length > 0).Select(l => l.Split('|')).Select(p =>
                    new ModelVersion(new VersionNumber(int.Parse(p[0]), int.Parse(p[1])),
                        new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(Guid.Parse(p[2]))), new GUIDValue(Guid.Empty))));
            }
        }
    }
}
