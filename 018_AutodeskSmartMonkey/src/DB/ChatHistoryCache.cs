/*
 * Holds a user's recent chats in one observable collection; GetChatHistory hands out that same
 * instance, so UI bound to it sees every add and remove made here. Adding does not check for
 * duplicates, and removing drops the first equal entry.
 */
namespace Autodesk.SmartMonkey.DB
{
    using System.Collections.ObjectModel;
    using Autodesk.SmartMonkey.DBAPI;
    using Autodesk.SmartMonkey.Events;

    [System.Serializable()]
    public class ChatHistoryCache
    {
        private ObservableCollection<RecentChatDataBinding> m_recentChatContacts = new ObservableCollection<RecentChatDataBinding>();

        public ObservableCollection<RecentChatDataBinding> GetChatHistory()
        {
            return m_recentChatContacts;
        }

        public void AddRecentChat(RecentChatDataBinding recentChat)
        {
            m_recentChatContacts.Add(recentChat);
        }

        public void RemoveRecentChat(RecentChatDataBinding recentChat)
        {
            m_recentChatContacts.Remove(recentChat);
        }
    }
}
