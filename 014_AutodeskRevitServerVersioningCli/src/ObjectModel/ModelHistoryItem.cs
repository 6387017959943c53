/*
 * Plain data record for one entry of a model's version history: version number, time, user and
 * comment.
 */
using System;

namespace Autodesk.RevitServer.Versioning.Client.ObjectModel {
    public class ModelHistoryItem
    {
        public int Version { get; set; }
        public DateTime Time { get; set; }
        public string User { get; set; }
        public string Comment { get; set; }
    }
}
