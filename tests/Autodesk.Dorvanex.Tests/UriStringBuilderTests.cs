/*
 * Checks UriStringBuilder in both directions: building an address from scheme, host, port and path
 * parts, and parsing an address back into path and query components.
 */
using System;
using Xunit;

namespace Autodesk.Dorvanex.Tests
{
    public class UriStringBuilderTests
    {
        [Fact]
        public void BuildsFromParts()
        {
            var builder = new UriStringBuilder("https", "example.test", 8443, "/api//v1/");
            builder.PathComponents.Add("items");
            builder.QueryComponents["page"] = "2";

            // The empty segment in "/api//v1/" is dropped, and the trailing slash does not produce
            // a double slash before "items".
            Assert.Equal("https://example.test:8443/api/v1/items?page=2", builder.ToString());
            Assert.Equal(new Uri("https://example.test:8443/api/v1/items?page=2"), builder.ToUri());
        }

        [Fact]
        public void ParsesAnAddress()
        {
            var builder = new UriStringBuilder("http://127.0.0.1:81/a/b?x=1&y=2&x=3");

            Assert.Equal(new[] { "a", "b" }, builder.PathComponents);
            // A repeated key keeps its last value.
            Assert.Equal("3", builder.QueryComponents["x"]);
            Assert.Equal(81, builder.Port);
            Assert.Null(UriStringBuilder.CombineQueryComponents(UriStringBuilder.ParseQuery("?")));
            var query = UriStringBuilder.ParseQuery("?flag&k=a=b");
            // A key with no '=' maps to an empty string, and only the first '=' splits, so k is
            // "a=b".
            Assert.Equal(("", "a=b"), (query["flag"], query["k"]));
        }
    }
}
