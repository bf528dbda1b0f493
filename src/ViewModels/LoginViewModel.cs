/*
 * Signs the user in from a single token string holding a user name, a password and a location,
 * then sets up the app's global session state. ProcessLogin posts all its work to the main thread.
 * When the server returns a token, it stores credentials, logging settings and claims through
 * SecurityStore, fills in App's auth header and claims, and starts the sync timer. It then
 * replaces the main page and finally asks for location permission and starts position tracking.
 * When no token comes back, it logs the failure, raises AuthFailed and puts a fresh login page
 * back. GetCurrentPosition and the PositionChanged handler both write App.CurrentPosition.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using System.Collections.Generic;
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;


namespace MobileTime_vNext.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private User User;

        public event EventHandler AuthFailed;

        private IPageService _pageService;
        public ICommand LoginCommand;
        IGeolocator location;

        string Logger = "MobileTime.ModelViews.LoginViewModel";
        /// <summary>
        /// Reused across logins. Keys are set through the indexer, so a repeat login overwrites
        /// them instead of throwing on duplicates.
        /// </summary>
        Dictionary<string, string> data = new Dictionary<string, string>();


        public LoginViewModel(IPageService pageService)
        {
            _pageService = pageService;

            LoginCommand = new Command<string>(async (string Token) => await ProcessLogin(Token));
        }

        /// <summary>
        /// The returned Task completes as soon as the work is queued, not when login finishes,
        /// because everything runs inside BeginInvokeOnMainThread.
        /// </summary>
        public async Task ProcessLogin(string Token)
        {
            Device.BeginInvokeOnMainThread(async () => {
                App.ResetGlobalVariables();

                // Expects the form 'a','b','c'. Splitting on the three-character separator leaves
                // stray apostrophes only on the outer ends, which Trim removes. For example,
                // 'u','p','1' splits into "'u", "p" and "1'", which trim to u, p and 1. Any other
                // element count does nothing at all, with no alert and no event.
                string[] elements = Token.Split(new string[] { "','" }, StringSplitOptions.None);
                char[] apostropheTrimArray = new char[1] { '\'' };

                if (elements.Length.Equals(3))
                {
                    User = new User()
                    {
                        UserName = elements[0].Trim(apostropheTrimArray),
                        Password = elements[1].Trim(apostropheTrimArray),
                        IxLocation = elements[2].Trim(apostropheTrimArray)
                    };

                    // A null or empty result counts as failed authentication.
                    string authToken = await SecurityStore.GetTokenAsync(User.UserName, User.Password);

                    if (!string.IsNullOrEmpty(authToken))
                    {
                        User.AuthToken = authToken;
                        App.AuthToken = authToken;
                        App.UserName = User.UserName;
                        // Verbose logging is switched off on every successful login, and the same
                        // setting is saved below under the _Logging key.
                        App.VerboseLogging = false;
                        App.USERLOCATION = User.IxLocation;

                        data["token"] = authToken;
                        data["username"] = User.UserName;
                        data["IxLocation"] = User.IxLocation;

                        SecurityStore.SaveCredentials(User.UserName, App.APPNAME, data);

                        Dictionary<string, string> settings = new Dictionary<string, string>();
                        settings.Add("verbose", "false");

                        SecurityStore.SaveCredentials(User.UserName, App.APPNAME + "_Logging", settings);

                        // Reads App.UserName and App.USERLOCATION, so it has to come after the
                        // assignments above.
                        App.AuthHeader = await TokenStore.GetAuthHeader(App.UserName, App.APPGUID, App.USERLOCATION);

                        List<UserClaim> clms = await TokenStore.GetUserClaims(App.APPGUID);

                        var claims = new Dictionary<string, string>();
                        // Stored claims are cleared before the new set is saved. Dictionary.Add
                        // throws if two claims share a Type, which would stop the remaining steps.
                        SecurityStore.ClearCredentials($"{App.APPNAME}_Claims");

                        foreach (UserClaim uc in clms)
                        {
                            claims.Add(uc.Type, uc.Value);
                        }

                        SecurityStore.SaveCredentials(User.UserName, App.APPNAME + "_Claims", claims);
                        // Set before the main page is created below, so views built from it can
                        // already read the claims.
                        App.APPCLAIMS = claims;

                        App.StartSyncTimer();

                        var main = new MainPage();

                        Application.Current.MainPage = main;

                        if (await CheckLocationPermission())
                        {
                            location = CrossGeolocator.Current;
                            location.PositionChanged += Location_PositionChanged;
                            // Updates arrive at most once per five minutes or per 50 metres moved,
                            // and one immediate fix is requested afterwards. Tracking starts only
                            // when permission is granted.
                            await location.StartListeningAsync(TimeSpan.FromMinutes(5), 50);
                            await GetCurrentPosition();
                        }
                    }
                    else
                    {
                        await ActivityLogger.WriteErrorAsync("High",
                                                            Logger,
                                                            "ProcessLogin",
                                                            String.Format("null token returned for user {0}", User.UserName));

                        // AuthFailed fires before the login page is replaced with a new view model
                        // instance, so handlers attached to this instance still see the failure.
                        AuthFailed?.Invoke(this, new EventArgs());

                        var login = new LoginView(new LoginViewModel(_pageService));
                        Application.Current.MainPage = new NavigationPage(login);
                    }
                }
            });
        }

        /// <summary>
        /// Any failure, including the 10-second timeout, is swallowed, and App.CurrentPosition
        /// keeps its previous value.
        /// </summary>
        async Task GetCurrentPosition()
        {
            try
            {
                IGeolocator locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;

                App.CurrentPosition = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
            }
            catch (Exception)
            {
            }
        }

        void Location_PositionChanged(object sender, PositionEventArgs e)
        {
            App.CurrentPosition = e.Position;
        }


        /// <summary>
        /// Requests permission only when it is not already granted. Granted returns true. Any other
        /// status except Unknown also resets App's global variables; Unknown returns false without
        /// a reset.
        /// </summary>
        async Task<bool> CheckLocationPermission()
        {
            bool isGranted = false;
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                {
                    await _pageService.DisplayAlert("Need location", "Gunna need that location", "OK");
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
                status = results[Permission.Location];

            }

            if (status == PermissionStatus.Granted)
            {
                isGranted = true;
            }
            else if (status != PermissionStatus.Unknown)
            {
                App.ResetGlobalVariables();

                isGranted = false;
            }

            return isGranted;
        }
    }
}
