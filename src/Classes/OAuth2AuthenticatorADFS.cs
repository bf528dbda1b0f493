/*
 * Extends the Xamarin.Auth OAuth2 sign-in for the company identity provider. The first request URL
 * gets an extra wauth parameter holding the action passed to the constructor. When the redirect
 * page loads, an access_token in its query string is HTML-decoded, Base64-decoded, decrypted with
 * a certificate and added to the fragment, which is then handed to the base class.
 */
using System;
using System.Collections.Generic;
using MobileTime_vNext.Security;
using MobileTime_vNext.ViewModels;
using System.Web;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace MobileTime_vNext.Classes
{
    public class OAuth2AuthenticatorADFS : OAuth2Authenticator
    {
        private string clientId;
        private string clientSecret;
        private string scope;
        private string _action;

        private Uri redirectUrl;

        public OAuth2AuthenticatorADFS(
string clientId, string action,
string scope,
Uri authorizeUrl,
Uri redirectUrl,
GetUsernameAsyncFunc getUsernameAsync = null,
bool isUsingNativeUI = false)
            : base(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI)
        {
            // Lets the user back out of the login page.
            AllowCancel = true;
            _action = action;
        }

        public override Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            // The base URL is awaited synchronously through Result and the action is appended as
            // it is. Because it is joined with '&', the base URL must already carry a query, e.g.
            // ...?client_id=x becomes ...?client_id=x&wauth=<action>.
            return Task.FromResult(new Uri(base.GetInitialUrlAsync(custom_query_parameters).Result?.ToString() + "&wauth=" + _action));

        }
        public override  void  OnPageLoading(Uri url)
        {
            base.OnPageLoading(url);
        }

        protected override void OnRedirectPageLoaded(
Uri url,
IDictionary<string, string> query,
IDictionary<string, string> fragment)
        {

            string encryptedToken;
            // TryGetValue leaves the variable null when the query has no access_token, and that
            // skips decryption.
            query.TryGetValue("access_token", out encryptedToken);

            if (encryptedToken != null)
            {
                string base64Token = HttpUtility.HtmlDecode(encryptedToken);
                //decrypt string here

                var RSACert = SecurityTokenService.GetCertificate("evrafen.com.pfx");
                // The token must be Base64: Convert.FromBase64String throws a FormatException on
                // anything else. SecurityTokenService then decrypts the bytes with the
                // certificate.
                byte[] bytes = SecurityTokenService.DecryptDataOaepSha1(RSACert, Convert.FromBase64String(base64Token));
                // Encoding.Default turns the decrypted bytes back into the token string.
                string decrypted = System.Text.Encoding.Default.GetString(bytes);

                fragment.Add("access_token", decrypted);
            }


            // Runs after the token is placed in the fragment, so the base class finishes sign-in
            // with the decrypted value.
            base.OnRedirectPageLoaded(url, query, fragment);
        }

        public override void OnRetrievedAccountProperties(IDictionary<string, string> accountProperties)
        {
            base.OnRetrievedAccountProperties(accountProperties);

        }

        public override void OnPageLoaded(Uri url)
        {
            base.OnPageLoaded(url);
            
        }


    }
}
