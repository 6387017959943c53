/*
 * Holds what a send returns: the message type, the local and server message ids, a file id, the
 * target id and a nullable server timestamp; the DefaultValue attributes describe defaults but set
 * nothing.
 */
using System;

namespace Autodesk.SmartMonkey.DBAPI
{
    public class SendMessageResult
    {
        [System.ComponentModel.DefaultValue(SendMessageType.Unknown)]
        public SendMessageType Type { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string LocalMessageId { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string ServerMessageId { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string FileId { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string MessageTargetId { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        public DateTime? ServerTimeStamp { get; set; }
    }
}
