// The chat panel's common enums (SmartMonkey.Common), used by the contracts (010), the caches (018), the
// services (015), the view models (011) and the UI (020). One member per state; where the callers named a
// state in several ways, the member carries the fullest of those names.
namespace SmartMonkey.Common
{
    /// <summary>A one-on-one chat (also called User or Private by callers) or a project's group chat (also Group).</summary>
    public enum ChatType
    {
        OneOnOne,
        Project
    }

    /// <summary>Available is also called Online by callers; Busy also DND.</summary>
    public enum UserOnlineStatus
    {
        Offline,
        Available,
        Away,
        Busy,
        InAChat
    }

    public enum UserCredentialType
    {
        Oxygen
    }

    /// <summary>DirectMessage is also called Chat by callers; ProjectMessage also GroupChat.</summary>
    public enum NotificationType
    {
        None,
        DirectMessage,
        ProjectMessage,
        LinkedFileUpdate,
        ModelUpdate,
        RemovedFromProject,
        ThisFileUploaded
    }

    public enum CollaborationActionType
    {
        None
    }

    public enum CollaborationFollowupActionType
    {
        None
    }

    /// <summary>Canceled is also called Cancel by callers; Failed also Fail; Completed also Complete.</summary>
    public enum ActivityComplementState
    {
        Unread,
        Processing,
        Saving,
        Completed,
        Failed,
        Canceled,
        SaveMyselfStart,
        SaveMyselfCompletely,
        SaveMyselfFailed,
        SaveMyselfCanceled
    }

    /// <summary>Callers wrote some verbs in lower case (create, update): they are these members.</summary>
    public enum ActivityVerb
    {
        Create,
        Update,
        Delete,
        Image,
        State,
        Follow,
        Unfollow,
        Jion,
        Quit
    }

    public enum ActivityObjectType
    {
        User,
        Model
    }

    public enum ActivitySource
    {
    }

    public enum OAuthServerType
    {
    }

    public enum Gender
    {
    }

    public enum GroupTypeObject
    {
    }
}
