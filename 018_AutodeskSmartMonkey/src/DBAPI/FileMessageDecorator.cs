/*
 * Adds file attachment fields to a talk message as plain auto-properties with no change
 * notification; their DefaultValue attributes only describe defaults, so each starts null.
 */
using System;

namespace Autodesk.SmartMonkey.DBAPI
{
    [System.Serializable]
    public class FileMessageDecorator : TalkMessageDecoratorBase

    {
        [System.ComponentModel.DefaultValue("")]
        public string FileUrl { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string FileId { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string FileName { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string FileIcon { get; set; }
    }
}
