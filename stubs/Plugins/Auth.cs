/*
 * Stand-in for the Xamarin.Auth package (not served here): the OAuth 2 implicit grant that the
 * app's OAuth2AuthenticatorADFS extends. The initial URL asks the authorize endpoint for a token;
 * the web view (the host) reports each page it loads, and a page at the redirect URL is split into
 * query and fragment: an access_token in the fragment completes the sign-in, an error ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public class OAuth2Authenticator
    {
        readonly string clientId;
        readonly string scope;
        readonly Uri authorizeUrl;
        readonly Uri redirectUrl;
        readonly GetUsernameAsyncFunc getUsernameAsync;
        readonly string requestState = Guid.NewGuid().ToString("N");
        bool finished;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
            this.getUsernameAsync = getUsernameAsync;
            IsUsingNativeUI = isUsingNativeUI;
        }

        public bool AllowCancel { get; set; }
        public bool IsUsingNativeUI { get; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public virtual Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            var parameters = new Dictionary<string, string>
            {
                ["client_id"] = clientId,
                ["redirect_uri"] = redirectUrl.AbsoluteUri,
                ["response_type"] = "token",
                ["scope"] = scope,
                ["state"] = requestState,
            };
            foreach (var custom in custom_query_parameters ?? new Dictionary<string, string>())
                parameters[custom.Key] = custom.Value;
            var query = string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return Task.FromResult(new Uri(authorizeUrl.AbsoluteUri + "?" + query));
        }

        /// <summary>A web view is about to load url: the redirect is caught here, before it loads.</summary>
        public virtual void OnPageLoading(Uri url)
        {
            if (!finished && url.AbsoluteUri.StartsWith(redirectUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                finished = true;
                OnRedirectPageLoaded(url, Split(url.Query), Split(url.Fragment));
            }
        }

        public virtual void OnPageLoaded(Uri url)
        {
            OnPageLoading(url);
        }

        protected virtual void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            string state;
            var stateSent = fragment.TryGetValue("state", out state) || query.TryGetValue("state", out state);
            // A state that doesn't match, or a reply without an access_token such as an error
            // reply, ends here in Completed with no account. Xamarin.Auth reports those cases
            // through its Error event instead, and this stub has no such event.
            if (fragment.ContainsKey("access_token") && (!stateSent || state == requestState))
                OnRetrievedAccountProperties(fragment);
            else
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        public virtual void OnRetrievedAccountProperties(IDictionary<string, string> accountProperties)
        {
            var account = new Account();
            foreach (var property in accountProperties)
                account.Properties[property.Key] = property.Value;
            if (getUsernameAsync != null)
                account.Username = getUsernameAsync(accountProperties).Result;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        static IDictionary<string, string> Split(string part)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in part.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(at < 0 ? pair : pair.Substring(0, at));
                values[key] = at < 0 ? "" : Uri.UnescapeDataString(pair.Substring(at + 1).Replace('+', ' '));
            }
            return values;
        }
    }
}
