/*
 * Keeps a list of conversation ids in an ObservableCollection so bound views see changes. Add
 * skips ids already present, and Remove ignores ids that are absent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.SmartMonkey.DB
{
    [System.Serializable]
    public class LastTalkDataCache
    {
        private ObservableCollection<string> m_friendOrGroupIds;

        public ObservableCollection<string> FriendOrGroupIds
        {
            get
            {
                return m_friendOrGroupIds;
            }
        }

        public LastTalkDataCache ()
        {
            m_friendOrGroupIds = new ObservableCollection<string>();
        }

        public void Add(string conversationId)
        {
            // Guarding with Contains keeps the list free of duplicates, and a repeated id keeps
            // its first position.
            if (!m_friendOrGroupIds.Contains(conversationId))
            {
                m_friendOrGroupIds.Add(conversationId);
            }
        }

        public void Remove(string conversationId)
        {
            if (m_friendOrGroupIds.Contains(conversationId))
            {
                m_friendOrGroupIds.Remove(conversationId);
            }
        }
    }
}
