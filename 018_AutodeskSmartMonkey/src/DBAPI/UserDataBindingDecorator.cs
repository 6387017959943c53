/*
 * Wraps a user record in a bindable object whose properties raise change notifications, and Synch
 * fills and refreshes it. Synch copies identity, status, credential type, avatar and model fields
 * every time. It keeps the previous display name, email, location and job data when the record
 * leaves those parts null. The wrapper is built with an optional host id, and when the host's own
 * model id changes an ActiveModelChangedEvent is published. Equality and hashing use UserId, and
 * display fallbacks come from resource strings.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using SmartMonkey.Common;
using System;
using System.ComponentModel;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.DBAPI
{
    // don't clear the [Serializable] since it used to share the dataContext in WPF.
	[Serializable]
    public class UserDataBindingDecorator : ISynchable<UserDTO>, INotifyPropertyChanged
    {
        #region Data Members
        /// <summary>
        /// These public fields back the properties below; writing them directly skips change
        /// notifications and the model-change event.
        /// </summary>
        public string _userId;
        public string _userName;
        public string _a360Id;
        public string _jalranixId;
        public string _jalranixUserName;
        public UserOnlineStatus _status;
        public string _emailAddress;
        public string _city;
        public string _country;
        public string _jobPosition;
        public string _company;
        public string _avatarPath;
        public string _modelId;
        public string _modelName;
        /// <summary>
        /// Not serialized; the Activity getter creates a fresh LastActivity on first read after
        /// construction or deserialization.
        /// </summary>
        [NonSerializedAttribute()] private LastActivity _activity;
        public string _hostId;
        private UserCredentialType _credentialType;

        #endregion Data Members

        public UserDataBindingDecorator(UserDTO userData, string hostId = null)
        {
            // HostId must be set before Synch, because the ModelId setter compares it with UserId
            // to decide whether to publish.
            _hostId = hostId;
            Synch(userData);
        }

        #region Properties

        public string UserId
        {
            get { return _userId; }
            private set
            {
                if (value != _userId)
                {
                    _userId = value;
                    NotifyPropertyChanged("UserId");
                }
            }
        }

        public string UserName
        {
            get { return _userName; }
            private set
            {
                if (value != _userName)
                {
                    _userName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public string A360Id
        {
            get { return _a360Id; }
            private set
            {
                if (value != _a360Id)
                {
                    _a360Id = value;
                    NotifyPropertyChanged("A360Id");
                }
            }
        }

        public string AutodeskId
        {
            get { return _jalranixId; }
            private set
            {
                if (value != _jalranixId)
                {
                    _jalranixId = value;
                    NotifyPropertyChanged("AutodeskId");
                }
            }
        }

        public string AutodeskUserName
        {
            get { return _jalranixUserName; }
            private set
            {
                if (value != _jalranixUserName)
                {
                    _jalranixUserName = value;
                    NotifyPropertyChanged("AutodeskUserName");
                }
            }
        }

        /// <summary>
        /// Unlike the other copied fields, OnlineStatus has a public setter, so callers can change
        /// it outside Synch.
        /// </summary>
        public UserOnlineStatus OnlineStatus
        {
            get { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    NotifyPropertyChanged("OnlineStatus");
                }
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            private set
            {
                if (value != _emailAddress)
                {
                    _emailAddress = value;
                    NotifyPropertyChanged("EmailAddress");
                }
            }
        }

        public string City
        {
            get { return _city; }
            private set
            {
                if (value != _city)
                {
                    _city = value;
                    NotifyPropertyChanged("City");
                    // Address is built from City and Country, so its binding is refreshed as well.
                    NotifyPropertyChanged("Address");
                }
            }
        }

        public string Country
        {
            get { return _country; }
            private set
            {
                if (value != _country)
                {
                    _country = value;
                    NotifyPropertyChanged("Country");
                    NotifyPropertyChanged("Address");
                }
            }
        }

        public string Address
        {
            get
            {
                // Trim(',') strips only commas at the ends. Null City and Country give ", " and
                // then " ", which is whitespace and yields IsNotAvailable; a null City with
                // Country "France" gives " France".
                string address = string.Format("{0}, {1}", City, Country).Trim(',');
                if (!string.IsNullOrWhiteSpace(address))
                {
                    return address;
                }
                else
                {
                    return Resources.Resources.IsNotAvailable;
                }
            }
        }

        public string JobPosition
        {
            get
            {
                // The getter falls back to resource text for null or empty values, while the field
                // keeps the raw value that the setter compares against.
                if (!string.IsNullOrEmpty(_jobPosition))
                {
                    return _jobPosition;
                }

                return Resources.Resources.NoJobPosition;
            }

            private set
            {
                if (value != _jobPosition)
                {
                    _jobPosition = value;
                    NotifyPropertyChanged("JobPosition");
                }
            }
        }

        public string Company
        {
            get
            {
                if (!string.IsNullOrEmpty(_company))
                {
                    return _company;
                }

                // Same fallback rule as JobPosition, using the no-organization text.
                return Resources.Resources.NoOrganization;
            }

            private set
            {
                if (value != _company)
                {
                    _company = value;
                    NotifyPropertyChanged("Company");
                }
            }
        }

        public string AvatarPath
        {
            get { return _avatarPath; }
            private set
            {
                if (value != _avatarPath)
                {
                    _avatarPath = value;
                    NotifyPropertyChanged("AvatarPath");
                }
            }
        }

        public string ModelId
        {
            get { return _modelId; }
            private set
            {
                if (value != _modelId)
                {
                    _modelId = value;
                    NotifyPropertyChanged("ModelId");

                    // which means that the host team is changed.
                    if (HostId == UserId)
                    {
                        // Fires only for the host's own wrapper. The first Synch from the
                        // constructor can publish too when the host's record carries a model id,
                        // since _modelId starts null.
                        EventBase<ActiveModelChangedEvent, ActiveModelChangedEventArgs>.Instance.Publish(new ActiveModelChangedEventArgs() { ActiveCentralModelId = _modelId});
                    }                 
                }
            }
        }

        public string ModelName
        {
            get { return _modelName; }
            private set
            {
                if (value != _modelName)
                {
                    _modelName = value;
                    NotifyPropertyChanged("ModelName");
                }
            }
        }

        public LastActivity Activity
        {
            get
            {
                // Created lazily so the getter never returns null; creating it here raises no
                // notification.
                if (_activity == null)
                {
                    _activity = new LastActivity();
                }
                return _activity;
            }
            private set
            {
                if (value != _activity)
                {
                    _activity = value;
                    NotifyPropertyChanged("Activity");
                }
            }
        }

        public string HostId
        {
            get { return _hostId; }
            private set
            {
                if (value != _hostId)
                {
                    _hostId = value;
                    NotifyPropertyChanged("HostId");
                }
            }
        }

        public UserCredentialType CredentialType
        {
            get{ return _credentialType; }
            private set
            {
                if (value != _credentialType)
                {
                    _credentialType = value;
                    NotifyPropertyChanged("CredentialType");
                }
            }
        }

        #endregion Properties

        #region Operator Override

        public override string ToString()
        {
            // Returns the display name, which is null if no record has supplied one.
            return UserName;
        }

        public override bool Equals(object obj)
        {
            UserDataBindingDecorator objToComp = obj as UserDataBindingDecorator;
            if (objToComp == null)
                return false;

            // Two wrappers match when their UserId strings match, including when both are null.
            if (this.UserId == objToComp.UserId)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: a null UserId hashes to 0, and equal ids give equal hashes.
            return UserId == null ? 0 : UserId.GetHashCode();
        }

        #endregion Operator Override

        #region ISynchable implement
        public string GetId()
        {
            // The synch key is UserId, in the same form IdenticalWith compares.
            return this.UserId;
        }

        public void Synch(UserDTO user)
        {
            // UserId is set first so that the ModelId setter further down compares HostId with the
            // new user's id.
            UserId = user.Id.ToString();
            // A null display name keeps the previous UserName instead of clearing it.
            if (user.DisplayName != null)
                UserName = user.DisplayName;
            // These are copied unconditionally, so null values in the record clear the earlier
            // ones.
            A360Id = user.A360ProId;
            AutodeskId = user.AutodeskID;
            AutodeskUserName = user.AutodeskUserName;
            OnlineStatus = user.Status;
            CredentialType = user.Type;
            AvatarPath = user.AvatarPath;
            ModelId = user.ModelId;
            ModelName = user.ModelName;

            // Email, location and job data change only when the record carries those parts;
            // otherwise the earlier values stay.
            if (user.ContactInfo != null && user.ContactInfo.Email != null)
                EmailAddress = user.ContactInfo.Email;
            if (user.Location != null && user.Location.Address != null)
            {
                City = user.Location.Address.City;
                Country = user.Location.Address.Country;
            }
            if (user.JobProfile != null)
            {
                JobPosition = user.JobProfile.JobPosition;
                Company = user.JobProfile.Company;
            }
        }

        public bool IdenticalWith(UserDTO user)
        {
            // Matches by the record's Id rendered as text, the same form stored in UserId.
            return UserId == user.Id.ToString();
        }

     #endregion
        #region INotifyPropertyChanged items

        /// <summary>
        /// Handlers are not serialized, so a copy made through serialization has no subscribers.
        /// </summary>
        [field: NonSerializedAttribute()]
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
    }
}
