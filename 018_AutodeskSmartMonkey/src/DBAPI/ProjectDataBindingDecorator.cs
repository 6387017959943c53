/*
 * Bindable view of one project for a given host, holding its name, hub, URL, members and models.
 * Synch copies the scalar fields and reconciles the member list by Autodesk id. Only for the
 * host's active project does it also reconcile the model list and publish a ModelListUpdatedEvent
 * describing added, removed and renamed models. MembersWithSelfFirst and OnlineMembers build fresh
 * sorted views over the observable member list each time they are read. SyncTime records the last
 * Synch in UTC.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.SDK.Model;
using SmartMonkey.Common;
using SmartMonkeyDB.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public class ProjectDataBindingDecorator : ISynchable<ProjectDTO>, INotifyPropertyChanged
    {
        private string _projectName = string.Empty;
        private string _hub = string.Empty;
        private string _url = string.Empty;
        private string _projectId = string.Empty;
        /// <summary>
        /// One shared sorter instance is used by every view built from any project.
        /// </summary>
        private static readonly MembersWithSelfFirstSorter s_sorterInView = new MembersWithSelfFirstSorter();
        private ObservableCollection<MembershipDecorator> _members;
        private ObservableCollection<ModelDecorator> _models;
        /// <summary>
        /// The constructor sets this field directly, before Synch runs, because the member and
        /// model factories passed in Synch read HostId.
        /// </summary>
        public string _hostId;

        public ProjectDataBindingDecorator(ProjectDTO project, string hostId)
        {
            _hostId = hostId;

            // Both collections are created and the first Synch runs inside the delegate passed to
            // DBProxy.Invoke, so the collections come into being together with their first
            // contents.
            DBProxyHelper.DBProxy.Invoke(() =>
            {
                _members = new ObservableCollection<MembershipDecorator>();
                _models = new ObservableCollection<ModelDecorator>();
                Synch(project);
            });
        }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                if (value != _projectName)
                {
                    _projectName = value;
                    NotifyPropertyChanged("ProjectName");
                }
            }
        }

        public string Hub
        {
            get { return _hub; }
            set
            {
                if (value != _hub)
                {
                    _hub = value;
                    NotifyPropertyChanged("Hub");
                }
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                if (value != _url)
                {
                    _url = value;
                    NotifyPropertyChanged("Url");
                }
            }
        }

        public ObservableCollection<MembershipDecorator> Members
        {
            get { return _members; }
            set
            {
                if (value != _members)
                {
                    _members = value;
                    NotifyPropertyChanged("Members");
                }
            }
        }

        public ObservableCollection<ModelDecorator> Models
        {
            get { return _models; }
            set
            {
                if (value != _models)
                {
                    _models = value;
                    NotifyPropertyChanged("Models");
                }
            }
        }

        public ICollectionView MembersWithSelfFirst
        {
            get
            {
                // A new view is created on each read, so a caller that needs a stable view must
                // keep the returned object.
                return new ListCollectionView(Members)
                {
                    CustomSort = s_sorterInView
                };
            }
        }

        public ICollectionView OnlineMembers
        {
            get
            {
                ListCollectionView view = new ListCollectionView(Members);
                // Live filtering keeps the view current as a member's User.OnlineStatus changes.
                // The filter is attached only when the view supports live filtering, while the
                // sort is applied either way.
                if (view.CanChangeLiveFiltering)
                {
                    view.LiveFilteringProperties.Add("User.OnlineStatus");
                    view.IsLiveFiltering = true;
                    view.Filter = Online_Filter;
                }
                view.CustomSort = s_sorterInView;

                return view;
            }
        }
        public string Profile
        {
            get
            {
                // Default profile image
                return "..\\Resources\\default-group.png";
            }
        }

        public string Description
        {
            get
            {
                return Resources.Resources.SkyscraperProject;
            }
        }

        public string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (value != _projectId)
                {
                    _projectId = value;
                    NotifyPropertyChanged("ProjectId");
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

        private DateTime _syncTime;
        public DateTime SyncTime
        {
            get { return _syncTime; }
            // Unlike the other setters there is no equality check, so every Synch raises a
            // SyncTime change.
            private set
            {
                _syncTime = value;
                NotifyPropertyChanged("SyncTime");
            }
        }

        #region ISynchable<ProjectDTO> Members

        public string GetId()
        {
            return ProjectId;
        }

        public void Synch(ProjectDTO project)
        {
            // CompositeId becomes the key used by GetId and IdenticalWith, while the
            // active-project check below compares project.Id instead.
            ProjectId = project.CompositeId;
            ProjectName = project.Name;
            Hub = project.HubUri;
            Url = project.Url;

            // Members are matched by Autodesk id, and a null member list leaves the current
            // members unchanged.
            if (project.Members != null)
                CacheSynchServerHelper.SynchWithServer(_members, project.Members.Select(m => m.AutodeskId), x => new MembershipDecorator(x, ProjectId, HostId), false);

            ProjectCache currentActiveProjectCache = MonkeyDataCacheManager.GetProjectCache(HostId);
            // Models are reconciled only for the host's active project; for any other project the
            // model list is left as it is.
            if (currentActiveProjectCache != null && project.Id == currentActiveProjectCache.ActiveA360ProjectId)
            {
                // The change summary is built before reconciling, because it must compare the old
                // models with the incoming ones.
                ModelListUpdatedEventArgs e = PrepareModelListUpdatedEvent(_models, project.Models);
                CacheSynchServerHelper.SynchWithServer(_models, project.Models, m => new ModelDecorator(m, ProjectId, HostId), false);
                if (e.IsChanged)
                {
                    // ProjectId is filled in before publishing so subscribers know which project's
                    // list changed. Nothing is published when the args report no change.
                    e.ProjectId = ProjectId;
                    EventBase<ModelListUpdatedEvent, ModelListUpdatedEventArgs>.Instance.Publish(e);
                }
            }

            SyncTime = DateTime.UtcNow;
        }

        public bool IdenticalWith(ProjectDTO project)
        {
            return project != null && ProjectId == project.CompositeId;
        }

        #endregion

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private bool Online_Filter(object item)
        {
            MembershipDecorator decorator = item as MembershipDecorator;
            // Members without a resolved User, or with any status other than Available or Away,
            // are hidden.
            return decorator != null && decorator.User != null &&
                   (decorator.User.OnlineStatus == UserOnlineStatus.Available ||
                    decorator.User.OnlineStatus == UserOnlineStatus.Away);
        }

        private ModelListUpdatedEventArgs PrepareModelListUpdatedEvent(
            IEnumerable<ModelDecorator> oldModels,
            IEnumerable<RevitDoc> newModels)
        {
            // Example: old models A named "x" and B named "y", with new models B named "z" and C,
            // give Added [C], Removed [A] and Renamed [B]. ToList takes each list as a snapshot
            // before the model collection is reconciled.
            var e = new ModelListUpdatedEventArgs()
            {
                Added = newModels.Select(m => m.ModelId).Except(oldModels.Select(m => m.ModelId)).ToList(),
                Removed = oldModels.Select(m => m.ModelId).Except(newModels.Select(m => m.ModelId)).ToList(),
                Renamed = oldModels.Join(newModels, mOld => mOld.ModelId, mNew => mNew.ModelId, (mOld, mNew) => new { mOld, mNew })
                               .Where(a => a.mOld.Name != a.mNew.ModelName)
                               .Select(a => a.mOld.ModelId).ToList()
            };

            return e;
        }
    }
}
