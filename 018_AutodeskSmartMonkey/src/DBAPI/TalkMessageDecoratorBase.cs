/*
 * Serializable base for binding a chat message. Sender details, text, ids and chat type are plain
 * auto-properties, while TimeStamp, SendOrSaveStatus and IsLoading raise PropertyChanged only when
 * their value changes. Equals treats two messages as the same by MessageId when this one has one.
 * Otherwise it matches by timestamp, or by text when the two are less than a second apart.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using System;
using SmartMonkey.Common;
using System.ComponentModel;
using SmartMonkeyDB.Interface;
using Autodesk.SmartMonkey.DB;


namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public abstract class TalkMessageDecoratorBase : IEquatable<TalkMessageDecoratorBase>, INotifyPropertyChanged
    {
        /// <summary>
        /// DefaultValue only tells designers and serializers the default; it does not set the
        /// property. These strings therefore start as null.
        /// </summary>
        [DefaultValue("")]
        public string FromUserId { get; set; }

        [DefaultValue("")]
        public string FromUserName { get; set; }

        [DefaultValue("")]
        public string FromUserThumbnail { get; set; }

        [DefaultValue("")]
        public string Message { get; set; }

        [DefaultValue("")]
        public string MessageId { get; set; }

        [DefaultValue(ChatType.OneOnOne)]
        public ChatType ChatType { get; set; }

        [DefaultValue("")]
        public string LocalMessageId { get; set; }

        DateTime? m_timeStamp = null;

        public DateTime? TimeStamp
        {
            get { return m_timeStamp; }
            set { if (value != m_timeStamp) { m_timeStamp = value; NotifyPropertyChanged("TimeStamp"); } }
        }

        private SendOrSaveStatus m_sendOrSaveStatus;
        public SendOrSaveStatus SendOrSaveStatus
        {
            get { return m_sendOrSaveStatus; }
            set
            {
                if (value != m_sendOrSaveStatus)
                {
                    m_sendOrSaveStatus = value;
                    NotifyPropertyChanged("SendOrSaveStatus");
                }
            }
        }

        bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    NotifyPropertyChanged("IsLoading");
                }
            }
        }

        /// <summary>
        /// True only for the two pending states, whether saving or sending.
        /// </summary>
        public bool IsStatusPending()
        {
            return m_sendOrSaveStatus == SendOrSaveStatus.SavingPending || m_sendOrSaveStatus == SendOrSaveStatus.SendingPending;
        }

        public bool Equals(TalkMessageDecoratorBase other)
        {
            // Messages from different senders are never equal, whatever their ids.
            if (null == other || FromUserId != other.FromUserId)
            {
                return false;
            }
            // When this message has a MessageId, the ids alone decide. The timestamp and text
            // fallbacks apply only when it has none.
            if (String.IsNullOrEmpty(MessageId))
            {
                if (String.IsNullOrEmpty(other.MessageId))
                {
                    // With neither id set, equality rests on TimeStamp alone, and two null
                    // timestamps count as equal.
                    return other.TimeStamp == TimeStamp;
                }
                else
                {
                    // The cast throws InvalidOperationException if either timestamp is null.
                    // The whole gap is truncated to seconds, so only messages less than one second
                    // apart fall through to comparing the text.
                    TimeSpan diffSec = (TimeSpan)(other.TimeStamp - TimeStamp);
                    // The cast to long truncates toward zero. A gap of 0.7 s or -0.7 s gives 0 and
                    // the texts are compared, while 1.2 s gives 1.
                    if ((long)diffSec.TotalSeconds == 0)
                    {
                        return Message == other.Message;
                    }
                    else
                    {
                        // Here this MessageId is empty and the other's is not, so this comparison
                        // yields false.
                        return MessageId == other.MessageId;
                    }
                }
            }
            else
            {
                return MessageId == other.MessageId;
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // If something is listening for propery changes then raise the event
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
