using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     A container for a set of properties to be logged at once.
    /// </summary>
    public class LogItem
    {
        // statics

        /// <summary>
        ///     Static, global properties applicable to all instances.
        /// </summary>
        public static IDictionary<string, object> GlobalProperties { get; private set; }

        /// <summary>
        /// Runs once before first use of the type, so every instance shares a single global
        /// dictionary.
        /// </summary>
        static LogItem()
        {
            // Concurrent because the global set is shared across threads while instances read it
            // during logging.
            GlobalProperties = new ConcurrentDictionary<string, object>();
        }

        public LogItem()
        {
            Properties = new Dictionary<string, object>();
            // Reset fills the defaults, so a new item already carries api level, api scope, start
            // time and version before any caller sets a value.
            Reset();
        }

        /// <summary>
        /// All instance properties.
        /// </summary>
        public IDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// All global AND instance properties combined.
        /// </summary>
        public IDictionary<string, object> CompleteProperties
        {
            get
            {
                // Instance values win over globals with the same key; for example a global version
                // "2.0.0" is hidden by the instance default "1.0.0".
                var global = GlobalProperties.Where(x => !Properties.ContainsKey(x.Key));
                var combined = Properties.Concat(global);
                // Builds a fresh snapshot on every read, so later changes to either dictionary do
                // not show in a returned copy.
                return combined.ToDictionary(x => x.Key, x => x.Value);
            }
        }

        /// <summary>
        /// Determines if all the properties are contained within the <see cref="CompleteProperties"/> dictionary.
        /// </summary>
        public bool ContainsFields(IEnumerable<string> fields)
        {
            Guard.IsNull(fields, "fields");
            // An empty field list yields true. The combined dictionary is rebuilt for each field
            // checked.
            return fields.All(x => CompleteProperties.ContainsKey(x));
        }

        /// <summary>
        /// Retrieves the specified generic property from <see cref="Properties"/> or returns default(T) if it does not exist.
        /// </summary>
        public T GetProperty<T>(string key)
        {
            // Only instance properties are searched, not globals. A stored value of another type
            // throws InvalidCastException instead of returning default(T).
            return Properties.Where(x => x.Key.Equals(key)).Select(x => (T) x.Value).FirstOrDefault();
        }

        /// <summary>
        /// Clears all instance properties and resets them to the default values.
        /// </summary>
        public void Reset()
        {
            // Clears caller-set values before the defaults are written again, so a reused item
            // carries nothing over from an earlier use.
            Properties.Clear();

            this.SetApiLevel(ApiLevel.Primary);
            this.SetApiScope(ApiScope.F);
            this.SetStartTime(DateTime.UtcNow);
            this.SetVersion(new Version(1, 0, 0));
        }
    }

    /// <summary>
    ///     Property keys and constants used by the <see cref="BaseFacet"/>.
    /// </summary>
    public static class BaseFacet
    {
        // generic reference data constants
        public const string ApiCategory = "api_category";
        public const string ApiLevel = "api_level";
        public const string ApiMethod = "api_method";
        public const string ApiScope = "api_scope";
        public const string ConsumerSource = "consumer_src";
        public const string ContextCall = "context_call";
        public const string ContextIdentity = "context_identity";
        public const string ContextJob = "context_job";
        public const string ContextSession = "context_session";
        public const string ContextTenant = "context_tenant";
        public const string ContextUser = "context_user";
        public const string Duration = "duration";
        public const string FacetsIncluded = "facets_included";
        public const string NotApplicable = "N.A";
        public const string OriginServer = "origin_server";
        public const string SourceService = "source_service";
        public const string StartTime = "start_time";
        public const string Status = "status";
        public const string Version = "version";

        /// <summary>
        ///     Fields required by the base facet.
        /// </summary>
        public static IEnumerable<string> RequiredFields
        {
            get { return _requiredFields; }
        }

        // internals

        private static readonly string[] _requiredFields;

        static BaseFacet()
        {
            // Api method, the other context keys and facets_included are not required.
            _requiredFields = new[]
            {
                ApiCategory, ApiLevel, ApiScope, ConsumerSource, ContextCall, ContextIdentity, Duration, OriginServer,
                SourceService, StartTime, Status, Version
            };
        }
    }

    /// <summary>
    ///     Extensions to log item for working with the base facet.
    /// </summary>
    public static class LogItemBaseExtensions
    {
        /// <summary>
        ///     Adds a comma-delimited entry of the following value <paramref name="facetName"/> to the "facets_included" property.
        /// </summary>
        public static void AddIncludedFacet(this LogItem item, string facetName)
        {
            Guard.IsNullOrWhiteSpace(facetName, "facet name");

            // grab existing facets if they exist
            var facets = new List<string>();

            // Reads the stored comma-joined string back into a list; any other value type under
            // this key throws on the cast.
            var included = item.GetProperty<string>(BaseFacet.FacetsIncluded);
            if (included != null)
            {
                // Splitting keeps empty entries, so a stored "a,,b" brings an empty facet name
                // back into the list.
                facets.AddRange(included.Split(','));
            }

            // add new facet
            if (!facets.Contains(facetName))
            {
                // Keeps names unique, so adding "error" twice still stores "error" once; order of
                // first addition is kept.
                facets.Add(facetName);
            }

            item.SetIncludedFacets(facets);
        }

        /// <see cref="BaseFacet.ApiCategory"/>
        public static void SetApiCategory(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "api category");
            item.Properties[BaseFacet.ApiCategory] = value;
        }

        /// <see cref="BaseFacet.ApiLevel"/>
        public static void SetApiLevel(this LogItem item, ApiLevel value)
        {
            // Stored lowercased, so ApiLevel.Primary becomes "primary".
            item.Properties[BaseFacet.ApiLevel] = value.ToString().ToLowerInvariant();
        }

        /// <see cref="BaseFacet.ApiMethod"/>
        public static void SetApiMethod(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "api method");
            item.Properties[BaseFacet.ApiMethod] = value;
        }

        /// <see cref="BaseFacet.ApiScope"/>
        public static void SetApiScope(this LogItem item, ApiScope value)
        {
            // Unlike the api level, the scope keeps the enum name's original casing.
            item.Properties[BaseFacet.ApiScope] = value.ToString();
        }

        /// <see cref="BaseFacet.ConsumerSource"/>
        public static void SetConsumerSource(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "consumer source");
            item.Properties[BaseFacet.ConsumerSource] = value;
        }

        /// <see cref="BaseFacet.ContextCall"/>
        public static void SetContextCall(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "context call");
            item.Properties[BaseFacet.ContextCall] = value;
        }

        /// <see cref="BaseFacet.ContextIdentity"/>
        public static void SetContextIdentity(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "context identity");
            item.Properties[BaseFacet.ContextIdentity] = value;
        }

        /// <see cref="BaseFacet.ContextJob"/>
        public static void SetContextJob(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "context job");
            item.Properties[BaseFacet.ContextJob] = value;
        }

        /// <see cref="BaseFacet.ContextSession"/>
        public static void SetContextSession(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "context session");
            item.Properties[BaseFacet.ContextSession] = value;
        }

        /// <see cref="BaseFacet.ContextTenant"/>
        public static void SetContextTenant(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "context tenant");
            item.Properties[BaseFacet.ContextTenant] = value;
        }

        /// <see cref="BaseFacet.ContextUser"/>
        public static void SetContextUser(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "context user");
            item.Properties[BaseFacet.ContextUser] = value;
        }

        /// <see cref="BaseFacet.Duration"/>
        public static void SetDuration(this LogItem item, long value)
        {
            // Zero is allowed; only values below zero throw.
            Guard.NegativeValue(value, "duration");
            item.Properties[BaseFacet.Duration] = value;
        }

        /// <summary>
        ///     Sets the "facets_included" property in a comma-delimited fashion.
        /// </summary>
        public static void SetIncludedFacets(this LogItem item, IEnumerable<string> value)
        {
            Guard.IsNull(value, "included facets");
            // An empty sequence stores an empty string rather than removing the key.
            var facets = string.Join(",", value);
            item.Properties[BaseFacet.FacetsIncluded] = facets;
        }

        /// <see cref="BaseFacet.OriginServer"/>
        public static void SetOriginServer(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "origin server");
            item.Properties[BaseFacet.OriginServer] = value;
        }

        /// <see cref="BaseFacet.SourceService"/>
        public static void SetSourceService(this LogItem item, string value)
        {
            Guard.IsNullOrWhiteSpace(value, "source service");
            item.Properties[BaseFacet.SourceService] = value;
        }

        /// <see cref="BaseFacet.StartTime"/>
        public static void SetStartTime(this LogItem item, DateTime value)
        {
            item.Properties[BaseFacet.StartTime] = value;
        }

        /// <see cref="BaseFacet.Status"/>
        public static void SetStatus(this LogItem item, string value)
        {
            // No guard here, so null or blank status values are stored as given.
            item.Properties[BaseFacet.Status] = value;
        }

        /// <see cref="BaseFacet.Version"/>
        public static void SetVersion(this LogItem item, Version value)
        {
            Guard.IsNull(value, "version");
            item.Properties[BaseFacet.Version] = string.Format("{0}.{1}.{2}", value.Major, value.Minor, value.Build);
        }
    }
}
