using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    ///     A web service client.
    /// </summary>
    public interface IWebServiceClient
    {
    }

    /// <summary>
    ///     Gives the credentials a client signs its requests with.
    /// </summary>
    public interface IWebServiceCredentials
    {
        FixedCredentials GetFixedCredentials();
    }

    /// <summary>
    ///     Gives the token and token secret of the current user.
    /// </summary>
    public interface ICredentialInformation
    {
        string GetToken();

        string GetTokenSecret();
    }

    /// <summary>
    ///     Signs a request before it is sent, usually by setting its Authorization header.
    /// </summary>
    public interface IWebServiceRequestSigner
    {
        Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials);
    }

    /// <summary>
    ///     Turns one form of a message into another.
    /// </summary>
    public interface IMarshaller<TInput, TOutput>
    {
        Task<TOutput> MarshalAsync(TInput input);
    }
}
