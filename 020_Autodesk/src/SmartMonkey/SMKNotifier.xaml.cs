namespace Autodesk.SmartMonkey
{
    using Autodesk.UserControls;
    using Autodesk.SmartMonkey.ViewModels;
    using Microsoft.Practices.Prism.Commands;
    using Autodesk.SmartMonkey.Events;
    using System;
    using System.Windows;
    using Autodesk.SmartMonkey.Notification;
    using Autodesk.SmartMonkey.DBAPI;

    /// <summary>
    /// A floating notification window.
    /// This is a singleton so that all notifications are stacked in the same window.
    /// </summary>
    public partial class SMKNotifier : TaskbarNotifier
    {
        /// <summary>
        /// The data context with the items to be shown
        /// </summary>
        public NotificationViewModel ViewModel
        {
            get
            {
                // Returns null whenever the panel's DataContext is unset or is not a
                // NotificationViewModel.
                return floatingNotificationPanel.DataContext as NotificationViewModel;
            }
        }

        /// <summary>
        /// The command to dismiss a single multi context action by clicking the "Dismiss" action button.
        /// </summary>
        public DelegateCommand<Object> DismissNotificationCommand
        {
            get
            {
                return floatingNotificationPanel.DismissNotificationCommand;
            }
        }

        /// <summary>
        /// The command to view the multi context action by clicking the multi context action content region and see all messages of the multi context object.
        /// </summary>
        public DelegateCommand<ActionItemsDataBindingDecorator> AcceptNotificationCommand
        {
            get
            {
                return floatingNotificationPanel.AcceptNotificationCommand;
            }
        }
        
        /// <summary>
        /// Event when the current message need to navigate to 'Talk' control.
        /// </summary>
        public FloatingNotificationPanel.GoToTalkDelegate GoToTalkDel
        {
            get
            {
                // The delegate is stored on the panel, not on this window, so setting it here
                // replaces whatever the panel already had.
                return floatingNotificationPanel.GoToTalkDel;
            }
            set
            {
                floatingNotificationPanel.GoToTalkDel = value;
            }
        }

        /// <summary>
        /// Single shared instance, created lazily by GetInstance. Because it is a WPF window, the
        /// first call must come from a UI (STA) thread, and every later call returns that same
        /// window.
        /// </summary>
        private static SMKNotifier m_instance;
        private SMKNotifier() : base()
        {
            InitializeComponent();
            // The panel decides when it has nothing left to show, and this hooks its request to
            // the ForceHidden call that hides the whole window.
            floatingNotificationPanel.HidePanelDel += OnHidePanel;
            // The window appears without taking focus, so an arriving alert does not pull keyboard
            // input away from the window the user is working in.
            ShowActivated = false;
        }

        /// <summary>
        /// A static function to return the single instance of this class, and it's only accessor
        /// </summary>
        public static SMKNotifier GetInstance()
        {
            if (m_instance != null)
                return m_instance;

            m_instance = new SMKNotifier();
            return m_instance;
        }

        private void OnHidePanel()
        {
            ForceHidden();
        }

        private SmartMonkey GetMonkeyRootControl()
        {
            return UIUtility.GetVisualParent<SmartMonkey>(this);
        }
    }
}
