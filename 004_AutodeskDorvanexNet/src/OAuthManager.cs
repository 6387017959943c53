namespace Autodesk.Dorvanex.Net
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.Http;
  using System.Net.Http.Formatting;
  using System.Net.Http.Headers;
  using System.Threading.Tasks;
  using Autodesk.Dorvanex.Net.Http;

  /// <summary>
  /// Manages authentication including oAuth signature generation and access token retrieval.
  /// </summary>
  public class OAuthManager
  {
    /// <summary>
    /// A constant used to lookup authentication_host when passed in via constructor.
    /// </summary>
    public const string AuthHost = "authentication_host";

    /// <summary>
    /// A constant used to lookup client_id when passed in via constructor.
    /// </summary>
    public const string ClientId = "client_id";

    /// <summary>
    /// A constant used to lookup client_secret when passed in via constructor.
    /// </summary>
    public const string ClientSecret = "client_secret";

    /// <summary>
    /// A constant used to lookup a "OAuth" Authentication Scheme.
    /// </summary>
    public const string SchemeOAuth = "OAuth";

    /// <summary>
    /// The prefix of a secure Uri.
    /// </summary>
    private const string HttpsPrefix = "https://";

    /// <summary>
    /// A field holding the 1-Legged oAUth consumer_key used for authentication.
    /// </summary>
    private string _consumerKey = string.Empty;

    /// <summary>
    /// A field holding the 1-Legged oAUth consumer_secret used for authentication.
    /// </summary>
    private string _consumerSecret = string.Empty;

    /// <summary>
    /// A field holding the authentication host name.
    /// </summary>
    private string _authHost = string.Empty;

    /// <summary>
    /// A field holding the 2-Legged OAuth client_id used for authentication.
    /// </summary>
    private string _clientId = string.Empty;

    /// <summary>
    /// A field holding the 2_Legged OAuth client_secret used for authentication.
    /// </summary>
    private string _clientSecret = string.Empty;

    /// <summary>
    /// A field holding the oauth_token used for authentication.
    /// </summary>
    private string _token = string.Empty;

    /// <summary>
    /// A field holding the oauth_token_secret used for authentication.
    /// </summary>
    private string _tokenSecret = string.Empty;

    /// <summary>
    /// A field holding custom oAuth parameters for when no Uri instance is available.
    /// </summary>
    private Dictionary<string, string> _oauthParameters = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="OAuthManager" /> class.
    /// </summary>
    public OAuthManager()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OAuthManager"/> class.
    /// </summary>
    /// <param name="authHost">Name of the host.</param>
    /// <param name="clientId">The client identifier.</param>
    /// <param name="clientSecret">The client secret.</param>
    public OAuthManager(string authHost, string clientId, string clientSecret)
    {
      Guard.IsNullOrWhiteSpace(authHost, "authHost");
      Guard.IsNullOrWhiteSpace(clientId, "clientId");
      Guard.IsNullOrWhiteSpace(clientSecret, "clientSecret");

      _authHost = authHost;
      _clientId = clientId;
      _clientSecret = clientSecret;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OAuthManager"/> class.
    /// </summary>
    /// <param name="consumerKey">The consumer key.</param>
    /// <param name="consumerSecret">The consumer secret.</param>
    public OAuthManager(string consumerKey, string consumerSecret)
      : this()
    {
      Guard.IsNullOrWhiteSpace(consumerKey, "consumerKey");
      Guard.IsNullOrWhiteSpace(consumerSecret, "consumerSecret");

      _consumerKey = consumerKey;
      _consumerSecret = consumerSecret;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OAuthManager"/> class.
    /// </summary>
    /// <param name="consumerKey">The consumer key.</param>
    /// <param name="consumerSecret">The consumer secret.</param>
    /// <param name="token">The token.</param>
    /// <param name="tokenSecret">The token secret.</param>
    public OAuthManager(string consumerKey, string consumerSecret, string token, string tokenSecret)
      : this(consumerKey, consumerSecret)
    {
      _token = token ?? string.Empty;
      _tokenSecret = tokenSecret ?? string.Empty;
    }

    /// <summary>
    /// Creates an AuthenticationHeaderValue that is useful for adding to the Authorization header of a request.
    /// </summary>
    /// <param name="method">The HTTP method (GET, POST, etc).</param>
    /// <param name="uri">The Uri for which to generate the AuthenticationHeaderValue.</param>
    /// <returns>The AuthenticationHeaderValue that you can plug into the Request.Headers.Authentication property.</returns>
    public AuthenticationHeaderValue GenerateAuthorizationHeader(HttpMethod method, Uri uri)
    {
      return GenerateAuthorizationHeader(method, uri, string.Empty);
    }

    /// <summary>
    /// Creates an AuthenticationHeaderValue that is useful for adding to the Authorization header of a request.
    /// </summary>
    /// <param name="method">The HTTP method (GET, POST, etc).</param>
    /// <param name="uri">The Uri for which to generate the AuthenticationHeaderValue.</param>
    /// <param name="parameters">The query parameters.</param>
    /// <returns>The AuthenticationHeaderValue that you can plug into the Request.Headers.Authentication property.</returns>
    public AuthenticationHeaderValue GenerateAuthorizationHeader(
      HttpMethod method,
      Uri uri,
      string parameters)
    {
      return GenerateAuthorizationHeader(method, uri, UriStringBuilder.ParseQuery(parameters));
    }

    /// <summary>
    /// Creates an AuthenticationHeaderValue that is useful for adding to the Authorization header of a request.
    /// </summary>
    /// <param name="method">The HTTP method (GET, POST, etc).</param>
    /// <param name="uri">The Uri for which to generate the AuthenticationHeaderValue.</param>
    /// <param name="parameters">The query parameters.</param>
    /// <returns>The AuthenticationHeaderValue that you can plug into the Request.Headers.Authentication property.</returns>
    public AuthenticationHeaderValue GenerateAuthorizationHeader(
      HttpMethod method,
      Uri uri,
      IDictionary<string, string> parameters)
    {
      Guard.IsNull(method, "http method");
      Guard.IsNull(uri, "uri");
      Guard.IsNull(parameters, "parameters");

      var context = new OAuth10aContext()
      {
        ConsumerKey = _consumerKey,
        ConsumerSecret = _consumerSecret,
        Method = method,
        RequestUri = uri,
        Token = _token,
        TokenSecret = _tokenSecret,
      };

      foreach (var keyPair in parameters)
      {
        context.Parameters[keyPair.Key] = keyPair.Value;
      }

      string normalizedUri;
      string normalizedParameters;

      var signatureProvider = new OAuth10aSignature();

      var signature = signatureProvider.GenerateSignature(
        context,
        out normalizedUri,
        out normalizedParameters);

      var encoded = EncodeRequestParameters(signature, normalizedParameters);

      return new AuthenticationHeaderValue(SchemeOAuth, encoded);
    }

    /// <summary>
    /// Encodes the oath parameters of the request, including signature for request.
    /// </summary>
    /// <param name="signature">The signature.</param>
    /// <param name="normalizedParameters">The normalized parameters.</param>
    /// <returns>The encoded parameters.</returns>
    private string EncodeRequestParameters(string signature, string normalizedParameters)
    {
      var parameters = UriStringBuilder.ParseQuery(normalizedParameters);
      parameters["oauth_signature"] = OAuth10aSignature.UrlEncode(signature);

      var oauthParameters = from x in parameters
                            where x.Key.StartsWith("oauth_") && !x.Key.EndsWith("secret")
                            orderby x.Key
                            select string.Format("{0}=\"{1}\"", x.Key, x.Value);

      return string.Join(",", oauthParameters);
    }

    /// <summary>
    /// Returns a secure Uri for the given hostname.
    /// </summary>
    /// <param name="host">The host name.</param>
    /// <returns>The secure Uri.</returns>
    private Uri GetSecureUri(string host)
    {
      Guard.IsNullOrWhiteSpace(host, "host");

      if (host.StartsWith(HttpsPrefix, StringComparison.InvariantCultureIgnoreCase))
      {
        return new Uri(host);
      }

      return new Uri(HttpsPrefix + host);
    }

    /// <summary>
    /// Gets the OAuth2 access token async.
    /// </summary>
    /// <returns>A Task{TokenResponse}.</returns>
    public async Task<TokenResponse> GetOAuth2AccessToken()
    {
      // Validate prerequisites.
      Guard.IsNullOrWhiteSpace(_authHost, AuthHost);
      Guard.IsNullOrWhiteSpace(_clientId, ClientId);
      Guard.IsNullOrWhiteSpace(_clientSecret, ClientSecret);

      TokenResponse token;

      using (var client = new HttpClient())
      {
        client.BaseAddress = GetSecureUri(_authHost);

        var parameters = new[]
        {
          new KeyValuePair<string, string>(ClientId, _clientId),
          new KeyValuePair<string, string>(ClientSecret, _clientSecret),
          new KeyValuePair<string, string>("grant_type", "client_credentials"),
        };

        var content = new FormUrlEncodedContent(parameters);
        var responseMessage = await client.PostAsync("authentication/v1/authenticate", content).ConfigureAwait(false);
        token = await ExtractTokenResponse(responseMessage).ConfigureAwait(false);
      }

      return token;
    }

    /// <summary>
    /// Exchanges a oAuth1.0 access token for an OAuth2 access token.
    /// </summary>
    /// <param name="oauth1Token">The oauth1 access token.</param>
    /// <param name="oauth1Secret">The oauth1 access token secret.</param>
    /// <returns>A Task{TokenResponse}.</returns>
    public async Task<TokenResponse> ExchangeToken(string oauth1Token, string oauth1Secret)
    {
      Guard.IsNullOrWhiteSpace(_authHost, AuthHost);
      Guard.IsNullOrWhiteSpace(_clientId, ClientId);
      Guard.IsNullOrWhiteSpace(_clientSecret, ClientSecret);

      Guard.IsNullOrWhiteSpace(oauth1Token, "oauth1Token");
      Guard.IsNullOrWhiteSpace(oauth1Secret, "oauth1Secret");

      TokenResponse token;

      using (var client = new HttpClient())
      {
        client.BaseAddress = GetSecureUri(_authHost);

        var parameters = new[]
        {
          new KeyValuePair<string, string>("oauth1_token", oauth1Token),
          new KeyValuePair<string, string>("oauth1_secret", oauth1Secret),
          new KeyValuePair<string, string>(ClientId, _clientId),
          new KeyValuePair<string, string>(ClientSecret, _clientSecret),
        };

        var content = new FormUrlEncodedContent(parameters);
        var responseMessage = await client.PostAsync("authentication/v1/exchange", content).ConfigureAwait(false);
        token = await ExtractTokenResponse(responseMessage).ConfigureAwait(false);
      }

      return token;
    }

    /// <summary>
    /// Extracts the TokenResponse from an token response message.
    /// </summary>
    /// <param name="responseMessage">The response message.</param>
    /// <returns>A TokenResponse.</returns>
    private async Task<TokenResponse> ExtractTokenResponse(HttpResponseMessage responseMessage)
    {
      TokenResponse token;

      if (responseMessage.StatusCode == HttpStatusCode.OK)
      {
        token = await responseMessage.Content
          .ReadAsAsync<TokenResponse>()
          .ConfigureAwait(false);

        token.StatusCode = responseMessage.StatusCode;
      }
      else
      {
        token = new TokenResponse()
        {
          StatusCode = responseMessage.StatusCode
        };

        token.ErrorResponse = await responseMessage.Content
          .ReadAsAsync<TokenErrorResponse>()
          .ConfigureAwait(false) ?? new TokenErrorResponse();

        if (token.ErrorResponse.ErrorCode == null)
        {
          token.ErrorResponse.DeveloperMessage = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
          token.ErrorResponse.ErrorCode = "UNKNOWN";
        }
      }

      return token;
    }
  }
}
