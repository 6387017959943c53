/*
 * Abstract base for a recent-chat entry that is ordered by its time. Time raises PropertyChanged
 * when it changes, and CompareTo sorts entries by that time. HistoryTime and IsHistoryViewed hold
 * extra per-entry state that is left out of binary serialization.
 */
using System;
using System.ComponentModel;
using SmartMonkeyDB.Interface;
using SmartMonkey.Common;
using Autodesk.SmartMonkey.Contract.DataContracts;
namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public abstract class RecentChatDataBinding : IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Only this time is serialized. The two history fields below come back as
        /// DateTime.MinValue and false after deserialization, since those are their type defaults.
        /// </summary>
        protected DateTime m_time;
        [NonSerialized]
        protected DateTime m_historyTime = DateTime.MinValue;
        [NonSerialized]
        protected bool m_historyViewed = false;
        public abstract string TargetId { get; }
        public DateTime Time
        {
            get { return m_time; }
            set
            {
                if (value != m_time)
                {
                    m_time = value;
                    // No name is passed, so listeners get an empty property name. Under
                    // INotifyPropertyChanged conventions this means any property may have changed.
                    NotifyPropertyChanged();
                }
            }
        }
        public RecentChatDataBinding(DateTime time)
        {
            m_time = time;
        }
        public int CompareTo(object other)
        {
            var diffChat = other as RecentChatDataBinding;
            // Any other object, including null or a type that is not a chat entry, compares as
            // equal (0) and does not throw.
            if (null == diffChat)
            {
                return 0;
            }

            // The entry with the smaller Time gets a negative result, so an ascending sort puts
            // earlier chats first.
            return m_time.CompareTo(diffChat.Time);
        }

        public DateTime HistoryTime
        {
            get { return m_historyTime; }
            // Unlike Time, neither history setter raises PropertyChanged, so bound views are not
            // told of updates to these two values.
            set 
            {if (value != m_historyTime)
                {
                    m_historyTime = value;
                }
            }
        }

        public bool IsHistoryViewed
        {
            get
            {
                return m_historyViewed;
            }
            set
            {
                if(m_historyViewed != value)
                {
                    m_historyViewed= value;
                }
            }
        }
        

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName= "")
        {
            // If something is listening for propery changes then raise the event
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
