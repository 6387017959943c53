using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// Consumer key and secret are not available, and signing URL is from the external caller. 
    /// </summary>
    public class ExternalCredentials : A360Credentials
    {
        public ExternalCredentials(SignUrlDelegate signUrlHandler)
        {
            // The delegate is required because SignRequest calls it without a null check.
            Guard.IsNull(signUrlHandler, "signUrlhanlder");
            this.SignUrlHandler = signUrlHandler;
        }

        /// <summary>
        /// The signing function.
        /// </summary>
        public SignUrlDelegate SignUrlHandler { get; private set; }

        public override FixedCredentials GetFixedCredentials()
        {
            // Callers must handle null, because no consumer key or secret is held when signing is
            // delegated to an outside signer.
            return null;
        }

        public override string SignRequest(System.Uri url, string method)
        {
            // The URL and method are passed through unchecked, so the outside signer must validate
            // them itself.
            return this.SignUrlHandler(url, method);
        }
    }
}
