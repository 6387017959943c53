using Newtonsoft.Json.Linq;

namespace Autodesk.Dorvanex.A360Client.Utilities
{
    /// <summary>
    /// A path of property names into the service's JSON envelope:
    /// <c>{"success": {"body": {...}}}</c>, where a list reply's body is <c>{"objects": [...], "links": {"link": [...]}}</c>,
    /// and <c>{"error": {"id": ..., "message": ..., "messageKey": ..., "parameters": [...]}}</c>.
    /// </summary>
    public abstract class JsonPathBase
    {
        public const string Success = "success";
        public const string Body = "body";
        public const string Objects = "objects";
        public const string Link = "link";
        public const string Error = "error";

        private readonly string[] _names;

        protected JsonPathBase(params string[] names)
        {
            _names = names;
        }

        /// <summary>
        /// The token at this path under the given one, or null when a step is missing.
        /// </summary>
        public JToken Select(JToken token)
        {
            foreach (var name in _names)
            {
                token = (token as JObject)?[name];
            }
            return token;
        }

        /// <summary>
        /// Nests the token under this path: the reverse of <see cref="Select"/>.
        /// </summary>
        public JToken Wrap(JToken token)
        {
            for (var i = _names.Length - 1; i >= 0; i--)
            {
                token = new JObject { [_names[i]] = token };
            }
            return token;
        }
    }

    /// <summary>The body of a successful reply.</summary>
    public class SuccessToBodyJsonPath : JsonPathBase
    {
        public SuccessToBodyJsonPath() : base(Success, Body) { }
    }

    /// <summary>The objects of a successful list reply.</summary>
    public class SuccessToObjectsJsonPath : JsonPathBase
    {
        public SuccessToObjectsJsonPath() : base(Success, Body, Objects) { }
    }

    /// <summary>The links of a "links" member.</summary>
    public class LinksJsonPath : JsonPathBase
    {
        public LinksJsonPath() : base(Link) { }
    }

    /// <summary>The token itself.</summary>
    public class EmptyJsonPath : JsonPathBase
    {
    }

    /// <summary>The error of a failed reply.</summary>
    public class ErrorJsonPath : JsonPathBase
    {
        public ErrorJsonPath() : base(Error) { }
    }
}
