/*
 * A data contract for a published model's status whose setters are private;
 * DataContractJsonSerializer can still fill each property because it carries DataMember. Time is
 * kept as text and only Version is numeric.
 */
using System;
using System.Runtime.Serialization;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;

namespace Autodesk.Revit.UI.CollaborateBrowser
{
    [DataContract()]
    class PublishedModelStatus
    {
        [DataMember()]
        public String ModelGuid { get; private set; }

        [DataMember()]
        public String Publisher { get; private set; }

        [DataMember()]
        public String Status { get; private set; }

        [DataMember()]
        public String Time { get; private set; }

        [DataMember()]
        public Int32 Version { get; private set; }
    }
}
