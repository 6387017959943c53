/*
 * Wraps a category record for data binding, holding its id, name, display index and an observable
 * list of contact wrappers, and raising change notifications when the id, name, index or editing
 * flag changes. A wrapper is built either from a name or from a CategoryDTO, in which case Synch
 * copies the name and rebuilds the contacts from the DTO's contact ids against that user's contact
 * cache. Equality and IdenticalWith compare only the id. Editing runs BeginEdit, then CancelEdit
 * or EndEdit, with a private backup wrapper holding the name to restore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Autodesk.SmartMonkey.DB;
using SmartMonkeyDB.Interface;
using Autodesk.SmartMonkey.Contract.DataContracts;


namespace Autodesk.SmartMonkey.DBAPI
{
    /// <summary>
    /// Binary serialization keeps id, name, contacts and index, while the NonSerialized fields come
    /// back with defaults, so a deserialized copy has no subscribers, no backup and IsEditing
    /// false.
    /// </summary>
    [Serializable()]
    public class CategoryDecorator : IEquatable<CategoryDecorator>, ISynchable<CategoryDTO>, IDraggable, INotifyPropertyChanged, IEditableObject
    {
        private String m_categoryId = String.Empty;
        private String m_categoryName = String.Empty;
        private ObservableCollection<ContactDecorator> m_contacts;
        [NonSerialized]
        private bool m_isEditing;
        /// <summary>
        /// Starts at Int32.MaxValue, and only the name-based constructor or the setter changes it,
        /// so a DTO-built wrapper keeps this value.
        /// </summary>
        private int m_index = Int32.MaxValue;

        [NonSerialized]
        private PropertyChangedEventHandler m_propertyChanged;

        [NonSerialized]
        private CategoryDecorator m_backup;

        public string CategoryId
        {
            get { return m_categoryId; }
            set
            {
                // Assigning an equal string raises no event, since string inequality compares by
                // value.
                if (value != m_categoryId)
                {
                    m_categoryId = value;
                    NotifyPropertyChanged("CategoryId");
                }
            }
        }
        public string CategoryName
        {
            get { return m_categoryName; }
            set
            {
                if (value != m_categoryName)
                {
                    m_categoryName = value;
                    NotifyPropertyChanged("CategoryName");
                }
            }
        }
        /// <summary>
        /// Read-only reference: Synch hands this same collection to the helper instead of assigning
        /// a new one.
        /// </summary>
        public ObservableCollection<ContactDecorator> Contacts
        {
            get { return m_contacts; }
        }
        public Boolean IsEditing
        {
            get { return m_isEditing; }
            // Private, so only the name-based constructor, BeginEdit, CancelEdit and EndEdit
            // change the flag.
            private set
            {
                if (value != m_isEditing)
                {
                    m_isEditing = value;
                    NotifyPropertyChanged("IsEditing");
                }
            }
        }
        public int Index
        {
            get { return m_index; }
            set
            {
                if (value != m_index)
                {
                    m_index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// Goes through the IsEditing and Index setters, but no handler can be attached yet, so
        /// nobody sees those events; CategoryId stays empty.
        /// </summary>
        public CategoryDecorator(string categoryName, bool isEditing, int index)
        {
            m_categoryName = categoryName;
            m_contacts = new ObservableCollection<ContactDecorator>();
            IsEditing = isEditing;
            Index = index;
        }

        /// <summary>
        /// The id is written straight to the field, and the contacts list is created before Synch
        /// because the helper fills that collection.
        /// </summary>
        public CategoryDecorator(CategoryDTO cat)
        {
            if (cat != null)
            {
                m_categoryId = cat.CategoryId;
                m_contacts = new ObservableCollection<ContactDecorator>();
                this.Synch(cat);
            }

        }

        #region IEquatable management

        public bool Equals(CategoryDecorator another)
        {
            // Name and contacts are ignored, so two wrappers whose ids are both empty count as
            // equal.
            return (another != null && CategoryId == another.CategoryId);
        }

        #endregion

        #region ISynchable management

        public string GetId()
        {
            return CategoryId;
        }

        public void Synch(CategoryDTO category)
        {
            CategoryName = category.CategoryName;

            // The cache item is chosen by the DTO's UserId, so contact ids resolve against that
            // user's contact cache.
            MonkeyDataCacheItem mCacheItem = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(category.UserId);
            CacheSynchServerHelper.SynchWithReferenceIds<ContactDecorator, ContactDTO>(m_contacts, category.ContactIds, mCacheItem.ContactCache);

        }

        public bool IdenticalWith(CategoryDTO category)
        {
            return CategoryId == category.CategoryId;
        }
        #endregion

        #region INotifyPropertyChanged management

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add: read the delegate, build the combined one, and publish it only if
                // the field still holds what was read; if another thread changed it,
                // CompareExchange returns the newer value and the loop retries with it.
                PropertyChangedEventHandler handler = m_propertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_propertyChanged, newHandler, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove instead of Combine.
                PropertyChangedEventHandler handler = m_propertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_propertyChanged, newHandler, assumed);
                }
                while (handler != assumed);

            }

        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers, a property change raises nothing.
            if (null != m_propertyChanged)
            {
                m_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IEditableObject management

        public void BeginEdit()
        {
            // The backup is created once and reused, with later edits only overwriting its name;
            // only the name is saved, so CancelEdit leaves id, index and contacts as they are.
            if (m_backup == null)
            {
                m_backup = new CategoryDecorator(this.CategoryName, false, Int32.MaxValue);
            }
            else
            {
                m_backup.CategoryName = this.CategoryName;
            }
            this.IsEditing = true;
        }

        public void CancelEdit()
        {
            // Restores the name saved by the last BeginEdit, raising a CategoryName change only if
            // it differs.
            this.CategoryName = m_backup.CategoryName;
            this.IsEditing = false;
        }

        public void EndEdit()
        {
            // Clears the saved name but keeps the backup object, which the next BeginEdit refills.
            m_backup.CategoryName = null;
            this.IsEditing = false;
        }
        #endregion

    }
}
