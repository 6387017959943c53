using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Autodesk.SmartMonkey.Utility
{
    /// <summary>The polling intervals: One (notifications, profiles), Two (heartbeat, health), Three (projects), and the timeline's and new messages'.</summary>
    public enum PoolingTimeType
    {
        One,
        Two,
        Three,
        Activity,
        NewMessage
    }

    /// <summary>
    /// Settings from the app's .config (appSettings): the polling times ("PoolingTime.{type}", in
    /// milliseconds; "PoolingTime.{type}.Push" while push messages arrive), "LogExpiredDays",
    /// "RestrictedFileExtensions" (comma separated) and the feature switches.
    /// </summary>
    public static class CommonUtilities
    {
        private static readonly int[] s_defaultPoolingTimes = { 10000, 60000, 300000, 30000, 5000 };
        private static readonly char[] s_invalidCharacters = { '<', '>', '&', '"', '\'', '\\', '/' };
        private static Configuration s_configuration;

        public static string AssemblyFullPath
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>The .config of the application (of its domain).</summary>
        public static Configuration AppConfiguration
        {
            get
            {
                if (s_configuration == null)
                {
                    var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
                    s_configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return s_configuration;
            }
        }

        public static string GetConfigureValue(string key)
        {
            var element = AppConfiguration.AppSettings.Settings[key];
            return element == null ? null : element.Value;
        }

        public static bool IsEnabledAppSetting(string key)
        {
            bool enabled;
            return bool.TryParse(GetConfigureValue(key), out enabled) && enabled;
        }

        public static int GetPoolingTime(PoolingTimeType type, bool isPushEnabled = false)
        {
            int time;
            if (isPushEnabled && int.TryParse(GetConfigureValue("PoolingTime." + type + ".Push"), out time))
            {
                return time;
            }
            return int.TryParse(GetConfigureValue("PoolingTime." + type), out time) ? time : s_defaultPoolingTimes[(int)type];
        }

        public static int GetLogExpiredDays()
        {
            int days;
            return int.TryParse(GetConfigureValue("LogExpiredDays"), out days) ? days : 30;
        }

        /// <summary>Lower case, each with its dot, as Path.GetExtension gives them.</summary>
        public static string[] GetRestrictedFileExtensions()
        {
            string value = GetConfigureValue("RestrictedFileExtensions") ?? "exe,bat,cmd,com,msi,vbs,js,scr";
            return value.Split(',').Select(e => e.Trim().TrimStart('.').ToLowerInvariant()).Where(e => e.Length > 0).Select(e => "." + e).ToArray();
        }

        public static bool IsContainInvalidCharacters(string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOfAny(s_invalidCharacters) >= 0;
        }

        /// <summary>Loads the libraries named in "DynamicLoadLibraries" (comma separated, beside this assembly) before the UI needs them.</summary>
        public static void dynamicLoadLibraries()
        {
            string names = GetConfigureValue("DynamicLoadLibraries");
            if (string.IsNullOrEmpty(names))
            {
                return;
            }
            string folder = System.IO.Path.GetDirectoryName(AssemblyFullPath);
            foreach (string name in names.Split(','))
            {
                try
                {
                    Assembly.LoadFrom(System.IO.Path.Combine(folder, name.Trim()));
                }
                catch (Exception e)
                {
                    LogUtilities.LogWarn(typeof(CommonUtilities), e.Message, e);
                }
            }
        }
    }
}
