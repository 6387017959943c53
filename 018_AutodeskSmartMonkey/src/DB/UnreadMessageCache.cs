using System.Collections.Generic;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using System.Windows.Threading;

using Autodesk.SmartMonkey.Events;
//Disable the warning which suggests add "new" decorator for inherited members.
#pragma warning disable 108

namespace Autodesk.SmartMonkey.DB
{
    public class UnreadMessageCache
    {
        //string is target id (user name or channel name), int is unread message count
        private Dictionary<string, int> m_hasUnreadMessage;

        public UnreadMessageCache()
        {
            m_hasUnreadMessage = new Dictionary<string, int>();
        }

        public int this[string id]
        {
            get
            {
                if(m_hasUnreadMessage.ContainsKey(id))
                {
                    return m_hasUnreadMessage[id];
                }
                return 0;
            }
            set
            {
                if (m_hasUnreadMessage.ContainsKey(id))
                {
                    if (m_hasUnreadMessage[id] != value)
                    {
                        m_hasUnreadMessage[id] = value;
                    }
                }
                else
                {
                    m_hasUnreadMessage.Add(id, value);
                }

                //record the last talk target id
                LastTalkTargetId = id;
                MonkeyDataCacheManager.OnUnreadMessageUpdate();
            }
        }


        public int UnreadMessageCount
        {
            get
            {
                int unreadMessageCount = 0;
                if (m_hasUnreadMessage == null)
                {
                    return unreadMessageCount;
                }
                foreach (KeyValuePair<string, int> pair in m_hasUnreadMessage)
                {
                    unreadMessageCount += pair.Value;
                }
                return unreadMessageCount;
            }
        }

        //could be used to restore chat view between application restarting
        public string LastTalkTargetId { get; private set; }
    }
}
