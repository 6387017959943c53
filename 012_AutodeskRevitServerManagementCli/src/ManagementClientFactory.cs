/*
 * Creates project, model and user clients from a Unity container shared by the whole process. The
 * container is filled either from the "unity-mgmt-client" config section through one of the
 * Configure overloads, or, on the first Create call without configuration, with the built-in
 * service client types. Once either of these has happened the configured flag is set, and any
 * later Configure call throws. Configure must therefore come before any Create call. The class
 * also keeps process-wide retry defaults and forwards User-Agent product details to
 * HttpClientHelper.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using Autodesk.Dorvanex.Http;
using Unity;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.RevitServer.Management.Client;

public class ManagementClientFactory
{
    private static readonly string UnityConfigSection = "unity-mgmt-client";
    private static readonly IUnityContainer _container = new UnityContainer();
    private static bool _isConfigured = false;
    public static SignRequestMethod SignRequest;
    public static BeforeSendRequestMethod BeforeSendRequest;
    /// <summary>
    /// Copies the retry count and backoff values of the default exponential policy into new options
    /// and adds NotFound to their StatusCodeExceptions collection.
    /// </summary>
    static ManagementClientFactory()
    {
        var retryOptions = RetryOptions.DefaultExponential;
        DefaultRetryOptions = new RetryOptions(retryOptions.RetryCount, retryOptions.MinBackoff, retryOptions.MaxBackoff, retryOptions.Backoff)
        {
            StatusCodeExceptions =
        {
            HttpStatusCode.NotFound
        }
        };
    }

    /// <summary>
    /// Validation runs before token cleanup, so blank text is rejected rather than turned into
    /// underscores. Characters not allowed in an HTTP token are replaced with '_', because
    /// ProductInfoHeaderValue rejects values with such characters.
    /// </summary>
    public static void AddProductInformation(string name, string version)
    {
        Guard.IsNullOrWhiteSpace(name, nameof(name));
        Guard.IsNullOrWhiteSpace(version, nameof(version));

        name = HttpCharacters.ReplaceInvalidTokens(name, '_');
        version = HttpCharacters.ReplaceInvalidTokens(version, '_');

        HttpClientHelper.AddProductInformation(name, version);
    }

    public static RetryOptions DefaultRetryOptions { get; set; }

    /// <summary>
    /// Reads the section from the application's own config file. If the section is absent, it
    /// throws InvalidOperationException and the flag stays false, so Configure can be called again.
    /// </summary>
    public static void Configure()
    {
        Guard.IsTrue(_isConfigured, "Already configured.");

        var section = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigSection);
        if (section != null)
        {
            _container.LoadConfiguration(section);
            _isConfigured = true;
            return;
        }
        throw new InvalidOperationException($"Unable to load '{UnityConfigSection}' section.");
    }

    /// <summary>
    /// Same as above, but reads the named config file instead of the application's.
    /// </summary>
    public static void Configure(string configFileName)
    {
        Guard.IsTrue(_isConfigured, "Already configured.");

        var fileMap = new ExeConfigurationFileMap
        {
            ExeConfigFilename = configFileName
        };
        var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        var section = (UnityConfigurationSection)config.GetSection(UnityConfigSection);
        if (section != null)
        {
            _container.LoadConfiguration(section);
            _isConfigured = true;
            return;
        }
        throw new InvalidOperationException($"Unable to load '{UnityConfigSection}' section.");
    }

    /// <summary>
    /// These are instance methods, yet they all use the one static container. For the default
    /// registrations, Unity's default transient lifetime gives a new client on each call.
    /// </summary>
    public IProjectClient CreateProjectClient()
    {
        CheckConfiguration();
        return _container.Resolve<IProjectClient>();
    }

    public IModelClient CreateModelClient()
    {
        CheckConfiguration();
        return _container.Resolve<IModelClient>();
    }

    public IUserClient CreateUserClient()
    {
        CheckConfiguration();
        return _container.Resolve<IUserClient>();
    }

    /// <summary>
    /// Registers the three built-in client types only if nothing was configured before. Setting the
    /// flag here means a later Configure call throws.
    /// </summary>
    private static void CheckConfiguration()
    {
        if (!_isConfigured)
        {
            _container.RegisterType<IModelClient, ModelServiceClient>();
            _container.RegisterType<IProjectClient, ProjectServiceClient>();
            _container.RegisterType<IUserClient, UserServiceClient>();
            _isConfigured = true;
        }
    }
}
