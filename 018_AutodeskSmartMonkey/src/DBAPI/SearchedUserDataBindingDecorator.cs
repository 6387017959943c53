/*
 * Pairs a user decorator with that user's relation to the current user, for use as a search
 * result. It raises PropertyChanged for either value, and the constructor sets both through their
 * setters.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using System;
using System.ComponentModel;

namespace Autodesk.SmartMonkey.DBAPI
{
    public class SearchedUserDataBindingDecorator: INotifyPropertyChanged
    {
        private UserDataBindingDecorator m_user;
        public UserDataBindingDecorator User
        {
            get { return m_user; }
            // The setter is private, so the user is fixed after construction. It notifies only
            // when the reference changes.
            private set { if (value != m_user) { m_user = value; NotifyPropertyChanged("User"); } }
        }
        private RelationWithMe m_RelationWithMe;
        public RelationWithMe RelationWithMe
        {
            get { return m_RelationWithMe; }
            // Unlike User, this notifies on every assignment, even when the value is the same.
            set { m_RelationWithMe = value; NotifyPropertyChanged("RelationWithMe"); }
        }
        public SearchedUserDataBindingDecorator(UserDataBindingDecorator user, RelationWithMe relationship)
        {
            User = user;
            this.RelationWithMe = relationship;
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
