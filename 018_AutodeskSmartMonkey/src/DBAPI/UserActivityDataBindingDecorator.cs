/*
 * Wraps user activity records in bindable view objects that raise property-change notifications,
 * and picks the wrapper subtype from the activity's verb. Each wrapper copies the time and
 * complement state out of the record in Synch, which runs on construction and on later refreshes.
 * Synch then recomputes Availability, marking a record Doubtful when it has stayed in processing
 * longer than a configured number of minutes. Wrappers serialize by writing the record as a JSON
 * string, and they rebuild by parsing it back and running Synch again. LastActivity is a separate
 * small bindable holder of a model id, a complement state and a modification time.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
	public abstract class UDADataBindingDecorator : INotifyPropertyChanged, IEquatable<UDADataBindingDecorator>, IComparable<UDADataBindingDecorator>, ISynchable<UserActivityDTO>, ISerializable
	{
        /// <summary>
        /// Minutes a processing record may age before it counts as Doubtful; the static constructor
        /// sets it once per process.
        /// </summary>
        private static readonly int SWC_Timeout;
        static UDADataBindingDecorator()
        {
            SWC_Timeout = 180;
            try
            {
                var kvElement = CommonUtilities.AppConfiguration.AppSettings.Settings["SyncWithCentralTimeOut"];
                if (kvElement != null)
                {
                    // int.TryParse writes 0 to the field on failure, so the default is restored
                    // here: a setting of "abc" leaves 180, while "60" gives 60. A missing key
                    // keeps 180 without parsing.
                    if (!int.TryParse(kvElement.Value, out SWC_Timeout)) SWC_Timeout = 180;
                }
            }
            catch (Exception exception)
            {
                // A failure while reading configuration is logged, and the timeout keeps the 180
                // default assigned above.
                LogUtilities.LogWarn(typeof(UDADataBindingDecorator), exception.Message, exception);
            }
        }

        #region Constructor
        public UDADataBindingDecorator(UserActivityDTO usrObj)
        {
            // All state comes from Synch, so construction and later refreshes fill the fields the
            // same way.
            Synch(usrObj);
        }

        // https://msdn.microsoft.com/en-us/library/ty01x675(v=vs.100).aspx
        protected UDADataBindingDecorator(SerializationInfo info, StreamingContext context)
        {
            string strUserActivityData = (string)info.GetValue("UserActivityData", typeof(string));
            // An empty string marks a wrapper serialized without a record; m_uad then stays null
            // and Synch is skipped, leaving ActivityTime, State and Availability at their
            // defaults.
            if (!string.IsNullOrEmpty(strUserActivityData))
            {
                m_uad = JsonUtilities.JsonToObj<UserActivityDTO>(strUserActivityData);
                if (m_uad != null)
                {
                    // Derived fields are not in the stream, so Synch rebuilds them from the parsed
                    // record.
                    Synch(m_uad); 
                }
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // Only the record is written, as JSON; a null record becomes an empty string,
                // which the deserializing constructor treats as no record.
                string strUserActivityData = (m_uad != null) ? JsonUtilities.ObjToJson(m_uad) : string.Empty;
                info.AddValue("UserActivityData", strUserActivityData);
            }
            catch (Exception exception)
            {
                // Failures are logged as warnings instead of being thrown to the serializer.
                LogUtilities.LogWarn(this, exception.ToString(), exception);
            }
        }
        #endregion Constructor

        #region Property
        /// <summary>
        /// DTO exposes the record last passed to Synch; Id reads through it, so it needs a loaded
        /// record.
        /// </summary>
        public UserActivityDTO DTO => m_uad;
        public string Id => m_uad.Id;
        protected UserActivityDTO m_uad;

        DateTime _activityTime;
        public DateTime ActivityTime
        {
            get { return _activityTime; }
            set
            {
                // This setter and those below raise PropertyChanged only when the value actually
                // differs.
                if (value != _activityTime)
                {
                    _activityTime = value;
                    NotifyPropertyChanged("ActivityTime");
                }
            }
        }

        public virtual string Title => String.Empty;

        private ActivityComplementState _state;
        public ActivityComplementState State
        {
            get { return _state; }
            set
            {
                if (value != _state)
                {
                    _state = value;
                    // IsProcessing and IsValidProcessingStatus are computed from State, so bound
                    // views are told to re-read them as well.
                    NotifyPropertyChanged("State");
                    NotifyPropertyChanged("IsProcessing");
                    NotifyPropertyChanged("IsValidProcessingStatus");
                }
            }
        }

        public bool IsProcessing => State == ActivityComplementState.Processing;

        private AvailabilityStatus _availability;
        public AvailabilityStatus Availability
        {
            get { return _availability; }
            // Only CheckAvailability sets this, so the value is recomputed on each Synch and does
            // not change as time passes between calls.
            private set
            {
                if (value != _availability)
                {
                    _availability = value;
                    NotifyPropertyChanged("Availability");
                }
            }
        }

        public bool IsValidProcessingStatus => State == ActivityComplementState.Processing && Availability == AvailabilityStatus.Available;
        #endregion Property

        #region operator override
        public bool Equals(UDADataBindingDecorator other)
        {
            // Equality uses the record's Id, not the reference or the timestamps.
            return this.Id == other.Id;
        }

        public int CompareTo(UDADataBindingDecorator other)
        {
            // Arguments are swapped so that sorting puts the latest ActivityTime first: for this
            // at 10:00 and other at 09:00 it returns a negative value, so 10:00 sorts ahead.
            return DateTime.Compare(other.ActivityTime, this.ActivityTime);
        }
        #endregion operator override

        #region ISynchable Implement
        public string GetId()
        {
            // The synch key is the creation time as text, not Id, and it matches what
            // IdenticalWith compares.
            return this.m_uad.CreatedOn.ToString();
        }

        public void Synch(UserActivityDTO activity)
        {
            // Derived fields are set before m_uad changes; State keeps its previous value when the
            // record has no Complement.
            ActivityTime = activity.ModifiedOn;
            if (activity.Complement != null)
            {
                State = activity.Complement.State;
            }

            m_uad = activity;

            // Must run after m_uad is assigned, since CheckAvailability reads the new record.
            CheckAvailability();
        }

        public bool IdenticalWith(UserActivityDTO activity)
        {
            return m_uad.CreatedOn.Equals(activity.CreatedOn);
        }
        #endregion ISynchable Implement

        #region INotifyPropertyChanged items
        /// <summary>
        /// Handlers are not serialized, so a rebuilt wrapper starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        private PropertyChangedEventHandler PropertyChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedEvent += value; }
            remove { PropertyChangedEvent -= value; }
        }

        protected void NotifyPropertyChanged(string propertyName)
		{
            if (PropertyChangedEvent != null)
			{
                PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}
        #endregion INotifyPropertyChanged items

        #region Private method
        private void CheckAvailability()
        {
            // With the default of 180: a processing record created 200 minutes before UtcNow
            // becomes Doubtful, while one created 30 minutes before stays Available. A record that
            // is not processing, or has no Complement, is Available.
            if (m_uad.Complement != null && (m_uad.Complement.State == ActivityComplementState.Processing))
            {
                // Set as doubtful if the record ticket being generated for more than SWC_Timeout minutes
                if ((DateTime.UtcNow - DTO.CreatedOn).TotalMinutes > SWC_Timeout)
                {
                    Availability = AvailabilityStatus.Doubtful;
                    return;
                }
            }

            Availability = AvailabilityStatus.Available;
        }
        #endregion Private method
    }

    public class UDADataBindingDecoratorFactory
    {
        /// <summary>
        /// Image and State activities get the project wrapper, and Create, Update and Delete get the social
        /// wrapper. Any other verb throws NotSupportedException.
        /// </summary>
        public static UDADataBindingDecorator Generate(UserActivityDTO dto)
        {
            UDADataBindingDecorator ret = null;

            switch (dto.Verb)
            {
                case ActivityVerb.Image:
                case ActivityVerb.State:
                    ret = new UDAProjectDataBindingDecorator(dto);
                    break;
                case ActivityVerb.Create:
                case ActivityVerb.Update:
                case ActivityVerb.Delete:
                    ret = new UDASocialNetworkDataBindingDecorator(dto);
                    break;
                default:
                    throw new NotSupportedException(string.Format("{0} is not supported activity verb.", dto.Verb.ToString()));                
            }

            return ret;
        }
    }


    [Serializable]
    public class UDAProjectDataBindingDecorator : UDADataBindingDecorator
    {
        public UDAProjectDataBindingDecorator(UserActivityDTO usrObj) : base(usrObj) { }

        public UDAProjectDataBindingDecorator(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public string ProjectThumbnail { set; get; }

        public override string Title
        {
            get
            {
                // Fallback order: DisplayName, else the last path segment of an Id holding a
                // backslash (C:\Models\A.rvt gives A.rvt), else this placeholder.
                var result = "Unknown Name";
                if (m_uad != null && m_uad.Object != null)
                {
                    if (!string.IsNullOrWhiteSpace(m_uad.Object.DisplayName))
                    {
                        result = m_uad.Object.DisplayName;
                    }
                    else if(!string.IsNullOrWhiteSpace(m_uad.Object.Id) && m_uad.Object.Id.Contains(@"\"))
                    {
                        result = Path.GetFileName(m_uad.Object.Id);
                    }
                }

                return result;
            }
        }
    }

    [Serializable]
    public class UDASocialNetworkDataBindingDecorator : UDADataBindingDecorator
    {
        public UDASocialNetworkDataBindingDecorator(UserActivityDTO usrObj) : base(usrObj) { }

        public UDASocialNetworkDataBindingDecorator(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public string LeftDisPlayName
        {
            // These read straight through to the record's Subject and Object, so they show the
            // latest Synch without raising change notifications of their own.
            get { return DTO.Subject.DisplayName; }
        }

        public string LeftThumbnail
        {
            get { return DTO.Subject.Thumbnail; }
        }

        public object RightDisplayName
        {
            get { return DTO.Object.DisplayName; }
        }

        public object RightThumbnail
        {
            get { return DTO.Object.Thumbnail; }
        }

        public string ActivityMessage { set; get; }
    }

    public class LastActivity : INotifyPropertyChanged
    {
        private ActivityComplementState _complementState;
        public ActivityComplementState ComplementState
        {
            get { return _complementState; }
            set
            {
                if (value != _complementState)
                {
                    _complementState = value;
                    // CallerMemberName fills in the calling property's name, here ComplementState,
                    // and likewise in the other setters.
                    NotifyPropertyChanged();
                }
            }
        }

        private string _modelId = String.Empty;
        public string ModelId
        {
            get { return _modelId; }
            set
            {
                if (value != _modelId)
                {
                    _modelId = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Null until a time is assigned.
        /// </summary>
        private DateTime? _modifiedOn = null;
        public DateTime? ModifiedOn
        {
            get { return _modifiedOn; }
            set
            {
                if (value != _modifiedOn)
                {
                    _modifiedOn = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private PropertyChangedEventHandler PropertyChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedEvent += value; }
            remove { PropertyChangedEvent -= value; }
        }

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChangedEvent != null)
            {
                PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
