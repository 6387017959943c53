/*
 * Keeps a WPF view of the current user's active project, and of its members, in step with events
 * raised across the app. The constructor subscribes handlers to project, model, project-list and
 * sign-out events. The project handlers read the active project from the per-user project cache
 * and assign ActiveProject, whose setter runs on the parent's dispatcher thread. Assigning a
 * different project rebuilds Members as a ListCollectionView over the project's members, with a
 * filter, a chained sort and grouping by working model through ModelGroupConverter. Assigning the
 * same project again, or any model event, only refreshes the existing view.
 */
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Commands;
using Autodesk.SmartMonkey.Compatibility.CollectionExtension.Collection;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using SmartMonkey.Common;
using SharedResources = Autodesk.SmartMonkey.Resources.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class ActiveProjectViewModel : NotificationObject
    {
        /// <summary>
        /// Its Dispatcher is used to run project assignment and every view refresh on the thread
        /// that owns the parent, so it must be a live DependencyObject.
        /// </summary>
        private DependencyObject m_parent;
        /// <summary>
        /// Backing field for Members; the ActiveProject setter sets it to null whenever there is no
        /// active project.
        /// </summary>
        private ListCollectionView m_members;

        /// <summary>
        /// The setter compares this field with == to tell a new project apart from the same project
        /// assigned again.
        /// </summary>
        private ProjectDataBindingDecorator m_activeProject;
        private IProjectService _projectService;

        /// <summary>
        ///  singleton instance of Member comparer by comparing the working model category.
        /// </summary>
        private static readonly ChainComparer<MembershipDecorator>
            _chainComparer = new ChainComparer<MembershipDecorator>(
                new MemberComparerByModel(),
                new MemberComparerByOnlineStatus(),
                new MemberComparerByUserName());

        /// <summary>
        /// Navigate to project settings page on A360 actived project property viewer.
        /// </summary>
        public AutoCanExecuteCommandWrapper GoToA360ProjectSettingsCommand { get; private set; }

        /// <summary>
        /// Every handler that touches the view dereferences m_parent.Dispatcher, so the parent
        /// passed here must not be null.
        /// </summary>
        public ActiveProjectViewModel(DependencyObject parent)
        {
            _projectService = ServiceFactory.CreateProjectService();
           
            // notify about the project changes from other sources.
            ActiveProjectChangedEvent.Instance.Subscribe(OnActiveProjectChanged);

            //notify members from the change of member working model.
            ActiveModelChangedEvent.Instance.Subscribe(OnActiveModelChanged);

            //notify members from the change of model detail
            ModelListUpdatedEvent.Instance.Subscribe(OnModelListChanged);

            // handle validation when projects get updated
            ProjectListUpdatedEvent.Instance.Subscribe(OnProjectListUpdated);

            // Release active project during sign out
            SignOutEvent.Instance.Subscribe(OnSignOut);

            // The wrapper forwards Execute and CanExecute to a Prism DelegateCommand over
            // ProjectOperationCommands, whose CanExecute is true only for a non-null project
            // parameter.
            GoToA360ProjectSettingsCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<ProjectDataBindingDecorator>(ProjectOperationCommands.GoToA360ProjectSettings, ProjectOperationCommands.CanGoToA360ProjectSettings));
            m_parent = parent;
        }

        /// <summary>
        /// The setter ignores an assignment of the same view and otherwise raises PropertyChanged;
        /// the ActiveProject setter writes it inside its dispatcher call.
        /// </summary>
        public ListCollectionView Members
        {
            get
            {
                return m_members;
            }
            set
            {
                if (m_members == value)
                    return;

                m_members = value;
                RaisePropertyChanged(() => Members);
            }
        }

        public ProjectDataBindingDecorator ActiveProject
        {
            get
            {
                return m_activeProject;
            }
            private set
            {
                // For the same project, members may have changed inside it, so only the existing
                // view is refreshed to re-run filter, sort and grouping, and no property change is
                // raised.
                if (m_activeProject == value)
                {
                    // even this is the same project from my side, it may changed itself
                    if (Members != null)
                    {
                        m_parent.Dispatcher.Invoke(new System.Action(() =>
                        {
                            Members.Refresh();
                        }));
                    }
                    // nothing need be changed on viewModel level. 
                    return;
                }

                // Dispatcher.Invoke is synchronous, so the setter returns only after the field,
                // the notifications and the new view are in place on the UI thread.
                m_parent.Dispatcher.Invoke(new System.Action(()=> 
                {
                    m_activeProject = value;                 
                    RaisePropertyChanged(() => ActiveProject);
                    if (GoToA360ProjectSettingsCommand != null)
                    {
                        // Tells bound controls to ask CanExecute again after the active project
                        // changes.
                        GoToA360ProjectSettingsCommand.RaiseCanExecuteChanged();
                    }

                    if (ActiveProject != null)
                    {
                        // A fresh view is built for each project over its Members collection, so
                        // no filter, sort or group settings carry over from the previous project's
                        // view.
                        Members = new ListCollectionView(ActiveProject.Members);

                        // Live grouping, live sorting and live filtering are each turned on only
                        // where the view allows it. The listed property paths are those whose
                        // changes move an item between groups, sort positions or filter results
                        // without a manual Refresh.
                        if (Members.CanChangeLiveGrouping)
                        {
                            Members.LiveGroupingProperties.Add("User.ModelId");
                            Members.IsLiveGrouping = true;
                        }
                        if (Members.CanChangeLiveSorting)
                        {
                            Members.LiveSortingProperties.Add("User.ModelId");
                            Members.LiveSortingProperties.Add("User.OnlineStatus");
                            Members.IsLiveSorting = true;
                        }
                        if (Members.CanChangeLiveFiltering)
                        {
                            Members.IsLiveFiltering = true;
                            Members.LiveFilteringProperties.Add("AutodeskId");
                            Members.LiveFilteringProperties.Add("User.UserName");
                        }
                        // The filter decides which items are visible and the static chain comparer
                        // decides their order; it is built from the model, online-status and
                        // user-name comparers.
                        Members.Filter = ProjectMemberFilter;
                        Members.CustomSort = _chainComparer;

                        // Groups members by User.ModelId; ModelGroupConverter, bound to this
                        // project, turns each id into the group caption that is shown.
                        PropertyGroupDescription desc = new PropertyGroupDescription();
                        desc.PropertyName = "User.ModelId";
                        desc.Converter = new ModelGroupConverter(ActiveProject);
                        Members.GroupDescriptions.Add(desc);
                    }
                    else
                    {
                        // no active project right now.
                        Members = null;
                    }
                }));
            }
        }

        /// <summary>
        /// Ignores its arguments and re-reads the active project from the current user's project
        /// cache; when there is no cache, the active project is cleared.
        /// </summary>
        private void OnActiveProjectChanged(ActiveProjectChangedEventArgs args)
        {
            ProjectCache cache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());
            ActiveProject = cache == null ? null : cache.ActiveProject;
        }

        /// <summary>
        /// Assigning null also sets Members to null, through the setter's else branch.
        /// </summary>
        private void OnSignOut(SignOutEventArgs args)
        {
            // clear up
            ActiveProject = null;
        }

        /// <summary>
        /// OnActiveProjectChanged ignores the ProjectId passed to it and reloads from the cache.
        /// Re-assigning the same project then takes the setter's refresh-only path.
        /// </summary>
        private void OnProjectListUpdated(ProjectListUpdatedEventArgs args)
        {
            var cache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());
            if (cache != null)
            {
                // update project info link
                OnActiveProjectChanged(new ActiveProjectChangedEventArgs() { ProjectId = cache.ActiveA360ProjectId });
            }
        }

        /// <summary>
        /// Keeps an item only if all of these hold: it is a MembershipDecorator with a user and a
        /// user name, a project is active, and some member of that project has the same AutodeskId.
        /// For example, a member whose User.UserName is null is hidden even though it is in the
        /// list.
        /// </summary>
        private bool ProjectMemberFilter(object item)
        {
            MembershipDecorator user = item as MembershipDecorator;
            if (user == null || ActiveProject == null || user.User == null || user.User.UserName == null)
            {
                return false;
            }

            MembershipDecorator found = ActiveProject.Members.FirstOrDefault(m => m.AutodeskId == user.AutodeskId);
            return found != null;
        }

        /// <summary>
        /// A model switch can change members' groups and sort keys, so the whole view is refreshed
        /// on the UI thread; the event arguments are not read.
        /// </summary>
        private void OnActiveModelChanged(Events.ActiveModelChangedEventArgs obj)
        {
            if (Members != null)
            {
                m_parent.Dispatcher.Invoke(new System.Action(() =>
                {
                    Members.Refresh();
                }));
            }
            
        }

        /// <summary>
        ///  notified from models list changing.
        /// </summary>
        /// <param name="args">Model event args.</param>
        private void OnModelListChanged(ModelListUpdatedEventArgs args)
        {
            // msg from another active project. 
            if (Members != null && ActiveProject != null && args.ProjectId == ActiveProject.ProjectId && args.IsChanged)
            {
                // Only a changed model list of the project being shown triggers a refresh, and the
                // refresh makes the group captions re-read model names.
                m_parent.Dispatcher.Invoke(new System.Action(() =>
                {
                     Members.Refresh();
                }));
            }
        }
    }

    /// <summary>
    /// Converts a member's model id into a group caption for the members view. It works one way
    /// only: ConvertBack throws NotSupportedException.
    /// </summary>
    internal class ModelGroupConverter : IValueConverter
    {
        /// <summary>
        /// The project whose model list supplies the names; it is fixed when the view is built.
        /// </summary>
        private ProjectDataBindingDecorator _activeProject;

        public ModelGroupConverter(ProjectDataBindingDecorator activeProject)
        {
            _activeProject = activeProject;
        }

        /// <summary>
        /// The cache's active central model takes priority. If the id equals ActiveCentralModelId,
        /// the caption is ActiveModelGroupCaption formatted with the cache's model name. Otherwise
        /// it is the matching project model's Name. For no match, or for a null or non-string id,
        /// it is OtherModelsCaption.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string groupName = SharedResources.OtherModelsCaption;
            string modelId = value as string;

            if (modelId != null)
            {

                ModelDecorator model = null;

                var cache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());

                // The converter is created only inside the ActiveProject setter's non-null branch,
                // so only Models is checked here.
                if (_activeProject.Models != null)
                {
                    model = _activeProject.Models.FirstOrDefault(m => m.ModelId == modelId);
                }
                
                if (cache != null && cache.ActiveCentralModelId == modelId)
                {
                    groupName = string.Format(Resources.Resources.ActiveModelGroupCaption, cache.ActiveCentralModelName);
                }
                else if(model != null)
                {
                    groupName = model.Name;
                }

            }

            return groupName;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Orders members by WorkingModelCategory with higher integer values first, because the
    /// CompareTo result is negated; for example, categories 2 and 1 give -1, which puts the 2
    /// first. When the categories match, members are ordered by model name, except under
    /// NoneActive, where they stay tied.
    /// </summary>
    internal class MemberComparerByModel : IComparer<MembershipDecorator>
    {
        public int Compare(MembershipDecorator x, MembershipDecorator y)
        {
            int compare = -((int)x.WorkingModelCategory).CompareTo((int)y.WorkingModelCategory);
            if (compare == 0 && x.WorkingModelCategory != ModelCategory.NoneActive)
            {
                // compare by working model name if they are under the same model category.
                return MembershipDecoratorExtension.GetModelName(x).CompareTo(MembershipDecoratorExtension.GetModelName(y));
            }

            return compare;
        }
    }

    /// <summary>
    /// Accessors for member data that tolerate a missing user; the sort comparer and
    /// ProjectConversation use them.
    /// </summary>
    internal static class MembershipDecoratorExtension
    {
        /// <summary>
        /// Get model name from member.
        /// </summary>
        /// <param name="member">member instance.</param>
        /// <returns>model name.</returns>
        public static string GetModelName(this MembershipDecorator member)
        {
            // Returns the matching project model's name, or else the raw model id, or an empty
            // string when the user or its model id is missing. For example, id "m1" with no
            // matching project model returns "m1".
            string modelName = (member.User != null && member.User.ModelId != null) ? member.User.ModelId : string.Empty;
            string result = modelName;
            ModelDecorator model = null;
            if (member.Project != null && member.Project.Models != null)
            {
                model = member.Project.Models.FirstOrDefault(m => m.ModelId == modelName);
            }

            if (model != null)
            {
                result = model.Name;
            }
            return result;
        }

        /// <summary>
        /// A member with no user counts as Offline.
        /// </summary>
        public static UserOnlineStatus GetOnlineStatus(this MembershipDecorator member)
        {
            return member.User == null ? UserOnlineStatus.Offline : member.User.OnlineStatus;
        }

        /// <summary>
        /// A member with no user gives an empty string, but a user whose UserName is null still
        /// gives null.
        /// </summary>
        public static string GetUserName(this MembershipDecorator member)
        {
            return member.User == null ? string.Empty : member.User.UserName;
        }
    }
}
