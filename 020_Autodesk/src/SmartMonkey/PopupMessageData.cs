namespace Autodesk.SmartMonkey
{
    using System;

    /// <summary>
    /// The user data model used for popup message in one place.
    /// </summary>
    public class PopupMessageData
    {
        private string m_messageTitle = string.Empty;
        private string m_messageDetail = string.Empty;
        private PopMessageType m_messageType;
        private PopMessageContentType m_contentType;

        public PopupMessageData(string messageTitle, string messageDetail, PopMessageType messageType, PopMessageContentType contentType)
        {
            // The arguments are stored as given, so a null title or detail stays null. The
            // string.Empty initializers above are always replaced here.
            m_messageTitle = messageTitle;
            m_messageDetail = messageDetail;
            m_messageType = messageType;
            m_contentType = contentType;
        }

        /// <summary>
        /// The popup message title string, default string is String.Empty.
        /// </summary>
        public string MessageTitle
        {
            get { return m_messageTitle; }
        }

        /// <summary>
        /// The popup message detail string, default string is String.Empty.
        /// </summary>
        public string MessageDetail
        {
            get { return m_messageDetail; }
        }

        /// <summary>
        /// The popup message summury string, default string is String.Empty.
        /// </summary>
        public string MessageSummary
        {
            // This is the only member that can change after construction. Title, detail, type and
            // content type are fixed by the constructor.
            set;
            get;
        }

        /// <summary>
        /// The popup message type:
        ///     OK: only one OK button to response to popup message.
        ///     Yes/No: two button(Yes/No) to response to popup message.
        /// </summary>
        public PopMessageType MessageType
        {
            get { return m_messageType; }
        }

        /// <summary>
        /// The popup message content type:
        ///     simple(title+Action in the same line):if only the message title is set, the UI also show the content like this type.
        ///     standard(title and Action in two lines): if message title and message detail is set, the UI will show the content like this type.
        /// </summary>
        public PopMessageContentType ContentType
        {
            // The content type is whatever the caller passed in. It is not derived from which of
            // the title and detail strings are set.
            get { return m_contentType; }
        }
    }
}
