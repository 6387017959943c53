using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     Builder like System.UriBuilder but more flexible to the nuances of URI syntax.
    /// </summary>
    public class UriStringBuilder
    {
        private UriBuilder _builder = new UriBuilder();
        private Dictionary<string, string> _query = new Dictionary<string, string>();
        private List<string> _path = new List<string>();

        // constructors

        public UriStringBuilder()
        {
            // With no other input the scheme defaults to http. UriBuilder supplies the default
            // host and port.
            _builder.Scheme = "http";
        }

        public UriStringBuilder(Uri uri) : this(uri.ToString()) { }

        public UriStringBuilder(string uri)
        {
            // Parsing through UriBuilder breaks the path and query into components; user info and
            // fragment are not copied.
            var builder = new UriBuilder(uri);
            _builder.Scheme = builder.Scheme;
            _builder.Host = builder.Host;
            _builder.Port = builder.Port;
            Path = builder.Path;
            Query = builder.Query;
        }

        public UriStringBuilder(string scheme, string host) : this()
        {
            _builder.Scheme = scheme;
            _builder.Host = host;
        }

        public UriStringBuilder(string scheme, string host, int port) : this(scheme, host)
        {
            _builder.Port = port;
        }

        public UriStringBuilder(string scheme, string host, int port, string path) : this(scheme, host, port)
        {
            Path = path;
        }

        public UriStringBuilder(string scheme, string host, int port, string path, string query) : this(scheme, host, port, path)
        {
            Query = query;
        }

        /// <summary>
        ///     The authorization scheme, such as 'http'.
        /// </summary>
        public string Scheme
        {
            get { return _builder.Scheme; }
            set { _builder.Scheme = value; }
        }

        /// <summary>
        ///     The host portion (fka server or domain).
        /// </summary>
        public string Host
        {
            get { return _builder.Host; }
            set { _builder.Host = value; }
        }

        /// <summary>
        ///     The port used to connect to the service.
        /// </summary>
        public int Port
        {
            get { return _builder.Port; }
            set { _builder.Port = value; }
        }

        /// <summary>
        ///     The combined list of path components joined by a '/' string.
        ///     If you need to add or remove individual components, use <see cref="PathComponents" />.
        /// </summary>
        public string Path
        {
            get { return CombinePathComponents(_path); }
            set
            {
                _path.Clear();
                // Replaces the list object, so a list obtained earlier from PathComponents no
                // longer affects the result.
                _path = ParsePath(value);
            }
        }

        /// <summary>
        /// The path components making up the entire path.
        /// </summary>
        public List<string> PathComponents { get { return _path; } }

        /// <summary>
        /// The combined mapping of key/value pairs joined by a '&amp;' string.
        /// </summary>
        public string Query
        {
            get { return CombineQueryComponents(_query); }
            set
            {
                _query.Clear();
                // Replaces the dictionary object, so a dictionary taken earlier from
                // QueryComponents becomes detached.
                _query = ParseQuery(value);
            }
        }

        /// <summary>
        /// The query components making up the entire query.
        /// </summary>
        public Dictionary<string, string> QueryComponents { get { return _query; } }

        /// <summary>
        /// Returns a string representation of the Uri.
        /// </summary>
        public override string ToString()
        {
            // update builder
            _builder.Path = Path;
            // Syncs path and query into the inner builder before output, since the component
            // collections can be changed directly at any time.
            _builder.Query = Query;

            return _builder.ToString();
        }

        /// <summary>
        /// Returns the corresponding Uri object.
        /// </summary>
        public Uri ToUri()
        {
            _builder.Path = Path;
            _builder.Query = Query;

            return _builder.Uri;
        }

        // parse utilities

        /// <summary>
        /// Given a path (optionlly a/b/c), parses the components and returns the collection in order of appearance without leading slashes.
        /// </summary>
        public static List<string> ParsePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return new List<string>();
            }

            // Empty segments are removed, so "/a//b/" becomes ["a","b"] and duplicate or trailing
            // slashes are dropped.
            var components = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return new List<string>(components);
        }

        /// <summary>
        /// Prepends the path with a leading '/' and joins the components with a '/' character.
        /// </summary>
        public static string CombinePathComponents(IEnumerable<string> components)
        {
            if (components.Count() == 0)
            {
                // Null instead of "/" so UriBuilder falls back to its own default path.
                return null;
            }

            var nonEmpty = components.Where(s => s != string.Empty);
            // Empty components added through PathComponents are skipped; ["a","","b"] joins to
            // "/a/b".
            return string.Format("/{0}", string.Join("/", nonEmpty));
        }

        /// <summary>
        /// <para>Parses the specified query into a dictionary.</para> 
        /// If the query string is empty (e.g. "" or "?"), returns an empty dictionary rather than a null dictionary.
        /// If the query string contains duplicate keys, the last occurring key in the string takes precedence.
        /// If the query string contains more than one '?' only the first occurring '?' is removed.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return new Dictionary<string, string>();
            }

            // remove any leading '?'
            var i = query.IndexOf('?');
            // Removes the first '?' wherever it is, not only at the start; "a=1?b=2" becomes
            // "a=1b=2".
            if (i != -1)
            {
                query = query.Remove(i, 1);
            }

            var dict = new Dictionary<string, string>();
            var pairs = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                // mapping is key=value
                var components = pair.Split(new[] { '=' }, 2);
                // A pair without '=' stores an empty value. Text after a second '=' stays in the
                // value: "k=a=b" stores "a=b". A repeated key keeps the last value.
                dict[components[0]] = components.Length > 1 ? components[1] : string.Empty;
            }

            return dict;
        }

        /// <summary>
        /// <para>Combines a dictionary of key/value pairs, joining each pair with '=' and each pair with an '&amp;'.</para>
        /// If the dictionary is empty, this method returns a null string rather than an empty string.
        /// </summary>
        public static string CombineQueryComponents(IDictionary<string, string> dict)
        {
            if (dict.Count == 0)
            {
                return null;
            }

            // Keys and values are joined without encoding; order follows the dictionary's
            // enumeration.
            var components = dict.Select(kvp => string.Format("{0}={1}", kvp.Key, kvp.Value));
            return string.Join("&", components);
        }
    }
}
