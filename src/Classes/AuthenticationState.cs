/*
 * Holds one OAuth2 authenticator in a static field, so every page reaches the same sign-in flow.
 */
using Xamarin.Auth;

namespace MobileTime_vNext.Classes
{
    public class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
