/*
 * Holds one model's id and name for binding, along with the project and host it belongs to. The
 * constructor sets host and project first, then Synch copies the id and name from the RevitDoc.
 * Later Synch calls refresh the same instance. Project is resolved through the per-host project
 * cache on each read rather than stored, and setters notify only on a real change.
 */
using System;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.SDK.Model;

namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public class ModelDecorator : ISynchable<RevitDoc>, System.ComponentModel.INotifyPropertyChanged
    {
        public ModelDecorator(RevitDoc model, string projectId, string hostId)
        {
            HostId = hostId;
            ProjectId = projectId;
            Synch(model);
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
                }
            }
        }

        public string Name
        {
            get { return _name; }
            private set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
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
                // The result is null when the host has no cache item or no project cache yet.
                MonkeyDataCacheItem dataCache = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(HostId);
                if (dataCache == null || dataCache.ProjectCache == null)
                    return null;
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

        #region ISynchable<RevitDoc> Members

        /// <summary>
        /// The model id serves as the key for this item.
        /// </summary>
        public string GetId()
        {
            return ModelId;
        }

        public void Synch(RevitDoc model)
        {
            // Name is overwritten too, so re-synching a renamed model raises a Name change while
            // ModelId stays put.
            ModelId = model.ModelId;
            Name = model.ModelName;
        }

        public bool IdenticalWith(RevitDoc model)
        {
            // Only ids are compared, so a model whose name changed still counts as identical and
            // is updated through Synch; a null model is never identical.
            return model != null && ModelId == model.ModelId;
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

        public string _modelId;
        public string _name;
        public string _projectId;
        public string _hostId;
    }
}
