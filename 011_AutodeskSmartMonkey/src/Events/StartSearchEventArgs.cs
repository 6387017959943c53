/*
 * A payload for StartSearchEvent: a search key string and a DateTime stamp.
 */
using System;

namespace Autodesk.SmartMonkey.Events
{
    public class StartSearchEventArgs
    {
        public string Key
        {
            get;set;
        }

        public DateTime TimeStamp
        {
            get;set;
        }

    }
}
