/*
 * Maps group ids to observable message lists. A list is created empty the first time a group is
 * requested, so callers get a collection they can bind to or append to.
 */
using System.Collections.Generic;
using Autodesk.SmartMonkey.DBAPI;
using System.Collections.ObjectModel;

namespace Autodesk.SmartMonkey.DB
{
    public class ProjectChatDataCache
    {
        private Dictionary<string, ObservableCollection<TalkMessageDecoratorBase>> m_chatData = null;

        public ProjectChatDataCache ()
        {
            this.m_chatData = new Dictionary<string, ObservableCollection<TalkMessageDecoratorBase>>();
        }

        public Dictionary<string, ObservableCollection<TalkMessageDecoratorBase>> DataCache
        {
            get
            {
                return m_chatData;
            }
        }

        public ObservableCollection<TalkMessageDecoratorBase> GetProjectChatCacheItem(string groupId)
        {
            // Later calls return the same instance, so messages one caller adds appear to every
            // holder; a null groupId makes the dictionary throw.
            if (!this.DataCache.ContainsKey(groupId))
            {
                DataCache[groupId] = new ObservableCollection<TalkMessageDecoratorBase>();
            }

            return DataCache[groupId];
        }
    }
}
