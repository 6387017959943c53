/*
 * One chat message as read back: id, text, ChatType, send time, Sender, and a flag for attached
 * files.
 */
using System;
using System.Collections.Generic;
using Autodesk.SmartMonkey.Contract;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class Message_Get_Response
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public ChatType ChatType { get; set; }
        public DateTime SendTime { get; set; }
        public Sender FromUser { get; set; }
        public Boolean ContainsFile { get; set; }

        /// <summary>
        /// Files starts as an empty list on new instances; ContainsFile is set separately and
        /// nothing here keeps it in step with Files.
        /// </summary>
        private IEnumerable<FileData> _files = new List<FileData>();
        public IEnumerable<FileData> Files
        {
            get { return _files; }
            set { _files = value; }
        }
    }
}
