/*
 * Payload of one notification: its NotificationType, the sender's id, name, Autodesk id and avatar
 * path, creation time and notification id, plus optional context for group, file, element,
 * message, location, project and collaboration actions.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
   [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class NotificationData
    {
       [DataMember]
       public NotificationType Type { get; set; }

       /// <summary>
       /// DefaultValue from System.ComponentModel is metadata only: it does not set GroupId, which
       /// is still null on a new instance, and it does not make the serializer omit the member.
       /// </summary>
       [DataMember, DefaultValue("")]
       public string GroupId { get; set; }

       [DataMember]
       public string FromId { get; set; }

       [DataMember]
       public string FromName { get; set; }

       [DataMember]
       public DateTime CreatedOn { get; set; }

       [DataMember, DefaultValue("")]
       public string FileId { get; set; }

       [DataMember, DefaultValue("")]
       public String ElementId { get; set; }

       /// <summary>
       /// The attribute does not set the enum either; a new instance holds the enum's zero value,
       /// which equals None only if None is the zero member.
       /// </summary>
       [DataMember, DefaultValue(CollaborationActionType.None)]
       public CollaborationActionType CollaborationAction { get; set; }

       [DataMember, DefaultValue(CollaborationFollowupActionType.None)]
       public CollaborationFollowupActionType CollaborationFollowupAction { get; set; }

       [DataMember]
       public string NotificationId { get; set; }

       [DataMember]
       public string FromAutodeskId { get; set; }

       [DataMember]
       public string AvatarPath { get; set; }

       [DataMember, DefaultValue("")]
       public string GroupName { get; set; }

       [DataMember, DefaultValue("")]
       public String MessageId { get; set; }

       [DataMember, DefaultValue("")]
       public String Country { get; set; }

       [DataMember, DefaultValue("")]
        public String City { get; set; }

       [DataMember, DefaultValue("")]
       public String ProjectId { get; set; }

       [DataMember, DefaultValue("")]
       public String ProjectName { get; set; }
    }

}
