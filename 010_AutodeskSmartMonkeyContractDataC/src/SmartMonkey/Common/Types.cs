// The chat panel's common classes (SmartMonkey.Common): the parts of a user's profile, a message's files and
// sender, an activity's complement and the host's central model.
using System;

namespace SmartMonkey.Common
{
    public class JobProfile
    {
        public string JobPosition { get; set; }
        public string Company { get; set; }
    }

    public class ContactInfo
    {
        public string Email { get; set; }
    }

    public class Address
    {
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
    }

    public class Location
    {
        public Location()
        {
            Address = new Address();
        }

        public Address Address { get; set; }
    }

    public class Social
    {
    }

    public class GroupInfoObject
    {
    }

    /// <summary>A file of a message: its id in storage, its name and its extension (without the dot).</summary>
    public class FileData
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string FileExt { get; set; }
        public string FileUrl { get; set; }
    }

    public class Sender
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string AvatarPath { get; set; }
    }

    public class ActivityComplement
    {
        public ActivityComplementState State { get; set; }
    }

    /// <summary>The host's active central model: its id, its file name and its cloud project.</summary>
    public class CentralFileInfo
    {
        public string CentralModelId { get; set; }
        public string CentralFileName { get; set; }
        public Guid? ProjectId { get; set; }
    }
}
