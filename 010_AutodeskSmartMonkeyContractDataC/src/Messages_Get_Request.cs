/*
 * Query for chat history with one chat partner of a ChatType: a Count and optional Before and
 * After times.
 */
using System;
using Autodesk.SmartMonkey.Contract;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class Messages_Get_Request
    {
        public int Count { get; set; } 
        public DateTime? Before { get; set; }
        public DateTime? After { get; set; }
        public string ChatWithId { get; set; }
        public ChatType ChatType { get; set; }
    }
}
