/*
 * Checks that client settings, credentials, constants and the log item's origin server come from
 * the test configuration. Each test builds the object under test from a section or key name and
 * asserts the values that configuration is expected to hold.
 */
using System;
using System.Net;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net.Http;
using Autodesk.Dorvanex.Tests;
using Xunit;
using RetryStrategyType = Autodesk.Dorvanex.Http.RetryStrategyType;

namespace Autodesk.Dorvanex.Net.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void AClientConfigReadsItsEndpointAndTheHttpSettings()
        {
            var config = new WebServiceClientConfig("Catalog");

            Assert.Equal(new Uri("http://127.0.0.1:8089/catalog/v1"), config.GetEndpoint());
            Assert.Equal(RetryStrategyType.Fixed, config.RetryOptions.RetryStrategyType);
            Assert.Equal(2, config.RetryOptions.RetryCount);
            Assert.Equal(TimeSpan.FromMilliseconds(10), config.RetryOptions.RetryInterval);
            // A name with no configured endpoint is expected to yield null rather than throw.
            Assert.Null(new WebServiceClientConfig("Missing").GetEndpoint());
        }

        [Fact]
        public void CredentialsAndConstantsComeFromTheirSections()
        {
            var credentials = new EnvironmentCredentials("catalog", "token").GetFixedCredentials();

            Assert.Equal("catalog-key", credentials.AccessKey);
            Assert.Equal("catalog-secret", credentials.SecretKey);
            Assert.Equal("token", credentials.Token);
            Assert.Equal("tests", Settings.GeneralSettings.Constants.GetConstant("FeatureFlagNamespace").Value);
            // Unlike a missing endpoint, an unknown credentials name is expected to throw
            // ArgumentNullException at construction.
            Assert.Throws<ArgumentNullException>(() => new EnvironmentCredentials("unknown"));
        }

        [Fact]
        public void OriginServerFallsBackToTheHostNameWhenTheMetadataServiceIsAway()
        {
            new LogItem().SetOriginServer();

            // The value is kept in the static GlobalProperties, so every LogItem in the process
            // shares it. The host name is expected only while the metadata service cannot be
            // reached.
            Assert.Equal(Dns.GetHostName(), LogItem.GlobalProperties[BaseFacet.OriginServer]);
        }
    }
}
