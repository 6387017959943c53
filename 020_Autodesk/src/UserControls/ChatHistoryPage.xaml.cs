/*
 * Code-behind for a control that lists recent chats and opens a conversation when an entry is
 * double-clicked. The constructor creates its own ChatHistoryViewModel and sets it as DataContext,
 * so the XAML bindings and the ViewModel property share one instance. The handler resolves the
 * selected entry's target id against the current user's cached users and projects, then publishes
 * a ChatEvent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.ViewModels;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for ChatHistoryPage.xaml
    /// </summary>
    public partial class ChatHistoryPage : UserControl
    {
        private readonly ChatHistoryViewModel m_viewModel;

        public ChatHistoryViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
        }

        public ChatHistoryPage()
        {
            InitializeComponent();

            m_viewModel = new ChatHistoryViewModel();
            DataContext = m_viewModel;
        }

        #region Event Handlers

        private void OnHistoryItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedHistory = chatHistoryList.SelectedItem as RecentChatDataBinding;
            // Double-clicks that leave no RecentChatDataBinding selected are ignored.
            if (selectedHistory == null)
            {
                return;
            }

            //find the related project or user of this history
            object target = MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), selectedHistory.TargetId);
            // No event is published when no user or project matches the target id.
            if (target != null)
            {
                EventBase<ChatEvent, ChatEventArgs>.Instance.Publish(new ChatEventArgs
                {
                    ShouldActivateTalkPage = true,
                    Conversation = ConversationFactory.CreateConversation(target)
                });
            }
        }

        #endregion
    }
}
