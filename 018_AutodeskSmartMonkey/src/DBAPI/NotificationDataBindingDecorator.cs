/*
 * Wraps a NotificationData record in objects whose properties a view can bind to, and turns a
 * missing record into NotificationType.None or empty strings so that no getter dereferences null.
 * A static factory picks a subclass from the record's type. Direct messages and project messages
 * each get an inform-item subclass that builds its message text from a resource format string and
 * the sender's name, and every other type gets null. The base class answers false or empty for
 * every kind check and caption, and subclasses override the ones that apply to them. Equality
 * compares type, sender, local creation date and id, while ordering treats all pairs as equal.
 */
using System;

using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.Resources;

using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.DBAPI
{
    public class NotificationDataBindingDecorator
        : System.IComparable, System.IEquatable<NotificationDataBindingDecorator>
    {
        /// <summary>
        /// Assigned only by the constructor and may be null; each data getter checks it first and
        /// returns its fallback value in that case.
        /// </summary>
        private NotificationData m_nd;

        public NotificationDataBindingDecorator(NotificationData nd)
        {
            this.m_nd = nd;
        }

        /// <summary>
        /// With no record, this returns NotificationType.None, which matches neither type that the
        /// factory handles.
        /// </summary>
        public NotificationType Type
        {
            get
            {
                if (this.m_nd == null)
                {
                    return NotificationType.None;
                }

                return m_nd.Type;
            }
        }

        public string NotificationId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.NotificationId;
            }
        }

        public string FromId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.FromId;
            }
        }

        public string FromName
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.FromName;
            }
        }

        public string FromAutodeskId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.FromAutodeskId;
            }
        }

        /// <summary>
        /// Two fallbacks apply here. With no record the path is empty, so FaceImage returns null.
        /// With a record whose path is null or empty, the relative default image path is returned,
        /// so FaceImage still loads an image.
        /// </summary>
        public string AvatarPath
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(m_nd.AvatarPath))
                {
                    return "../Resources/default-group.png";
                }
                else
                {
                    return m_nd.AvatarPath;
                }
            }
        }

        /// <summary>
        /// Recomputes AvatarPath on every read and hands it to HeadImageCache. The null branch is
        /// reached only when there is no record, because a record always yields a non-empty path.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage FaceImage
        {
            get
            {
                if (string.IsNullOrEmpty(AvatarPath))
                {
                    return null;
                }

                return HeadImageCache.GetHeadImage(AvatarPath);
            }
        }

        /// <summary>
        /// Converts to local time before formatting as a culture-dependent short date, so the time
        /// of day is dropped. Two notifications created hours apart on the same local day produce
        /// the same string, and Equals relies on this string.
        /// </summary>
        public string CreatedOn
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.CreatedOn.ToLocalTime().ToShortDateString();
            }
        }

        /// <summary>
        /// Not derived from the record; it stays null until a caller assigns it, unlike the other
        /// string properties, which fall back to empty.
        /// </summary>
        public string ReceivedOn
        {
            get; set;
        }

        public string FileId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.FileId;
            }
        }

        public string ElementId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.ElementId;
            }
        }

        public string GroupId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.GroupId;
            }
        }

        public string GroupName
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.GroupName;
            }
        }

        public string ProjectId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.ProjectId;
            }
        }

        public string ProjectName
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.ProjectName;
            }
        }

        public string MessageId
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.MessageId;
            }
        }
        
        public string Country
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.Country;
            }
        }

        public string City
        {
            get
            {
                if (this.m_nd == null)
                {
                    return string.Empty;
                }

                return m_nd.City;
            }
        }

        /// <summary>
        /// Empty in the base class; only the two message subclasses supply text.
        /// </summary>
        public virtual string Message
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual string AcceptActionCaption
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual string IgnoreActionCaption
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// All four kind checks answer false here; each subclass overrides the one that describes
        /// it.
        /// </summary>
        public virtual bool IsActionItem() { return false; }

        public virtual bool IsInformItem() { return false; }

        public virtual bool IsWorkSharingItem() { return false; }

        public virtual bool IsInvitation() { return false; }

        /// <summary>
        /// No-op in the base class, and none of the subclasses here override it.
        /// </summary>
        public virtual void OnNotificationMessageClick() { }
        
        /// <summary>
        /// Returns 0 for any argument, including null, so a sort using this comparison has nothing
        /// to order items by.
        /// </summary>
        public int CompareTo(object obj)
        {
            return 0;
        }

        /// <summary>
        /// Matches on type, sender id, creation date string and notification id. Two wrappers
        /// around null records both read as None and empty strings, so they compare equal. Two
        /// items with the same type, sender and id created on the same local day also compare
        /// equal.
        /// </summary>
        public bool Equals(NotificationDataBindingDecorator other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Type == other.Type && this.FromId == other.FromId &&
                this.CreatedOn == other.CreatedOn && this.NotificationId == other.NotificationId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null for a null record and for any type other than DirectMessage or
        /// ProjectMessage, so callers must handle a null result.
        /// </summary>
        public static NotificationDataBindingDecorator CreateNotificationDecorator(NotificationData nd)
        {
            if (nd == null)
            {
                return null;
            }

            if (nd.Type == NotificationType.DirectMessage)
            {
                return new PrivateMessageInformItemsDecorator(nd);
            }
            else if (nd.Type == NotificationType.ProjectMessage)
            {
                return new GroupMessageInfoItemsDecorator(nd);
            }

            return null;
        }
    }

    public class ActionItemsDataBindingDecorator : NotificationDataBindingDecorator
    {        
        public ActionItemsDataBindingDecorator(NotificationData nd) : base(nd) 
        {            
        }

        public override bool IsActionItem()
        {
            return true;
        }

        /// <summary>
        /// Only the ignore caption is overridden; AcceptActionCaption keeps the base empty string.
        /// </summary>
        public override string IgnoreActionCaption
        {
            get
            {
                return Autodesk.SmartMonkey.Resources.Resources.NotificationDismissCaption;
            }
        }
    }

    public class InformItemsDataBindingDecorator : NotificationDataBindingDecorator
    {
        public InformItemsDataBindingDecorator(NotificationData nd) : base(nd)
        {         
        }

        /// <summary>
        /// Marks the item as informational; Message is still empty unless a further subclass
        /// supplies it.
        /// </summary>
        public override bool IsInformItem()
        {
            return true;
        }

    }

    public class PrivateMessageInformItemsDecorator : InformItemsDataBindingDecorator
    {
        public override string Message
        {
            get
            {
                // Passes the private-message type label and FromName as the two arguments to the
                // shared notification format string.
                return string.Format(Autodesk.SmartMonkey.Resources.Resources.MessageNotificationText, Autodesk.SmartMonkey.Resources.Resources.MessageTypePrivate, FromName);
            }
        }

        public PrivateMessageInformItemsDecorator(NotificationData nd) : base(nd) 
        {                        
        }
    }

    public class GroupMessageInfoItemsDecorator : InformItemsDataBindingDecorator
    {
        public override string Message
        {
            get
            {
                // Same format string as the private-message subclass; only the type label argument
                // differs.
                return string.Format(Autodesk.SmartMonkey.Resources.Resources.MessageNotificationText, Autodesk.SmartMonkey.Resources.Resources.MessageTypeGroup, FromName);
            }
        }

        public GroupMessageInfoItemsDecorator(NotificationData nd) : base(nd) 
        {
        }
    }
}
