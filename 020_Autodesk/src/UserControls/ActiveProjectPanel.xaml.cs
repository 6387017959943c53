/*
 * Code-behind for a panel that shows the active project and its members and turns clicks into chat
 * or email actions. The constructor sets the view model as DataContext before InitializeComponent
 * runs, so bindings resolve against it as soon as the XAML loads. Double-clicking a member
 * publishes a one-to-one chat event for that user. Clicking or double-clicking the project
 * publishes a chat event for the whole project. The email handler builds an address list of the
 * other members and passes it to EmailSender.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.SmartMonkey.Utilities;


namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for ActiveProjectPanel.xaml
    /// </summary>
    public partial class ActiveProjectPanel : UserControl
    {
        private ActiveProjectViewModel m_viewModel;

        public ActiveProjectPanel()
        {
            m_viewModel = new ActiveProjectViewModel(this);
            this.DataContext = m_viewModel;
            InitializeComponent();
        }

        private void OnMemberDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.projectList == null || this.projectList.SelectedItem == null)
            {
                return;
            }

            MembershipDecorator member = this.projectList.SelectedItem as MembershipDecorator;
            // Members without a user, and the current user, are skipped, so nobody opens a chat
            // with themselves.
            if (member == null || member.User == null || member.User.UserId == UserService.GetCurrentUserId())
            {
                return;
            }

            // The chat is requested by publishing on the shared ChatEvent instance; whichever
            // subscriber handles it decides how to show the conversation, and IsVideoChat false
            // requests text chat.
            EventBase<ChatEvent, ChatEventArgs>.Instance.Publish(new ChatEventArgs()
            {
                Conversation = ConversationFactory.CreateConversation(member.User),
                IsVideoChat = false
            });
        }

        private void OnProjectDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GotoProjectChat();
        }

        private void OnProjectClick(object sender, RoutedEventArgs e)
        {
            GotoProjectChat();
        }

        private void GotoProjectChat()
        {
            // A project with a null or empty ProjectId produces no conversation.
            if (this.m_viewModel == null || this.m_viewModel.ActiveProject == null || string.IsNullOrEmpty(m_viewModel.ActiveProject.ProjectId))
            {
                return;
            }

            EventBase<ChatEvent, ChatEventArgs>.Instance.Publish(new ChatEventArgs()
            {
                Conversation = ConversationFactory.CreateConversation(m_viewModel.ActiveProject),
                IsVideoChat = false
            });
        }

        private void OnProjectEmailClick(object sender, RoutedEventArgs e)
        {
            if (this.m_viewModel == null || this.m_viewModel.ActiveProject == null || string.IsNullOrEmpty(m_viewModel.ActiveProject.ProjectId))
            {
                return;
            }

            try
            {
                System.Collections.ObjectModel.ObservableCollection<MembershipDecorator> participants = this.m_viewModel.ActiveProject.Members;

                if (participants == null)
                {
                    return;
                }

                string emaillist = string.Empty;
                // Each other member who has a user appends an address followed by ';'; for
                // example, two members with addresses A and B give "A;B;", including the trailing
                // separator.
                foreach (var member in participants.Where(member => member.User != null && member.User.UserId != UserService.GetCurrentUserId()))
                {
                    emaillist = emaillist + member.User.EmailAddress + ";";
                }

                // If the current user is the only member with a user, the list stays empty and no
                // email is started.
                if (emaillist == string.Empty)
                {
                    return;
                }
                EmailSender.Instance.SendEmailWithAlert(emaillist, this);
            }
            catch (Exception ex)
            {
                // Any failure while collecting addresses or sending is logged as a warning and
                // swallowed, so the click never throws into the UI.
                LogUtilities.LogWarn(this, ex.ToString());
            }
        }
    }
}
