using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    public class PrivateChatDataCache
    {
        private Dictionary<string, ObservableCollection<TalkMessageDecoratorBase>> m_chatData;

        public PrivateChatDataCache()
        {
            m_chatData = new Dictionary<string, ObservableCollection<TalkMessageDecoratorBase>>();
        }

        public  Dictionary<string, ObservableCollection<TalkMessageDecoratorBase>>  DataCache
        {
            get
            { return this.m_chatData; }
        }

        public ObservableCollection<TalkMessageDecoratorBase> GetPrivateChatCacheItem(string userId)
        {

            if (!DataCache.ContainsKey(userId))
            {
                DataCache[userId] = new ObservableCollection<TalkMessageDecoratorBase>();
            }
            return DataCache[userId];
        }

    }
}
