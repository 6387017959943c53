/*
 * Exposes the user's projects and three per-project commands: open a project chat, email the other
 * members, and open project settings. On sign-in it announces a new Projects value and watches
 * that collection. On each change it publishes the full set of current project ids through
 * ProjectsCollectionChangedEvent. Sign-out only announces that Projects has changed.
 */
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Commands;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.MessageHandler;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;
using DBAPI = Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class ProjectViewModel : NotificationObject
    {
        private DependencyObject m_dispatcher;
        private IMessageHander m_messageHandler;
        private IEmailSender m_emailSender;

        public ProjectViewModel(DependencyObject dispatcher, IMessageHander messageHandler, IEmailSender emailSender)
        {
            this.m_dispatcher = dispatcher;
            m_messageHandler = messageHandler;
            m_emailSender = emailSender;

            ProjectChatCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<DBAPI.ProjectDataBindingDecorator>(ProjectChat, CanProjectChat));

            SendEmailCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<DBAPI.ProjectDataBindingDecorator>(SendEmail, CanSendEmail));

            // Both the execute and the can-execute logic come from the static
            // ProjectOperationCommands helpers.
            GoToA360ProjectSettingsCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<DBAPI.ProjectDataBindingDecorator>(
                                                                                ProjectOperationCommands.GoToA360ProjectSettings,
                                                                                ProjectOperationCommands.CanGoToA360ProjectSettings));

            SignInEvent.Instance.Subscribe((arg)=>
            {
                this.OnSignIn(arg);
            });

            SignOutEvent.Instance.Subscribe((arg)=>
            {
                this.OnSignOut(arg);
            });
        }
                
        /// <summary>
        /// Each read creates a project service and returns its GetProjects result; nothing is
        /// stored in this class.
        /// </summary>
        public ObservableCollection<DBAPI.ProjectDataBindingDecorator> Projects
        {
            get
            {
                IProjectService projectService = ServiceFactory.CreateProjectService();
                return projectService.GetProjects();
            }
        }

        public ICommand ProjectChatCommand
        {
            get;
            private set;
        }

        public ICommand SendEmailCommand
        {
            get;
            private set;
        }

        public ICommand GoToA360ProjectSettingsCommand
        {
            get;
            private set;
        }
        
        public DBAPI.ProjectDataBindingDecorator SelectedProject
        {
            get;
            set;
        }

        private void OnSignIn(SignInEventArgs arg)
        {
            RaisePropertyChanged(() => Projects);

            // The handler is attached to the collection returned by this read of Projects.
            Projects.CollectionChanged += this.OnProjectsCollectionChanged;
        }

        private void OnSignOut(SignOutEventArgs arg)
        {
            RaisePropertyChanged(() => Projects);
        }

        private bool CanProjectChat(DBAPI.ProjectDataBindingDecorator project)
        {
            // AutoCanExecuteCommandWrapper will take care any project canExecute
            return true;
        }

        private void ProjectChat(DBAPI.ProjectDataBindingDecorator project)
        {
            ChatEvent.Instance.Publish(new ChatEventArgs()
            {
                Conversation = ConversationFactory.CreateConversation(project)
            });
        }

        private bool CanSendEmail(DBAPI.ProjectDataBindingDecorator project)
        {
            return (project != null);
        }
        
        /// <summary>
        /// Builds a semicolon-separated recipient list from the members that have a User, skipping
        /// the current user. Two other members give "addr1;addr2;" with a trailing separator, and
        /// if the current user is the only member, an empty string is still passed to the sender. A
        /// null member list sends nothing. Any exception is logged as a warning and not rethrown.
        /// </summary>
        private void SendEmail(DBAPI.ProjectDataBindingDecorator project)
        {
            try
            {
                ObservableCollection<DBAPI.MembershipDecorator> participants = project.Members;

                if (participants == null)
                    return;

                string recipients = string.Empty;
                foreach (DBAPI.MembershipDecorator member in participants)
                {
                    if (member.User != null && member.User.UserId != DBAPI.UserService.GetCurrentUserId())
                        recipients = recipients + member.User.EmailAddress + ";";
                }

                this.m_emailSender.SendEmailWithAlert(recipients,this.m_dispatcher);
                
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), null);
            }
        }
        
        /// <summary>
        /// The whole id set is rebuilt from Projects on every change instead of sending only the
        /// change itself; the HashSet drops duplicate ids.
        /// </summary>
        private void OnProjectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<string> projectIds = new List<string>();
            foreach (var project in this.Projects)
            {
                projectIds.Add(project.ProjectId);
            }
            ProjectsCollectionChangedEvent.Instance.Publish(new ProjectsCollectionChangedEventArgs() { ProjectIds = new HashSet<string>(projectIds) });
        }
    }
}
