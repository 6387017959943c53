/*
 * Creates IVersioningClient instances from one static Unity container shared by every factory
 * instance. Configure loads registrations once, from the "unity-vers-client" section of the
 * application's config file or of a named file. If no Configure call has succeeded, the first
 * CreateVersioningClient registers VersioningServiceClient as the default. The static
 * _isConfigured flag records either path, so any later Configure call, including one after that
 * fallback, throws InvalidOperationException.
 */
using System;
using System.Configuration;
using Autodesk.Dorvanex.Http;
using Unity;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.RevitServer.Versioning.Client {
    public class VersioningClientFactory {
        private static readonly string UnityConfigSection = "unity-vers-client";
        private static readonly UnityContainer _container = new UnityContainer();
        private static bool _isConfigured = false;

        public static string ApiVersion {
            get;
            set;
        }

        public VersioningClientFactory() {
        }

        static VersioningClientFactory() {
            DefaultRetryOptions = RetryOptions.DefaultFixed;
            ApiVersion = null;
        }

        public static void AddProductInformation( string name, string version ) {
            Guard.IsNullOrWhiteSpace( name, "name" );
            Guard.IsNullOrWhiteSpace( version, "version" );
            // Characters that are not allowed in an HTTP token become '_', so the cleaned value
            // can be built into a ProductInfoHeaderValue.
            name = HttpCharacters.ReplaceInvalidTokens( name, '_' );
            version = HttpCharacters.ReplaceInvalidTokens( version, '_' );
            HttpClientHelper.AddProductInformation( name, version );
        }

        public static RetryOptions DefaultRetryOptions { get; set; }

        public static void Configure() {
            Guard.IsTrue( _isConfigured, "Already configured." );
            // Configure container from current app's default configuration file using our own section
            var section = (UnityConfigurationSection)ConfigurationManager.GetSection( UnityConfigSection );
            if ( section != null ) {
                _container.LoadConfiguration( section );
                _isConfigured = true;
            } else {
                // Unlike the file-name overload, this overload treats a missing section as an
                // error instead of doing nothing.
                throw new InvalidOperationException( "Unable to load '" + UnityConfigSection + "' section." );
            }
        }

        public static void Configure( string configFileName ) {
            Guard.IsTrue( _isConfigured, "Already configured." );
            // Configure container using given configFileName
            var fileMap = new ExeConfigurationFileMap {
                ExeConfigFilename = configFileName
            };
            var config = ConfigurationManager.OpenMappedExeConfiguration( fileMap, ConfigurationUserLevel.None );
            UnityConfigurationSection section = (UnityConfigurationSection) config.GetSection( UnityConfigSection );
            // When the file has no such section, nothing is loaded and the flag stays false, so a
            // later CreateVersioningClient falls back to the default registration.
            if ( section != null ) {
                _container.LoadConfiguration( section );
                _isConfigured = true;
            }
        }

        public IVersioningClient CreateVersioningClient() {
            CheckConfiguration();
            return _container.Resolve<IVersioningClient>();
        }

        private static void CheckConfiguration() {
            if ( !_isConfigured ) {
                // Runs only when Configure never succeeded. Setting the flag afterward makes this
                // default registration happen just once.
                _container.RegisterType<IVersioningClient, VersioningServiceClient>();
                _isConfigured = true;
                return;
            }
        }
    }
}
