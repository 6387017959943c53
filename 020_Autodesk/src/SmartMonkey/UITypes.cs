namespace Autodesk.SmartMonkey
{
    /// <summary>The panels the header's tabs show.</summary>
    public enum PanelType
    {
        ProjectPanel,
        ContactPanel,
        MessagePanel,
        TimelinePanel
    }

    /// <summary>The buttons of the message box: OK, or Yes and No.</summary>
    public enum PopMessageType
    {
        OK,
        YesNo
    }

    /// <summary>How the message box shows its text: Default parses it into a document, Plain shows it as it is.</summary>
    public enum PopMessageContentType
    {
        Default,
        Plain
    }

    /// <summary>The menu a category menu item belongs to, which decides what choosing a category does.</summary>
    public enum CategoryMenuItemsEnvironment
    {
        AddFromNotification,
        AddFromSearch,
        AddFromStatus,
        AddFromProjectThumbnailBar,
        CopyInCategory,
        MoveInCategory
    }

    /// <summary>Where a user expander is shown.</summary>
    public enum UserExpanderEnvironment
    {
        Undefined
    }

    /// <summary>What a dismiss in the notification popup removes: the current item, all of its type, or all.</summary>
    public enum NotificationDissmissType
    {
        Current,
        Type,
        All
    }

    /// <summary>The header's notification alert state, set through MyHeaderPanel.SetNotificationContext.</summary>
    public class AlertContext
    {
    }

    /// <summary>The header's chat alert state, set through MyHeaderPanel.SetChatNotificationContext.</summary>
    public class ChatAlertContext
    {
    }
}

namespace Autodesk.UserControls
{
    /// <summary>The timeline's filters; EMPTY, the default, is none.</summary>
    public enum TimelineFilterType
    {
        EMPTY,
        ACTIVE_MODEL_ACTIVITY,
        ALL_PROJECT_ACTIVITY,
        MY_ACTIVITY
    }
}
