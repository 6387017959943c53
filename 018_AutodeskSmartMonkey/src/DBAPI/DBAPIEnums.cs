// this file contains all the enums in DBAPI

namespace Autodesk.SmartMonkey.DBAPI
{
    /// <summary>
    /// use this enum to indicate the availability if a property
    /// </summary>
    public enum AvailabilityStatus
    {
        // available, the data is availible (also called Valid, Online)
        Available,
        // doubtful, (also called TimeOut)
        Doubtful,
        // Invalid, the data is not availible any more
        Invalid,

    }

    /// <summary>
    /// Send and save outcomes share one enum, so each value names both the operation and its state.
    /// Other names of the same states: SendSuccess; SendFailed; SendWaiting, Sending; SaveSuccess, Success,
    /// Sucess; SaveFailed, Failed; SaveWaiting, Saving, ReSaving; Faulted.
    /// </summary>
    public enum SendOrSaveStatus
    {
        Initial,
        SendingSuccess,
        SendingError,
        SendingPending,
        SavingSuccess,
        SavingFail,
        SavingPending,
        DownloadError,
        Uploading,
        PreProcessing,
        Processing,
    }

    public enum SendMessageType
    {
        Unknown,
        SendText,
        File,
        Image
    }

    public enum RelationWithMe
    {
        /// <summary>
        /// The default value, so an unset field reads as Stranger.
        /// </summary>
        Stranger, // When not get any relationship back from server, define it as a stranger 
        WaitToBeFriend, // Waitting for friend's response
        Friend, //  Friend info from server
    }


    /// <summary>
    /// The first three values match the three collections that NotificationDataCache is checked
    /// for.
    /// </summary>
    public enum NotificationDataBindingType
    {
        ActionItems,
        InformItems,
        Notifications,
        WorkSharingItems
    }

    /// <summary>
    /// The declaration order sets the numeric values, and NoneActive (also called NoneCategory) is the default.
    /// </summary>
    public enum ModelCategory
    {
        NoneActive,
        OtherModelInActiveProject,
        ActiveModel,
    }
}
