// Stand-in for the vendor's cloud-config client (not served): only the members the cache service core (008) calls.
// The configuration is one JSON object:
//   { "pubNubOrigin": "...",
//     "services": { "<region>": { "<service>": { "scheme": "http", "host": "127.0.0.1", "port": 80, "path": "/" } } },
//     "dataStorageProviders": { "<region>": "S3" },
//     "revitAccelerator": { "settings": { "<name>": value }, "help": { "endpoint": "..." } } }
// The file accessor reads it from the file that appSettings "RevitCloudConfigFile" names (by default
// RevitCloudConfig.json; relative to the program's folder); the service accessor gets it from the address it is given.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Revit.Config.Client.Configuration;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.Config.Client
{
    public interface ILogger
    {
        void LogMessage(string message);
    }

    /// <summary>
    ///     Reads the configuration's JSON text from where it is kept.
    /// </summary>
    public interface IRevitConfigSettingsAccessor
    {
        Task<string> ReadAsync();
    }

    public class RevitConfiguration
    {
        private readonly JObject _json;

        public RevitConfiguration(JObject json)
        {
            _json = json;
        }

        internal JObject Json => _json;

        public string GetPubNubOrigin() => (string)_json["pubNubOrigin"];

        public Dictionary<string, object> GetRevitAcceleratorSettings() => Section("settings");

        public Dictionary<string, object> GetRevitAcceleratorHelp() => Section("help");

        private Dictionary<string, object> Section(string name) =>
            (_json["revitAccelerator"]?[name] as JObject)?.ToObject<Dictionary<string, object>>();
    }

    public class RevitCloudClientSettingsWrapper : IDisposable
    {
        private readonly IRevitConfigSettingsAccessor _accessor;
        private RevitConfiguration _configuration;

        public RevitCloudClientSettingsWrapper(IRevitConfigSettingsAccessor accessor)
        {
            _accessor = accessor;
        }

        public static IRevitConfigSettingsAccessor CreateRevitConfigSettingsFileAccessor(ILogger logger) =>
            new Accessor(logger, () => Task.FromResult(File.ReadAllText(ConfigFilePath())), "file " + ConfigFilePath());

        public static IRevitConfigSettingsAccessor CreateRevitConfigSettingsServiceAccessor(ILogger logger, Uri uri) =>
            new Accessor(logger, async () =>
            {
                using (var client = new HttpClient())
                {
                    return await client.GetStringAsync(uri).ConfigureAwait(false);
                }
            }, uri.ToString());

        /// <summary>
        ///     The configuration, read once; an empty one when it can't be read.
        /// </summary>
        public async Task<RevitConfiguration> GetRevitConfigurationAsync()
        {
            if (_configuration == null)
            {
                var text = await _accessor.ReadAsync().ConfigureAwait(false);
                _configuration = text == null ? null : new RevitConfiguration(JObject.Parse(text));
            }
            return _configuration ?? new RevitConfiguration(new JObject());
        }

        public bool AcquiredRevitConfiguration() => _configuration != null;

        /// <summary>
        ///     The endpoint of the service in the region, null when the region has none.
        /// </summary>
        public async Task<EndpointElement> GetServiceEndpointAsync(string region, string serviceName)
        {
            var endpoint = (await GetRevitConfigurationAsync().ConfigureAwait(false)).Json["services"]?[region]?[serviceName];
            return endpoint == null ? null : new EndpointElement
            {
                Name = serviceName,
                Scheme = (string)endpoint["scheme"],
                Host = (string)endpoint["host"],
                Port = (int?)endpoint["port"] ?? 0,
                Path = (string)endpoint["path"]
            };
        }

        public async Task<string> GetDataStorageProviderNameAsync(string region) =>
            (string)(await GetRevitConfigurationAsync().ConfigureAwait(false)).Json["dataStorageProviders"]?[region];

        public void Dispose()
        {
        }

        private static string ConfigFilePath() =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["RevitCloudConfigFile"] ?? "RevitCloudConfig.json");

        private class Accessor : IRevitConfigSettingsAccessor
        {
            private readonly ILogger _logger;
            private readonly Func<Task<string>> _read;
            private readonly string _source;

            public Accessor(ILogger logger, Func<Task<string>> read, string source)
            {
                _logger = logger;
                _read = read;
                _source = source;
            }

            public async Task<string> ReadAsync()
            {
                try
                {
                    return await _read().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger.LogMessage($"Unable to read the cloud configuration from {_source}: {e.Message}");
                    return null;
                }
            }
        }
    }
}

namespace Autodesk.Revit.Config.Client.Configuration
{
    public class EndpointElement
    {
        public string Name { get; set; }
        public string Scheme { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
    }
}
