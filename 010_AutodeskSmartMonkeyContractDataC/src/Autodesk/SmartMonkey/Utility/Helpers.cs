using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Autodesk.SmartMonkey.Utility
{
    public static class JsonUtilities
    {
        public static string ObjToJson<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T JsonToObj<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class XmlHelper
    {
        /// <summary>Parses the text with no DTD and no external resolution.</summary>
        public static XmlDocument LoadXmlSafely(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                doc.Load(reader);
            }
            return doc;
        }
    }

    /// <summary>Runs one action now and the other when disposed (a flag set for the length of a using block).</summary>
    public sealed class BeforeAndAfterBlock : IDisposable
    {
        private readonly Action m_after;

        public BeforeAndAfterBlock(Action before, Action after)
        {
            m_after = after;
            before();
        }

        public void Dispose()
        {
            m_after();
        }
    }

    public static class CategoryUtilities
    {
        /// <summary>The id of the category that holds the contacts of no other one.</summary>
        public const string UncategorizedCategoryId = "Uncategorized";

        public static bool IsUncategorizedCategory(string categoryId)
        {
            return categoryId == UncategorizedCategoryId;
        }
    }

    public static class DateTimeUtil
    {
        public static bool IsToday(DateTime dateTime)
        {
            return dateTime.ToLocalTime().Date == DateTime.Today;
        }

        /// <summary>The local time, as the time of day today and as the short date and time otherwise.</summary>
        public static string FormatShortDateTime(DateTime dateTime)
        {
            DateTime local = dateTime.ToLocalTime();
            return IsToday(dateTime) ? local.ToString("t", CultureInfo.CurrentCulture) : local.ToString("g", CultureInfo.CurrentCulture);
        }
    }

    public static class GUIDUtility
    {
        public static string CreateGUIDStr()
        {
            return Guid.NewGuid().ToString();
        }
    }

    public class ProcessUtility
    {
        private static readonly ProcessUtility s_instance = new ProcessUtility();

        public static ProcessUtility GetInstance()
        {
            return s_instance;
        }

        public IntPtr GetMainWindowHandle(int processId)
        {
            return Process.GetProcessById(processId).MainWindowHandle;
        }
    }

    /// <summary>The panel's values under HKEY_CURRENT_USER\Software\SmartMonkey.</summary>
    public static class RegistryHelper
    {
        private const string KeyPath = @"Software\SmartMonkey";

        public static object GetValue(string name, object defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        public static void SetValue(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value);
            }
        }
    }

    /// <summary>The panel's main element and the scheduler of its UI thread, set when the panel starts.</summary>
    public static class WPFUtility
    {
        public static DependencyObject MainWindow { get; set; }
        public static TaskScheduler UITaskScheduler { get; set; }
    }

    public interface IEmailSender
    {
        void SendEmail(string mailTo);
        void SendEmailWithAlert(string mailTo, DependencyObject parent);
    }

    /// <summary>
    /// The cloud sign-in's addresses (appSettings "A360HubRegistry", "OxygenServerUrl") and the URL signing of
    /// the signed-in session: the sign-in sets Signer (a URL and a method to the signature, as the hub
    /// client's SignUrlDelegate takes it).
    /// </summary>
    public static class OAuthHelper
    {
        public static Func<Uri, string, string> Signer { get; set; }

        public static string GetSignedUrl(Uri url, string method)
        {
            return Signer == null ? null : Signer(url, method);
        }

        /// <summary>The URL with the session's signature as its "oauth" query parameter, for a browser.</summary>
        public static string GetRedirectUrl(string url, string method)
        {
            string signature = GetSignedUrl(new Uri(url), method);
            if (string.IsNullOrEmpty(signature))
            {
                return url;
            }
            return url + (url.Contains("?") ? "&" : "?") + "oauth=" + Uri.EscapeDataString(signature);
        }

        public static string GetA360HubRegistry()
        {
            return CommonUtilities.GetConfigureValue("A360HubRegistry");
        }

        public static string GetOxygenServerUrl()
        {
            return CommonUtilities.GetConfigureValue("OxygenServerUrl");
        }
    }
}
