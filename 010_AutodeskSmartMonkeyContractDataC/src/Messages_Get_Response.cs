/*
 * A batch of chat messages with a Count and an optional After time, held in a Collection of
 * Message_Get_Response.
 */
using System;
using System.Collections.ObjectModel;
using Autodesk.SmartMonkey.Contract;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class Messages_Get_Response
    {
        public Messages_Get_Response()
        {
        }

        public int Count { get; set; }

        public DateTime? After { get; set; }

        /// <summary>
        /// Starts empty so callers can add messages at once; assigning null through the setter
        /// removes that guarantee.
        /// </summary>
        private Collection<Message_Get_Response> _messages = new Collection<Message_Get_Response>();
        public Collection<Message_Get_Response> Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }
    }
}
