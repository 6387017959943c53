/*
 * Keeps per-user groups of caches in one static MonkeyDataCache and saves that instance to an
 * encrypted file with BinaryFormatter. GetMonkeyDataCacheItem maps a user id to a
 * MonkeyDataCacheItem and creates the item on first request, while a null or empty id gets one
 * shared unsigned-in item. Serialize writes the current instance through a CryptoStream.
 * DeSerialize reads it back under the same file name, which selects both the path and the
 * decryptor. A loaded instance replaces the static one only if it reads cleanly and its stored
 * cache version matches the running one; otherwise the file is deleted.
 */
using Autodesk.SmartMonkey.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.SmartMonkey.Version;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Autodesk.SmartMonkey.DB
{
    [Serializable]
    public class MonkeyDataCache
    {
        #region const
        #endregion
        #region fields
        /// <summary>
        /// Created when the type initializes, so the instance starts empty. DeSerialize may swap
        /// it, and a reference taken before loading keeps pointing at the replaced object.
        /// </summary>
        [NonSerialized]
        private static MonkeyDataCache s_monkeyDataCache = new MonkeyDataCache();

        /// <summary>
        /// True while OnResolveAssembly is loading on this thread, so a nested resolve request
        /// for the same load returns null instead of calling Assembly.Load again.
        /// </summary>
        [ThreadStatic]
        private static bool s_resolving;

        //every time we publish, the cache version should be changed to the new data to avoid old style cahced incompartibe issue
        //for example, for LMV, one day we change the data style of LMV, then we have to chaned to a new version
        //when the cache version is not the same, we won't use the cache
        [OptionalField]
        private int m_cacheVersion = VersionManager.GetCacheVersion();

        //user id anddatacachetime
        private Dictionary<string, MonkeyDataCacheItem> m_cacheTable = new Dictionary<string, MonkeyDataCacheItem>();
        #endregion

        #region Constructors
        private MonkeyDataCache()
        { }
        #endregion

        #region Propartities
        public static MonkeyDataCache MonkeyDataCacheInstance
        {
            get
            {
                return s_monkeyDataCache;
            }
        }
        #endregion

        #region method
        /// <summary>
        /// Returns the cache group for a user, so repeated calls with the same id return the same
        /// object, and changes made through it stay in the table until the next Serialize.
        /// </summary>
        public MonkeyDataCacheItem GetMonkeyDataCacheItem(string userId)
        {
            // if the id is null or empty, then return the unsignedincache
            if (String.IsNullOrEmpty(userId))
            {
                // Null or empty ids never reach the table, so the unsigned-in item is neither
                // stored per user nor written to the file.
                return MonkeyDataCacheItem.UnsignedinCache;
            }
            // if the dictionary don't contains the id item, create new.
            if (!m_cacheTable.ContainsKey(userId))
            {
                // The table uses the default ordinal string comparer, so ids that differ only in
                // case, such as "Abc" and "abc", get separate items.
                m_cacheTable[userId] = new MonkeyDataCacheItem();
            }
            return m_cacheTable[userId];
        }
        #endregion

        #region Serialize and Deserialize
        /// <summary>
        /// Any exception from the path lookup, encryption or formatter is logged as a warning and
        /// swallowed, so callers get no failure signal.
        /// </summary>
        public static void Serialize(string fileName)
        {
            try
            {
                // The using blocks dispose the CryptoStream first, which flushes its final block
                // before the file stream closes. File.Create overwrites an existing file of the
                // same name.
                using (Stream stream = File.Create(FileUtilities.GetDataCachePath(fileName)))
                using (Stream cryptoStream = new CryptoStream(stream, CryptorUtilities.CreateEncryptor(fileName), CryptoStreamMode.Write))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // Writes the whole graph reachable from the static instance, so every type
                    // held in a serialized field must itself be serializable, or the call throws
                    // into the catch below.
                    bf.Serialize(cryptoStream, s_monkeyDataCache);
                }
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(MonkeyDataCache), e.Message);
            }
        }

        /// <summary>
        /// Loads the cache that Serialize wrote under the same file name. With no file present it
        /// returns at once and the current instance stays.
        /// </summary>
        public static void DeSerialize(string fileName)
        {
            string path = FileUtilities.GetDataCachePath(fileName);
            if (!File.Exists(path))
            {
                return;
            }
            //doens't find out the why, but these C# file can't found any more, we have to resolve the assembly manually.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

            // temp stays null unless a current-version cache was read, and the finally block uses
            // that to decide whether to replace the static instance.
            MonkeyDataCache temp = null;
            try
            {
                using (Stream stream = File.Open(path, FileMode.Open))
                using (Stream cryptoStream = new CryptoStream(stream, CryptorUtilities.CreateDecryptor(fileName), CryptoStreamMode.Read))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    temp = (MonkeyDataCache)bf.Deserialize(cryptoStream); // may throw exception: cast to MonkeyDataCache error
                }
                //if the cache expires, we just delete it
                if (temp != null && temp.IsCacheExpired())
                {
                    // cache expired
                    temp = null;
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                temp = null;
                // Any read failure, such as a wrong key, a corrupt file or a failed cast, also
                // deletes the file, so the same bad data is not read on the next start.
                File.Delete(path);
                LogUtilities.LogWarn(typeof(MonkeyDataCache), e.Message);
            }
            finally
            {
                // Only a successful, current load replaces the static instance; on every other
                // path the in-memory cache is left as it was.
                if (temp != null)
                {
                    s_monkeyDataCache = temp;
                }
                // Removed in finally so the handler is attached only for this read, even when
                // deserialization throws.
                AppDomain.CurrentDomain.AssemblyResolve -= OnResolveAssembly;
            }
        }

        /// <summary>
        /// Answers the assembly lookups the formatter raises while reading. It first tries
        /// Assembly.Load with the requested name, and if that throws it logs the error and hands
        /// back the assembly that contains this class.
        /// </summary>
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (s_resolving)
            {
                return null;
            }
            try
            {
                // Set before loading because Assembly.Load can raise AssemblyResolve again on this
                // same thread for the same name.
                s_resolving = true;
                Assembly thisAssembly = Assembly.Load(args.Name);
                if (thisAssembly != null)
                {
                    return thisAssembly;
                }
            }catch(Exception e)
            {
                LogUtilities.LogWarn(typeof(MonkeyDataCache), e.Message);
            }
            finally
            {
                s_resolving = false;
            }

            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Any difference counts as expired, whether the stored version is newer or older; for
        /// example, a stored 3 against a running 4 discards the file. A graph saved without the
        /// optional field loads with m_cacheVersion at 0, because field initializers do not run
        /// during binary deserialization.
        /// </summary>
        private bool IsCacheExpired()
        {
            //out of date, check version
            if (m_cacheVersion != VersionManager.GetCacheVersion())
            {
                return true;
            }

            return false;
        }
        #endregion
    }

    /// <summary>
    /// Groups one user's caches. Serialized fields are saved with the user, while NonSerialized
    /// ones are rebuilt empty each session.
    /// </summary>
    [Serializable]
    public class MonkeyDataCacheItem
    {
        #region const
        private static readonly MonkeyDataCacheItem s_unsignedinCache = new MonkeyDataCacheItem();
        #endregion

        #region Field
        private UserDataCache m_userDataCache;
        private ContactCache m_contactCache;
        private ProjectCache m_projectCache;
        /// <summary>
        /// NonSerialized fields come back null after DeSerialize because no constructor runs then.
        /// The property getters below recreate them empty on first access.
        /// </summary>
        [NonSerialized]
        private PrivateChatDataCache m_privatechatDataChace;
        [NonSerialized]
        private ProjectChatDataCache m_projectChatDataCache;
        [NonSerialized]
        private TimelineFilterDataCache m_timelineFilterDataCache;
        private WorkboardCache m_workboardCache;
        private LastTalkDataCache m_lastTalkDataCache;
        private CategoryDataCache m_categoryDataCache;
        [NonSerialized]
        private UnreadMessageCache m_unreadMessageCache;
        private ChatHistoryCache m_chatHistoryCache;
        [NonSerialized]
        private NotificationDataCache m_notificationDataCache;
        #endregion

        #region Constructors
        /// <summary>
        /// Runs only for items created at run time, not for items restored by the formatter, which
        /// is why every getter also checks for null.
        /// </summary>
        public MonkeyDataCacheItem()
        {
            m_userDataCache = new UserDataCache();
            m_contactCache = new ContactCache();
            m_projectCache = new ProjectCache();
            m_privatechatDataChace = new PrivateChatDataCache();
            m_projectChatDataCache = new ProjectChatDataCache();
            m_timelineFilterDataCache = new TimelineFilterDataCache();
            m_workboardCache = new WorkboardCache();
            m_lastTalkDataCache = new LastTalkDataCache();
            m_notificationDataCache = new NotificationDataCache();
            m_categoryDataCache = new CategoryDataCache();
            m_unreadMessageCache = new UnreadMessageCache();
            m_chatHistoryCache = new ChatHistoryCache();
        }
        #endregion

        #region Propartities
        public static MonkeyDataCacheItem UnsignedinCache
        {
            get
            {
                return s_unsignedinCache;
            }
        }

        /// <summary>
        /// Each getter follows the same rule: a null field is replaced with a new empty cache that
        /// is then kept, so callers never receive null.
        /// </summary>
        public UserDataCache UsersDataCache
        {
            get
            {
                if (m_userDataCache == null)
                {
                    m_userDataCache = new UserDataCache();
                }
                return m_userDataCache;
            }
        }

        public ContactCache ContactCache
        {
            get
            {
                if (m_contactCache == null)
                {
                    m_contactCache = new ContactCache();
                }
                return m_contactCache;
            }
        }

        public ProjectCache ProjectCache
        {
            get
            {
                if (m_projectCache == null)
                {
                    m_projectCache = new ProjectCache();
                }
                return m_projectCache;
            }
        }

        public PrivateChatDataCache PrivateChatDataCache
        {
            get
            {
                if (m_privatechatDataChace == null)
                {
                    m_privatechatDataChace = new PrivateChatDataCache();
                }
                return m_privatechatDataChace;
            }
        }

        public UnreadMessageCache UnreadMessageCache
        {
            get
            {
                if (m_unreadMessageCache == null)
                {
                    m_unreadMessageCache = new UnreadMessageCache();
                }
                return m_unreadMessageCache;
            }
        }

        public ProjectChatDataCache ProjectChatDataCache
        {
            get
            {
                if (m_projectChatDataCache == null)
                {
                    m_projectChatDataCache = new ProjectChatDataCache();
                }
                return m_projectChatDataCache;
            }
        }

        public ChatHistoryCache ChatHistoryCache
        {
            get
            {
                if (m_chatHistoryCache == null)
                {
                    m_chatHistoryCache = new ChatHistoryCache();
                }
                return m_chatHistoryCache;
            }
        }

        public TimelineFilterDataCache TimelineFilterDataCache
        {
            get
            {
                if (m_timelineFilterDataCache == null)
                {
                    m_timelineFilterDataCache = new TimelineFilterDataCache();
                }
                return m_timelineFilterDataCache;
            }
        }

        public WorkboardCache WorkboardCache
        {
            get
            {
                if (m_workboardCache == null)
                {
                    m_workboardCache = new WorkboardCache();
                }
                return m_workboardCache;
            }
        }

        public LastTalkDataCache LastTalkDataCache
        {
            get
            {
                if (m_lastTalkDataCache == null)
                {
                    m_lastTalkDataCache = new LastTalkDataCache();
                }
                return m_lastTalkDataCache;
            }
        }

        public NotificationDataCache NotificationDataCache
        {
            get
            {
                // Unlike the other getters, this one also rebuilds the cache when any of its three
                // item collections is null, and discards whatever the old object held; for
                // example, a cache whose Notifications is null is replaced whole.
                if (m_notificationDataCache == null || m_notificationDataCache.ActionItems == null || m_notificationDataCache.InformItems == null || m_notificationDataCache.Notifications == null)
                {
                    m_notificationDataCache = new NotificationDataCache();
                }
                return m_notificationDataCache;
            }
        }

        public CategoryDataCache CategoryDataCache
        {
            get
            {
                if (m_categoryDataCache == null)
                {
                    m_categoryDataCache = new CategoryDataCache();
                }
                return m_categoryDataCache;
            }
        }
        #endregion

    }
}
