/*
 * Data returned after publishing a model version: model id, version number, publisher and time.
 */
using System;

namespace Autodesk.RevitServer.Versioning.Client.ObjectModel {
    public class ModelVersionPublishResult {
        public Guid ModelGuid { get; set; }
        public int Version { get; set; }
        public string Publisher { get; set; }
        public DateTime Time { get; set; }
    }
}
