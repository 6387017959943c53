/*
 * Result of sending a message: the new message id and a nullable send time.
 */
using System;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class Message_Send_Response
    {
        public String MessageId { get; set; }
        public DateTime? SendTime { get; set; }
    }
}
