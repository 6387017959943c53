/*
 * Result holder for a multi-file upload, with the permalink URL and id, MIME type, file name,
 * latest version number, title and description; it adds no response parsing of its own.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.DTO;

    public class UploadFilesResponse : ServiceResponse
    {
        public string PermanentLinkUrl
        {
            get;
            set;
        }

        public string PermalinkId
        {
            get;
            set;
        }

        public string MimeType
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public int LatestVersionNo
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }
    }    
}
