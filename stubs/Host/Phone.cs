/*
 * Stand-in for the phone itself: applies the device settings (server address, position, location
 * permission, photo file), points the app's four server paths at the server stand-in, starts the
 * real App, and plays the sign-in web view: it fetches the company sign-in page, posts the user's
 * credentials and hands the redirect to the app's authenticator.
 */
using System.Net;
using System.Text.RegularExpressions;
using MobileTime_vNext.Classes;
using MobileTime_vNext.Views;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileTime_vNext.StandIn
{
    public class PhoneSettings
    {
        public string ServerUrl { get; set; } = "http://127.0.0.1:5080";
        public double Latitude { get; set; } = 40.7128;
        public double Longitude { get; set; } = -74.0060;
        public string LocationPermission { get; set; } = "Granted";
        public string PhotoFile { get; set; }
        public string ClientId { get; set; } = "MobileTime";
        public string RedirectUrl { get; set; } = "https://mobiletime.example/signin-complete";
    }

    public class Phone : IDisposable
    {
        public MainLoop Loop { get; } = new MainLoop();
        public HostPlatformServices Platform { get; }
        public Screen Screen { get; }
        public PhoneSettings Settings { get; }
        public App App { get; }
        public bool Quit { get; set; }

        public Phone(PhoneSettings settings)
        {
            Settings = settings;
            NetworkProxy ??= HttpClient.DefaultProxy;
            Pending.Watch();
            Loop.Attach();
            Platform = new HostPlatformServices(Loop);
            Screen = new Screen(this);
            Device.PlatformServices = Platform;
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Screen.Alerts.Add(alert));

            App.OLDSERVERPATH = settings.ServerUrl + "/legacy/dbfunctionsv2.asmx/";
            App.VNEXTSERVERPATH = settings.ServerUrl + "/vnext/";
            App.VNEXTSTSSERVERPATH = settings.ServerUrl + "/sts";
            App.WHENTOCHATSERVERPATH = settings.ServerUrl + "/chat/ServicesV1.asmx/";
            CrossPermissions.Current.LocationStatus = Enum.Parse<PermissionStatus>(settings.LocationPermission, true);
            CrossGeolocator.Current.SetPosition(settings.Latitude, settings.Longitude);
            CrossMedia.Current.PhotoFile = string.IsNullOrEmpty(settings.PhotoFile) ? null : Path.GetFullPath(settings.PhotoFile);

            App = new App();
        }

        /// <summary>Runs one typed command, then the app's work (and the screen's, such as loading a picture) until it goes quiet, and answers the screen.</summary>
        public string Do(string command)
        {
            Screen.Render();
            Loop.Invoke(() => Screen.Execute(command));
            Loop.RunUntilQuiet();
            Screen.Render();
            Loop.RunUntilQuiet();
            return Screen.Render();
        }

        /// <summary>Runs the app's work until the screen shows text, or the time is up; answers the screen.</summary>
        public string WaitFor(string text, int timeoutMs = 15000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            string shown;
            while (!(shown = Screen.Render()).Contains(text) && DateTime.Now < until)
                Loop.RunOne(100);
            return shown;
        }

        /// <summary>The sign-in web view: company sign-in page, credentials posted, redirect handed to the authenticator.</summary>
        public async void SignIn(string user, string password)
        {
            var login = (Application.Current.MainPage as NavigationPage)?.CurrentPage as LoginView ?? Application.Current.MainPage as LoginView;
            if (login == null)
            {
                Screen.Note("The sign-in page is not showing.");
                return;
            }
            var authenticator = new OAuth2AuthenticatorADFS(Settings.ClientId, "urn:oasis:names:tc:SAML:1.0:am:password", "openid",
                new Uri(App.VNEXTSTSSERVERPATH + "/adfs/oauth2/authorize"), new Uri(Settings.RedirectUrl));
            AuthenticationState.Authenticator = authenticator;
            authenticator.Completed += (sender, e) =>
            {
                if (!e.IsAuthenticated)
                    Screen.Note("Sign-in refused.");
                login.OnAuthenticationCompleted(e.IsAuthenticated, e.IsAuthenticated ? e.Account.Properties["access_token"] : null);
            };
            using var web = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var page = await authenticator.GetInitialUrlAsync();
            authenticator.OnPageLoading(page);
            var form = await web.GetStringAsync(page);
            authenticator.OnPageLoaded(page);
            var fields = Regex.Matches(form, "<input[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            fields["username"] = user ?? "";
            fields["password"] = password ?? "";
            using var reply = await web.PostAsync(page, new FormUrlEncodedContent(fields));
            if (reply.Headers.Location == null)
            {
                Screen.Note("The sign-in page answered " + (int)reply.StatusCode + ".");
                return;
            }
            authenticator.OnPageLoading(reply.Headers.Location);
        }

        static IWebProxy NetworkProxy;

        /// <summary>Turns the phone's network off (every request the app sends is refused) or on, and tells the app.</summary>
        public void SetNetwork(bool on)
        {
            HttpClient.DefaultProxy = on ? NetworkProxy : new WebProxy("http://127.0.0.1:9");
            CrossConnectivity.Current.SetConnected(on);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            HttpClient.DefaultProxy = NetworkProxy;
        }
    }
}
