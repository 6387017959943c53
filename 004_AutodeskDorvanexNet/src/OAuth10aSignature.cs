/*
 * Builds the OAuth 1.0a signature base string from the request's method, its normalized address
 * and one merged set of parameters, then signs it with HMAC-SHA1 under a key made of the encoded
 * consumer secret and token secret. Parameters are gathered into a single dictionary in which
 * later sources override earlier ones: query first, then the context's parameters, then the
 * oauth_* values. UrlEncode is used twice: once on each name and value before sorting, and again
 * on the joined pieces of the base string and the key. A nonce and a timestamp are made up when
 * the context leaves them null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    ///     Computes OAuth 1.0a HMAC-SHA1 request signatures (RFC 5849).
    /// </summary>
    public class OAuth10aSignature
    {
        private const string Unreserved = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";

        /// <summary>
        ///     Signs the context's request. Gives the normalized request address and the normalized,
        ///     sorted and encoded parameters (the oauth_* ones, the context's and the query's) the
        ///     signature was computed over.
        /// </summary>
        public string GenerateSignature(OAuth10aContext context, out string normalizedUri, out string normalizedParameters)
        {
            Guard.IsNull(context, "context");
            Guard.IsNull(context.RequestUri, "RequestUri");
            Guard.IsNull(context.Method, "Method");

            // Query names and values are unescaped here and re-encoded by UrlEncode below, so each
            // one is encoded exactly once however the address escaped it; a name seen twice keeps
            // its last value, since assignment overwrites.
            var parameters = new Dictionary<string, string>();
            foreach (var query in UriStringBuilder.ParseQuery(context.RequestUri.Query))
            {
                parameters[Uri.UnescapeDataString(query.Key)] = Uri.UnescapeDataString(query.Value);
            }

            // Context parameters override query parameters of the same name.
            foreach (var parameter in context.Parameters)
            {
                parameters[parameter.Key] = parameter.Value;
            }

            // Set after the other sources, so these override any oauth_* names that came from the
            // query or the context.
            parameters["oauth_consumer_key"] = context.ConsumerKey ?? string.Empty;
            parameters["oauth_nonce"] = context.Nonce ?? Guid.NewGuid().ToString("N");
            parameters["oauth_signature_method"] = "HMAC-SHA1";
            // Whole seconds since the Unix epoch in UTC, with the fraction cut off: 100.9 seconds
            // gives "100".
            parameters["oauth_timestamp"] = context.TimeStamp ??
                ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            parameters["oauth_version"] = "1.0";
            // With no token the oauth_token parameter is left out entirely rather than sent empty.
            if (!string.IsNullOrEmpty(context.Token))
            {
                parameters["oauth_token"] = context.Token;
            }

            var uri = context.RequestUri;
            // Query and fragment are excluded because only AbsolutePath is used; a non-default
            // port such as 8443 stays as ":8443", while the scheme's default port is dropped.
            normalizedUri = string.Format("{0}://{1}{2}{3}", uri.Scheme.ToLowerInvariant(), uri.Host.ToLowerInvariant(),
                uri.IsDefaultPort ? string.Empty : ":" + uri.Port, uri.AbsolutePath);
            // Each pair is encoded before sorting, and sorting is ordinal on the encoded name and
            // then on the encoded value, so pairs with equal names keep a fixed order.
            normalizedParameters = string.Join("&", parameters
                .Select(x => new KeyValuePair<string, string>(UrlEncode(x.Key), UrlEncode(x.Value)))
                .OrderBy(x => x.Key, StringComparer.Ordinal).ThenBy(x => x.Value, StringComparer.Ordinal)
                .Select(x => x.Key + "=" + x.Value));

            // Encoding again here means that a '=' inside a value, already "%3D" in the list,
            // becomes "%253D" in the base string.
            var signatureBase = string.Join("&", context.Method.Method.ToUpperInvariant(), UrlEncode(normalizedUri), UrlEncode(normalizedParameters));
            // The key is always "secret&tokensecret"; with no token secret it ends in '&'.
            var key = UrlEncode(context.ConsumerSecret ?? string.Empty) + "&" + UrlEncode(context.TokenSecret ?? string.Empty);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }

        /// <summary>
        ///     Percent-encodes everything but the unreserved characters, as OAuth requires.
        /// </summary>
        public static string UrlEncode(string value)
        {
            // Works on UTF-8 bytes, so 'é' becomes "%C3%A9" and a space becomes "%20"; a byte of
            // 128 or more cast to char is never in the table, so it is always escaped, and the hex
            // digits are upper case.
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                if (Unreserved.IndexOf((char)b) >= 0)
                {
                    result.Append((char)b);
                }
                else
                {
                    result.AppendFormat("%{0:X2}", b);
                }
            }

            return result.ToString();
        }
    }
}
