/*
 * Code-behind for a project list panel that also acts as the message handler for its
 * ProjectViewModel, so the dialogs it shows are owned by the panel. Chats are opened by publishing
 * a ChatEvent with a conversation built from a ProjectDataBindingDecorator. On double-click that
 * object is taken from the list item under the mouse, and on a chat button click from the button's
 * DataContext. Left mouse down tracks one highlighted UserExpander at a time and toggles its
 * expansion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.Contract;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Utilities;
using Autodesk.SmartMonkey.MessageHandler;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for ProjectPanel.xaml
    /// </summary>
    public partial class ProjectPanel : UserControl, IMessageHander
    {
        //Project items
        private readonly ProjectViewModel m_viewModel;
        /// <summary>
        /// Null when the last press did not come from a UserExpander.
        /// </summary>
        private UserExpander m_selectedExpander;//displayed user list

        public ProjectPanel()
        {
            InitializeComponent();
            // The panel itself fills two of the view model's constructor arguments, next to the
            // EmailSender singleton.
            m_viewModel = new ProjectViewModel(this, this, EmailSender.Instance);
            DataContext = m_viewModel;
        }

        public ProjectViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        #region Event handler

        private void ListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling to the enclosing scroll viewer,
            // so selecting or focusing an item does not make the list scroll to it.
            e.Handled = true;
        }

        #endregion

        #region IMessageHander members

        public void ShowSuccessMessageBox(string message)
        {
            SmartMonkeyMessageBox.ShowSuccessMessage(message, this);
        }

        public void ShowErrorMessageBox(string message)
        {
            SmartMonkeyMessageBox.ShowErrorMessage(message, this);
        }

        public bool ShowConfirmMessageBox(string message)
        {
            return SmartMonkeyMessageBox.ShowConfirmRequestMessage(message, this);
        }

        #endregion

        private void OnProjectChatDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var projectListBox = sender as ListBox;
            if (projectListBox == null)
            {
                return;
            }

            // The data is looked up at the click position rather than taken from the selection;
            // anything other than a ProjectDataBindingDecorator ends the handler without
            // publishing.
            object dataSource = DragAndDropManager.GetObjectDataFromPoint(projectListBox, e.GetPosition(projectListBox));
            var projectDataBinding = dataSource as ProjectDataBindingDecorator;
            if (projectDataBinding == null)
            {
                return;
            }

            // ShouldActivateTalkPage is not set here, unlike the request sent from the chat
            // history page.
            EventBase<ChatEvent, ChatEventArgs>.Instance.Publish(new ChatEventArgs
            {
                Conversation = ConversationFactory.CreateConversation(projectDataBinding)
            });
        }

        private void OnProjectChatClick(object sender, RoutedEventArgs e)
        {
            var projectChatButton = sender as Button;
            if (projectChatButton == null)
            {
                return;
            }

            // The button's DataContext is the project item it is templated for.
            var projectDataBinding = projectChatButton.DataContext as ProjectDataBindingDecorator;
            if (projectDataBinding == null)
            {
                return;
            }

            EventBase<ChatEvent, ChatEventArgs>.Instance.Publish(new ChatEventArgs
            {
                Conversation = ConversationFactory.CreateConversation(projectDataBinding)
            });
        }

        private void OnProjectLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The previous highlight is cleared first so at most one expander stays highlighted.
            if (m_selectedExpander != null)
            {
                m_selectedExpander.IsHighlighted = false;
            }

            m_selectedExpander = e.Source as UserExpander;
            if (m_selectedExpander != null)
            {
                // A second press on the same expander collapses it again, but it stays
                // highlighted.
                m_selectedExpander.IsExpanded = !m_selectedExpander.IsExpanded;
                m_selectedExpander.IsHighlighted = true;
            }
        }
    }
}
