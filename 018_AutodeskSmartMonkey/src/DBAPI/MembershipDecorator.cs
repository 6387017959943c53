/*
 * Represents one project member, identified by an Autodesk id and tied to a project id and a host
 * id. Related data is not stored: User, Project and WorkingModelCategory each look up the per-host
 * caches on every read, so their results follow the caches' current contents. The constructor sets
 * host and project before Synch, so all three keys are in place. Synch and IdenticalWith work only
 * on the Autodesk id, which GetId also returns as the key.
 */
using System;
using System.Linq;
using Autodesk.SmartMonkey.DB;

namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public class MembershipDecorator : ISynchable<string>, System.ComponentModel.INotifyPropertyChanged
    {
        public MembershipDecorator(string autodeskId, string projectId, string hostId)
        {
            HostId = hostId;
            ProjectId = projectId;
            Synch(autodeskId);
        }

        public string AutodeskId
        {
            get { return _adskId; }
            private set
            {
                if (value != _adskId)
                {
                    _adskId = value;
                    NotifyPropertyChanged("AutodeskId");
                }
            }
        }

        public UserDataBindingDecorator User
        {
            get
            {
                MonkeyDataCacheItem dataCache = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(HostId);
                if (dataCache == null || dataCache.UsersDataCache == null)
                    return null;
                // The user is found by scanning the cache items for the first one whose AutodeskId
                // matches, not by a keyed lookup.
                return dataCache.UsersDataCache.Items
                    .FirstOrDefault(x => x.AutodeskId == AutodeskId);
            }
        }

        public ModelCategory WorkingModelCategory
        {
            get
            {
                // Each mention of User here repeats that cache scan. If the user's ModelId equals
                // the host's active central model id, the result is ActiveModel. If it instead
                // matches a model listed in this membership's project, the result is
                // OtherModelInActiveProject. No user, an empty ModelId or no match gives
                // NoneActive.
                if (User == null || string.IsNullOrEmpty(User.ModelId))
                    return ModelCategory.NoneActive;
                ProjectCache projectCache = MonkeyDataCacheManager.GetProjectCache(HostId);
                if (projectCache != null && User.ModelId == projectCache.ActiveCentralModelId)
                    return ModelCategory.ActiveModel;
                if (Project != null && 
                    Project.Models != null && 
                    Project.Models.Any(m => m.ModelId == User.ModelId))
                    return ModelCategory.OtherModelInActiveProject;
                return ModelCategory.NoneActive;
            }
        }
        
        public string ProjectId
        {
            get { return _projectId; }
            private set
            {
                if (value != _projectId)
                {
                    _projectId = value;
                    NotifyPropertyChanged("ProjectId");
                }
            }
        }

        public ProjectDataBindingDecorator Project
        {
            get
            {
                MonkeyDataCacheItem dataCache = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(HostId);
                if (dataCache == null || dataCache.ProjectCache == null)
                    return null;
                // ProjectId is resolved against the host's project cache, giving null when the
                // host has no cache item or no project cache.
                return dataCache.ProjectCache.Get(ProjectId);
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

        #region ISynchable<string> Members

        public string GetId()
        {
            return AutodeskId;
        }

        public void Synch(string autodeskId)
        {
            AutodeskId = autodeskId;
        }

        public bool IdenticalWith(string autodeskId)
        {
            // This is plain string equality, so two null ids count as identical.
            return AutodeskId == autodeskId;
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Handlers live in a non-serialized field, so a deserialized instance starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public string _adskId;
        public string _projectId;
        public string _hostId;
    }
}
