using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.Settings.Exceptions;
using Autodesk.C4R.PAC.Core.Settings.Extensions;
using Autodesk.Extensions.Collections;
using Autodesk.RevitServer.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using Autodesk.Extensions;
using Autodesk.Revit.Config.Client;
using Autodesk.Gateway.Client;
using Autodesk.Revit.Config.Client.Configuration;
using Formatting = Newtonsoft.Json.Formatting;

namespace Autodesk.C4R.PAC.Core.Settings
{
    /// <summary>
    /// Holds the merged settings in a concurrent dictionary, clamps integer settings to per-key
    /// minimums and maximums on every read, and writes changed values back to config.json under a
    /// static lock shared by all instances.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private readonly List<string> _localConfigFileDefaultItems;
        private static readonly object _localConfigFileUpdateLocker = new object();

        private const string SettingsKey = "Settings";
        private readonly string _localConfigFileFolderPath;
        private readonly string _localConfigFilePath;

        private readonly ConcurrentDictionary<string, object> _settings;
        private readonly Dictionary<string, int> _maxAcceleratorSettings;

        private readonly ILog _logger;
        private readonly IFileSystem _fileSystem;

        private readonly int _diskCacheLimitDefaultCloudConfigGB;
        private string _rootCachePath;

        private readonly IDictionary<string, string> _configMappingCloudToLocal;

        /// <summary>
        /// The folder that holds config.json and the cache root PacCache: appSettings "PacFolder"
        /// (relative to the program's folder), by default the local application data's
        /// ConfigFolderName.
        /// </summary>
        public const string PacFolderSettingName = "PacFolder";

        /// <summary>
        /// Merges the defaults, the cloud settings and the local config.json, each over the one
        /// before; the cloud's maxQueueDepth caps QueueDepth instead. A missing or invalid config.json
        /// is written anew with the merged disk cache limit and available-space choice.
        /// </summary>
        public SettingsManager(ILog logger, ICloudConfigClient cloudConfigClient, IFileSystem fileSystem)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _localConfigFileFolderPath = _fileSystem.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                System.Configuration.ConfigurationManager.AppSettings[PacFolderSettingName] ??
                _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingConstants.ConfigFolderName));
            _localConfigFilePath = _fileSystem.Path.Combine(_localConfigFileFolderPath, "config.json");
            _rootCachePath = _fileSystem.Path.Combine(_localConfigFileFolderPath, "PacCache");
            _localConfigFileDefaultItems = new List<string> { SettingConstants.DiskCacheLimitName, SettingConstants.IsUseAvailableDiskSpaceName };
            // Cloud names differ from local ones only in case, which the merge ignores.
            _configMappingCloudToLocal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _maxAcceleratorSettings = new Dictionary<string, int>(SettingConstants.MaxAcceleratorSettingsValues);

            var cloudSettings = new Dictionary<string, object>();
            try
            {
                cloudSettings = LoadSettingsFromCloudConfigFile(cloudConfigClient);
            }
            catch (Exception e)
            {
                _logger.Warn("Unable to read the cloud settings: " + e.Message);
            }
            ApplyMaxQueueDepthFromCloudSettings(_maxAcceleratorSettings, cloudSettings, _logger);

            var cloudOverDefaults = OverrideValues(new Dictionary<string, object>(SettingConstants.DefaultAcceleratorSettings), cloudSettings);
            _diskCacheLimitDefaultCloudConfigGB = int.TryParse($"{cloudOverDefaults[SettingConstants.DiskCacheLimitName]}", out var defaultLimit)
                ? defaultLimit
                : SettingConstants.DefaultDiskCacheLimitGB;

            var localSettings = LoadSettingsFromLocalConfigFile();
            _settings = new ConcurrentDictionary<string, object>(OverrideValues(cloudOverDefaults, localSettings));
            if (localSettings.Count == 0)
            {
                CreateOrUpdateConfigFile(cloudOverDefaults);
            }
        }

        public int DiskCacheLimitGB
        {
            get
            {
                object value;
                int size;

                // Reading this property is not side-effect free: SetDiskCacheSizeLimitGB checks
                // the stored value against free disk space and, when it is in range, stores it
                // again (a no-op if unchanged).
                if (_settings.TryGetValue("DiskCacheLimitGB", out value) && Int32.TryParse(value.ToString(), out size))
                {
                    try
                    {
                        // Out-of-range values are clamped here rather than rethrown, so a stored
                        // 500 with 120 GB of safe free space reads back as 120 while the stored
                        // value stays 500.
                        SetDiskCacheSizeLimitGB(size);
                    }
                    catch (AboveMaxValueException ex)
                    {
                        return (int)ex.MaxValue;
                    }
                    catch (BelowMinValueException ex)
                    {
                        return (int)ex.MinValue;
                    }

                    return size;
                }
                else
                {
                    _logger.Warn("The value is not correct. The default value is taken for DiskCacheLimitGB setting.");
                    // Fallback when the key is missing or not an integer; nothing is written back,
                    // so the next read repeats the warning.
                    return SettingConstants.DefaultDiskCacheLimitGB;
                }
            }
        }

        public int DiskCacheLimitDefaultCloudConfigGB => _diskCacheLimitDefaultCloudConfigGB;

        public string RootCachePath
        {
            get { return _rootCachePath; }
            set { _rootCachePath = value; }
        }

        /// <summary>
        /// Gets the growth factor for the disk cache limit.
        /// </summary>
        /// <value>
        /// The growth factor for the disk cache limit.
        /// </value>
        public int DiskGapPercentage => GetAdjustedLimitedConfigValue("DiskGapPercentage");

        /// <summary>
        /// Gets the trim frequency in seconds.
        /// </summary>
        /// <value>
        /// The trim frequency in seconds.
        /// </value>
        public int TrimFrequencySec => GetAdjustedLimitedConfigValue("TrimFrequencySec");

        /// <summary>
        /// Gets the queue depth.
        /// </summary>
        /// <value>
        /// The queue depth.
        /// </value>
        public int QueueDepth => GetAdjustedLimitedConfigValue("QueueDepth");

        /// <summary>
        /// Gets the file cache expiration time in hours.
        /// </summary>
        /// <value>
        /// The file cache expiration time in hours.
        /// </value>
        public int CacheItemTTLHours => GetAdjustedLimitedConfigValue("CacheItemTTLHours");

        /// <summary>
        /// Gets the revision fetch limit.
        /// </summary>
        /// <value>
        /// The revision fetch limit.
        /// </value>
        public int RevisionFetchLimit => GetAdjustedLimitedConfigValue("RevisionFetchLimit");

        /// <summary>
        /// Gets the model poll frequency in seconds.
        /// </summary>
        /// <value>
        /// The model poll frequency in seconds.
        /// </value>
        public int PollFrequencySec => GetAdjustedLimitedConfigValue("PollFrequencySec");

        /// <summary>
        /// Gets the size of a buffer which will be used in poll functionality
        /// to increase a next poll attempt to prevent thundering herd issue.
        /// </summary>
        public int MaxPollFrequencySecRandomBuffer => GetAdjustedLimitedConfigValue("MaxPollFrequencySecRandomBuffer");

        /// <summary>
        /// Gets a value indicating whether [use available disk space].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use available disk space]; otherwise, <c>false</c>.
        /// </value>
        public bool IsUseAvailableDiskSpace => GetValidatedConfigBoolValue("IsUseAvailableDiskSpace");

        /// <summary>
        /// Gets the poll Filesystem events interval in seconds.
        /// </summary>
        /// <value>
        /// The Filesystem events interval in seconds.
        /// </value>
        public int PollFilesystemEventsIntervalSec => GetAdjustedLimitedConfigValue("PollFilesystemEventsIntervalSec");

        /// <summary>
        /// Start the update process for disk cache limit.
        /// </summary>
        /// <param name="newSizeGB">The new limit of DiskCacheLimit.</param>
        public void SetDiskCacheSizeLimitGB(long newSizeGB)
        {
            // The upper bound depends on current free space on the cache drive, so the same value
            // can be accepted now and rejected later.
            var upperValue = DriveUtils.GetSafeFreeDiskSpaceGb(_fileSystem, RootCachePath, DiskGapPercentage);

            // The lower bound is checked before the upper one, so a value of 0 always reports
            // BelowMinValueException even if the drive is full.
            if (newSizeGB < SettingConstants.MinDiskCacheLimitGB)
            {
                _logger.Warn(string.Format("Unable to set Disk Cache Limit to {0} GB due to the low boundary is {1}.", newSizeGB, SettingConstants.MinDiskCacheLimitGB));
                throw new BelowMinValueException(SettingConstants.MinDiskCacheLimitGB);
            }
            if (newSizeGB > upperValue)
            {
                _logger.Warn(string.Format("Unable to set Disk Cache Limit to {0} GB due to the high boundary is {1}.", newSizeGB, upperValue));
                throw new AboveMaxValueException(upperValue);
            }

            // Cast is safe only because the value has already been checked against upperValue.
            UpdateSetting("DiskCacheLimitGB", (int)newSizeGB);
        }

        /// <summary>
        /// Applies <c>maxQueueDepth</c> from cloud settings to the cap used for clamping <c>QueueDepth</c>, then
        /// removes that key from <paramref name="cloudSettings"/>.
        /// </summary>
        /// <param name="maxAcceleratorSettings">Target cap dictionary.</param>
        /// <param name="cloudSettings">Raw cloud key/values; <c>maxQueueDepth</c> is removed when present.</param>
        /// <param name="logger">Optional log for success or invalid-value messages.</param>
        internal static void ApplyMaxQueueDepthFromCloudSettings(
            IDictionary<string, int> maxAcceleratorSettings,
            Dictionary<string, object> cloudSettings,
            ILog logger = null)
        {
            // Matching is case-insensitive, and the key is removed even when its value is invalid,
            // so it never reaches the merged settings as an ordinary entry.
            if (cloudSettings == null || cloudSettings.Count == 0)
            {
                return;
            }

            const string maxQueueDepthCloudKey = "maxQueueDepth";
            var cloudKeyMatch = cloudSettings.Keys.FirstOrDefault(
                key => string.Equals(key, maxQueueDepthCloudKey, StringComparison.OrdinalIgnoreCase));
            if (cloudKeyMatch == null)
            {
                return;
            }

            var rawValue = cloudSettings[cloudKeyMatch];
            cloudSettings.Remove(cloudKeyMatch);

            // Values that are null, non-numeric or below 1 leave the existing cap untouched; for
            // example "0" or "abc" keeps the default cap.
            if (!int.TryParse(rawValue?.ToString(), out var cloudMaxQueueDepth)
                || cloudMaxQueueDepth < SettingConstants.MinQueueDepth)
            {
                logger?.Warn(
                    $"PAC settings: cloud max queue depth value '{rawValue}' is invalid or below minimum " +
                    $"{SettingConstants.MinQueueDepth}; default cap unchanged.");
                return;
            }

            maxAcceleratorSettings["QueueDepth"] = cloudMaxQueueDepth;
            logger?.Info(
                $"PAC settings: max queue depth cap updated from cloud to {cloudMaxQueueDepth}.");
        }

        /// <summary>
        /// Loads the settings from cloud config file.
        /// </summary>
        /// <param name="cloudConfigClient">The cloud config client.</param>
        /// <returns>Cloud settings without deprecated entries, with keys mapped to their local names.</returns>
        private Dictionary<string, object> LoadSettingsFromCloudConfigFile(ICloudConfigClient cloudConfigClient)
        {
            // In case if no settings returned, an empty dictionary is created.
            Dictionary<string, object> cloudSettings = cloudConfigClient.GetPacSettings() ?? new Dictionary<string, object>();

            // Deprecated cloud keys are dropped before renaming, so a deprecated cloud name is
            // removed even if it also appears in the cloud-to-local mapping.
            HashSet<string> deprecatedSettings = DeprecatedSettingConstants.CloudConfigSettingsForOldPACs.AsHashSet();
            // If a mapped name collides with a key that is already local, ToDictionary throws on
            // the duplicate key.
            return cloudSettings.Where(x => !deprecatedSettings.Contains(x.Key))
                .Select(x => _configMappingCloudToLocal.TryGetValue(x.Key, out string value) ? new KeyValuePair<string, object>(value, x.Value) : x)
                .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Loads settings from local config file.
        /// </summary>
        /// <returns>An instance of <c>Dictionary&lt;string, object&gt;</c>.</returns>
        private Dictionary<string, object> LoadSettingsFromLocalConfigFile()
        {
            Dictionary<string, object> settingsDictionary = new Dictionary<string, object>();

            // An invalid or missing file yields an empty dictionary, so the caller falls back to
            // defaults or cloud values.
            if (!ValidateConfigFile())
            {
                return settingsDictionary;
            }

            try
            {
                // Reads take the same static lock as writes, so a read never sees a half-written
                // file from another instance.
                lock (_localConfigFileUpdateLocker)
                {
                    var json = JObject.Parse(_fileSystem.File.ReadAllText(_localConfigFilePath));
                    // Any parse or shape error ends in the catch below and returns an empty
                    // dictionary instead of failing startup.
                    settingsDictionary = json[SettingsKey].Value<JObject>().ToObject<Dictionary<string, object>>();
                    return settingsDictionary;
                }
            }
            catch
            {
                return settingsDictionary;
            }
        }

        /// <summary>
        /// Write setting to local config file.
        /// </summary>
        private void WriteSettingToLocalConfigFile(string key, object value)
        {
            lock (_localConfigFileUpdateLocker)
            {
                // When the file is missing or lacks a Settings section it is rebuilt first from
                // current in-memory settings, so the write below has an object to patch.
                if (!ValidateConfigFile())
                {
                    CreateOrUpdateConfigFile(new Dictionary<string, object>(_settings));
                }

                JObject jObject = JObject.Parse(_fileSystem.File.ReadAllText(_localConfigFilePath));
                // Only this one key is patched; other keys in the file, including ones not known
                // to this class, are kept.
                jObject[SettingsKey][key] = new JValue(value);
                var fileContent = jObject.ToString(Formatting.Indented);
                _fileSystem.File.WriteAllText(_localConfigFilePath, fileContent);
            }
        }

        /// <summary>
        /// Gets the specified settings value from the local dictionary and limits the value on the maximum and minimum value.
        /// </summary>
        private int GetAdjustedLimitedConfigValue(string configName)
        {
            // Each caller must have a default for the key already merged into _settings; a missing
            // key is a programming error, not bad input.
            if (!_settings.ContainsKey(configName))
            {
                throw new ArgumentException("The specified setting is missing.");
            }

            if (!int.TryParse(_settings[configName].ToString(), out var currentValue))
            {
                _logger.Warn($"The specified setting {configName} is not a valid integer. Used default value.");
                // Invalid values fall back to the default, which is not itself clamped.
                return Convert.ToInt32(SettingConstants.DefaultAcceleratorSettings[configName]);
            }

            // The maximum is checked before the minimum, so if a max below the min were configured
            // the max would win.
            if (currentValue > _maxAcceleratorSettings[configName])
            {
                _logger.Warn($"The specified setting {configName} is greater than maximum. Used max value.");
                return _maxAcceleratorSettings[configName];
            }

            if (currentValue < SettingConstants.MinAcceleratorSettingsValues[configName])
            {
                _logger.Warn($"The specified setting {configName} is less than minimum. Used minimum value.");
                return SettingConstants.MinAcceleratorSettingsValues[configName];
            }

            return currentValue;
        }

        private bool GetValidatedConfigBoolValue(string configName)
        {
            var value = $"{_settings[configName]}";
            bool result;

            if (bool.TryParse(value, out result))
            {
                return result;
            }
            else
            {
                _logger.Warn($"The specified setting {configName} has invalid bool format - {value}");
                // A bad boolean is replaced with false and persisted, so the warning appears only
                // once.
                UpdateSetting(configName, false);
                return false;
            }
        }

        /// <summary>
        /// Updates the setting with a new value.
        /// <para>
        /// Adds or updates the <c>key</c> entry in <see cref="_settings"/>. When an existing entry changes,
        /// the new value is also written to <c>config.json</c>.
        /// </para>
        /// </summary>
        /// <param name="key">The name of the settings key.</param>
        /// <param name="value">The new value.</param>
        private void UpdateSetting(string key, object value)
        {
            _logger.Info($"Start updating new value of {key} setting.");

            // object.Equals compares boxed values, so int 5 and long 5, or the string "5", count
            // as different and trigger a write.
            if (_settings.TryGetValue(key, out var oldValue) && object.Equals(value, oldValue))
            {
                _logger.Info($"The value for {key} setting has not changed, the update is complete.");
                return;
            }

            // The file is written only on the update path; a key added for the first time stays in
            // memory only. A failed write is logged and the in-memory value is still updated.
            _settings.AddOrUpdate(key, value, (oldKey, _) =>
            {
                try
                {
                    // This delegate may run more than once under contention, so the file can be
                    // written more than once for a single update.
                    WriteSettingToLocalConfigFile(oldKey, value);
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Error on writing value {0} for {1} setting to local config.json file. Exception: {2}", value, key, ex.Message));
                }

                return value;
            });

            _logger.Info($"The update for {key} setting has finished.");
        }

        /// <summary>
        /// Overrides one dictionary with another
        /// </summary>
        /// <param name="firstDict">Original dictionary</param>
        /// <param name="secondDict">Dictionary which overrides the original</param>
        /// <returns>A new dictionary with resulting values of the override</returns>
        private Dictionary<string, object> OverrideValues(Dictionary<string, object> firstDict, Dictionary<string, object> secondDict)
        {
            if (firstDict == null)
            {
                return secondDict ?? new Dictionary<string, object>();
            }
            if (secondDict == null)
            {
                return firstDict;
            }

            // Keys are merged case-insensitively and secondDict wins; the key casing comes from
            // the first occurrence. For example, firstDict {"QueueDepth":4} and secondDict
            // {"queuedepth":8} give {"QueueDepth":8}.
            return firstDict
                .Concat(secondDict) // Combine dictionaries
                .GroupBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase) // Group pairs by key
                .ToDictionary(group => group.Key, group => group.Last().Value); // For each group select the last key-value pair
        }

        private bool ValidateConfigFile()
        {
            var isValid = true;

            try
            {
                // Any read or parse failure, not only a missing file, marks the file invalid, and
                // callers then overwrite it.
                var json = JObject.Parse(_fileSystem.File.ReadAllText(_localConfigFilePath));

                // Validate the config file has Settings
                if (json[SettingsKey] == null)
                {
                    _logger.Warn("Settings section is missing or empty in config.json file. Added defaults.");
                    isValid = false;
                }
            }
            catch (FileNotFoundException)
            {
                _logger.Error("File config.json doesn't exist. Creating new one. Path: " + _localConfigFilePath);
                isValid = false;
            }
            catch (Exception ex)
            {
                _logger.Error("Error processing config.json file: " + ex.Message + ". Creating new one with default params.");
                isValid = false;
            }

            return isValid;
        }

        private void CreateOrUpdateConfigFile(Dictionary<string, object> settingsDictionary)
        {
            // The directory is created outside the lock; CreateDirectory does nothing if the
            // folder already exists, so a race between callers is harmless.
            if (!_fileSystem.Directory.Exists(_localConfigFileFolderPath))
            {
                _fileSystem.Directory.CreateDirectory(_localConfigFileFolderPath);
            }
            lock (_localConfigFileUpdateLocker)
            {
                JObject jObject = new JObject();
                JObject jObjectSettings = new JObject();
                foreach (var item in settingsDictionary)
                {
                    // Only whitelisted keys are persisted, so cloud-only values never leak into
                    // the local file.
                    if (!_localConfigFileDefaultItems.Contains(item.Key))
                        continue;

                    jObjectSettings[item.Key] = new JValue(item.Value);
                }

                jObject[SettingsKey] = jObjectSettings;

                // This replaces the whole file, dropping any keys outside the whitelist that were
                // there before.
                _fileSystem.File.WriteAllText(_localConfigFilePath, jObject.ToString(Formatting.Indented));
            }
        }
    }
}
