/*
 * Wraps a contact record as a bindable, serializable item that keeps only the contact's profile id
 * and the host it belongs to. The constructor records the host, then Synch copies the id. The User
 * property looks the id up in the per-host user cache on every read, so the user data itself is
 * never stored here. Setters raise PropertyChanged only when the value actually changes.
 */
using System;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;

namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public class ContactDecorator : ISynchable<ContactDTO>, System.ComponentModel.INotifyPropertyChanged
    {
        public ContactDecorator(ContactDTO contact, string hostId)
        {
            HostId = hostId;
            // Synch reads contact.Profile.Id, so the contact passed in must carry a profile.
            Synch(contact);
        }

        public string ContactId
        {
            get { return _contactId; }
            private set
            {
                if (value != _contactId)
                {
                    _contactId = value;
                    NotifyPropertyChanged("ContactId");
                }
            } 
        }

        public UserDataBindingDecorator User 
        {
            get
            {
                // The lookup runs on each read and gives null when the host has no cache item or
                // no user cache yet.
                MonkeyDataCacheItem dataCache = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(HostId);
                if (dataCache == null || dataCache.UsersDataCache == null)
                    return null;
                return dataCache.UsersDataCache.Get(ContactId);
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

        #region ISynchable<ContactDTO> Members

        public string GetId()
        {
            return ContactId;
        }

        public void Synch(ContactDTO contact)
        {
            ContactId = contact.Profile.Id.ToString();
        }

        public bool IdenticalWith(ContactDTO contact)
        {
            // A contact with a null Profile is never identical, and the id is compared in its
            // string form.
            return contact.Profile != null && ContactId == contact.Profile.Id.ToString();
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The attribute targets the event's backing field, so handlers are not serialized and the
        /// event is null after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public string _contactId;
        public string _hostId;
    }
}
