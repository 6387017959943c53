using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using System.Linq;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    /// The user request data.
    /// </summary>
    public class UserRequest : IUserRequest
    {
        /// <summary>
        /// A list rather than a dictionary keeps header order and allows repeated keys.
        /// </summary>
        private List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public UserRequest()
        {
            // The defaults make User.Id non-null, so the Headers getter does not add a null header
            // value on its own.
            Project = new Project() { Id = Guid.Empty, Name = string.Empty, Version = ProjectVersion.Undefined };
            User = new User() { Id = string.Empty };
        }
        /// <summary>
        /// The project object.
        /// </summary>
        public Project Project { get; set; }
        /// <summary>
        /// The user object
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// The endpoint configuration section.
        /// </summary>
        public EndpointElement Endpoint { get; set; }
        /// <summary>
        /// This is the unsigned version of Uri.
        /// </summary>
        public Uri UnsignedUri => UriStringBuilderHelper.GetUrlForUser(this.Endpoint, this.User.Id);
        /// <summary>
        /// This is the action that needs to be taken in this request. The values are action dependant.
        /// The group name's case needs to match with the definition's case.
        /// </summary>
        public int Action { get; set; }
        /// <summary>
        /// The extra headers that will added when creating the request.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>>? Headers
        {
            get
            {
                // The user header is added lazily on the first read and only when missing, so
                // reading Headers changes the list. A header set by the caller under this key
                // takes precedence over User.Id.
                if (!_headers.Any(x => x.Key == "x-ads-ctx-user"))
                {
                    // The current User.Id is captured at that first read; changing User afterwards
                    // does not update the header.
                    _headers.Add(new KeyValuePair<string, string>("x-ads-ctx-user", User.Id));
                }
                return _headers;
            }
            set
            {
                // A null value throws here; the assigned sequence is copied, so later changes to
                // the source do not reach the request.
                _headers = value.ToList();
            }
        }
    }
}
