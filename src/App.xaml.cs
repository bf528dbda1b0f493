/*
 * Starts the app: the constructor registers the data stores with DependencyService, restores a
 * saved login into the static session fields, and uses the result to pick the first page. With a
 * restored login it also subscribes to connectivity changes, asks for location permission, starts
 * position updates and the ten-second status timer, and takes a one-off position fix. The static
 * fields are app-wide session state that other code reads and writes. ResetGlobalVariables returns
 * them to empty values and runs both before credentials are restored and when location permission
 * is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.Services;
using MobileTime_vNext.ViewModels;
using MobileTime_vNext.Views;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static string OLDSERVERPATH = "https://www.legacy-services.example/WebServices/legacy/dbfunctionsv2.asmx/";
        public static string VNEXTSERVERPATH = "https://vnext-services.vendor.example/";
        public static string VNEXTSTSSERVERPATH = "https://sts.vendor.example";
        public static string WHENTOCHATSERVERPATH = "https://www.chat-services.example/webservices/legacy/ServicesV1.asmx/";

        public static string APPGUID = "YOUR-APP-GUID";
        public static string APPNAME = "MobileTime";

        public static string WhenToChatAuth = "YOUR_WHENTOCHAT_AUTH";
        /// <summary>
        /// Last known device position, replaced by each listener update and by the one-off fix, and
        /// reset to an all-zero position by ResetGlobalVariables.
        /// </summary>
        public static Position CurrentPosition { get; set; } = new Position();

        /// <summary>
        /// Status sync timer shared by StartSyncTimer and the connectivity handler. It is disposed
        /// when the device goes offline and disposed and replaced with a new instance when it
        /// reconnects, so the field holds the one running timer.
        /// </summary>
        public static System.Threading.Timer t;
        public static string UID;
        public static string USERLOCATION;
        public string Logger = "MobileTime.App";

        private static IDictionary<string, string> _APPCLAIMS;
        /// <summary>
        /// Filled from the secure store entry named APPNAME plus "_Claims" once a login is
        /// restored, and replaced with an empty dictionary by ResetGlobalVariables.
        /// </summary>
        public static IDictionary<string, string> APPCLAIMS
        {
            get => _APPCLAIMS;
            set => _APPCLAIMS = value;
        }
        private static Dictionary<string, string> _ClientIDs;
        public static Dictionary<string, string> ClientIDs
        {
            get => _ClientIDs;
            set => _ClientIDs = value;
        }

        private static string _AuthHeader;
        public static string AuthHeader
        {
            get => _AuthHeader;
            set => _AuthHeader = value;
        }
        private static string _AuthToken = "";
        /// <summary>
        /// Starts as an empty string, is set from the stored token on restore, and goes back to
        /// empty on reset.
        /// </summary>
        public static string AuthToken
        {
            get => _AuthToken;
            set => _AuthToken = value;
        }
        private static string _UserName;
        public static string UserName
        {
            get => _UserName;
            set => _UserName = value;
        }
        private static int _AppSource;
        public static int AppSource
        {
            get => _AppSource;
            set => _AppSource = value;
        }

    /// <summary>
    /// Property to notify backend code how long they've been punched in
    /// </summary>
    public static int _PunchedInMinutes;
        public static int PunchedInMinutes
        {
            get => _PunchedInMinutes;
            set => _PunchedInMinutes = value;
        }
        private static int _CurrentStatus;
        /// <summary>
        /// Holds a Status enum value as an int: Available while the sync timer runs, and Offline
        /// after a reset or loss of connectivity.
        /// </summary>
        public static int CurrentStatus
        {
            get => _CurrentStatus;
            set => _CurrentStatus = value;
        }

        private static Contact _LogedInContact;
        public static Contact LogedInContact
        {
            get => _LogedInContact;
            set => _LogedInContact = value;
        }

        /// <summary>
        /// Property to notify code they need to update their display based on current status
        /// </summary>
        public static bool _ContactNeedsRefreshing;
        public static bool ContactNeedsRefreshing
        {
            get=>_ContactNeedsRefreshing;
            set=>_ContactNeedsRefreshing=value;
        }

        private static int _TaskID;
        /// <summary>
        /// ResetGlobalVariables sets this to -1 as its cleared value.
        /// </summary>
        public static int TaskID
        {
            get => _TaskID;
            set => _TaskID = value;
        }
        private static string _TaskCustomer;
        public static string TaskCustomer
        {
            get => _TaskCustomer;
            set => _TaskCustomer = value;
        }
        private static string _TaskDescription;
        public static string TaskDescription
        {
            get => _TaskDescription;
            set => _TaskDescription = value;
        }
        private static DateTime? _TaskPunchInDateTime;
        public static DateTime? TaskPunchInDateTime
        {
            get => _TaskPunchInDateTime;
            set => _TaskPunchInDateTime = value;
        }
        private static DateTime? _StatusDateTime;
        public static DateTime? StatusDateTime
        {
            get => _StatusDateTime;
            set => _StatusDateTime = value;
        }

        private static bool _VerboseLogging;
        public static bool VerboseLogging
        {
            get => _VerboseLogging;
            set => _VerboseLogging = value;
        }

        /// <summary>
        /// Timecard weekly hours worked
        /// </summary>
        private static decimal _WeeklyHoursWorked;
        public static decimal WeeklyHoursWorked
        {
            get => _WeeklyHoursWorked;
            set => _WeeklyHoursWorked = value;
        }

        public App()
        {
            InitializeComponent();

            // Setup relevant datastores
            DependencyService.Register<VehicleStore>();
            DependencyService.Register<LoggingStore>();
            DependencyService.Register<CustomerStore>();
            DependencyService.Register<ClockStore>();
            DependencyService.Register<JobStore>();
            DependencyService.Register<ProjectStore>();
            DependencyService.Register<SecurityStore>();
            DependencyService.Register<TokenStore>();
            DependencyService.Register<WhenToChatStore>();
            DependencyService.Register<UserStatusStore>();
            DependencyService.Register<UserTaskStore>();
            DependencyService.Register<VendorStore>();
            DependencyService.Register<ExpenseStore>();
            DependencyService.Register<AssetStore>();

            // Created before credentials are restored because ResetGlobalVariables, called from
            // GetStoredCredentials, writes this object's Status.
            LogedInContact = new Contact();
            var isAuth = false;
            // Runs on a pool thread and is waited on, so the constructor blocks until isAuth is
            // known before a page is chosen.
            Task.Run(async () => 
            { 
                isAuth = await GetStoredCredentials().ConfigureAwait(true); 
            }).Wait();

            if (isAuth==false)
            {
                var lvm = new LoginViewModel(new PageService());
                MainPage = new LoginView(lvm);
            }
            else
            {
                // Only a restored session watches connectivity; the handler pauses or restarts the
                // sync timer.
                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

                var LocationEnabled = false;
                Task.Run(async () =>
                {
                    LocationEnabled = await CheckLocationPermission();
                }).Wait();

                if (LocationEnabled) 
                {
                    var locator = CrossGeolocator.Current;
                    // The listener reports at most every five minutes and only after the device
                    // has moved at least 50 metres. Each update reaches CurrentPosition through
                    // Location_PositionChanged.
                    locator.StartListeningAsync(TimeSpan.FromMinutes(5), 50);
                    locator.PositionChanged += Location_PositionChanged;
                }

                StartSyncTimer();

                var locationAccess = false;
                Task.Run(async () =>
                {
                    locationAccess = await CheckLocationPermission();
                }).Wait();

                // The one-off fix is not awaited, so MainPage is shown before CurrentPosition
                // holds a real reading.
                if (locationAccess)
                    Task.Run(async () => { await GetCurrentPosition(); });

                MainPage = new MainPage();
            }
        }

        /// <summary>
        /// Marks the user Available and starts a timer that first fires after 10 seconds and then
        /// every 10 seconds. Each tick calls the checker's CheckStatus with the AutoResetEvent as
        /// its state.
        /// </summary>
        public static void StartSyncTimer() 
        {
            CurrentStatus = (int)Status.Available;
            var checker = new StatusChecker(10);
            var autoEvent = new AutoResetEvent(true);

            t = new System.Threading.Timer(checker.CheckStatus, autoEvent, 10000, 10000);
        }

        private void Location_PositionChanged(object sender, PositionEventArgs e)
        {
            CurrentPosition = e.Position;
        }

        /// <summary>
        /// Runs on every connectivity change. Going offline disposes the current timer and sets
        /// status to Offline. Coming back disposes it too, sets Available and creates a fresh timer
        /// with the same 10-second due time and period. In both cases UpdateCurrentStatus pushes the new status to
        /// the Home tab's DashboardViewModel.
        /// </summary>
        void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (t != null)
                t.Dispose();
            if (e.IsConnected == false)
            {
                CurrentStatus = (int)Status.Offline;
            }
            else
            {
                CurrentStatus = (int)Status.Available;
                var checker = new StatusChecker(10);
                var autoEvent = new AutoResetEvent(true);

                t = new System.Threading.Timer(checker.CheckStatus, autoEvent, 10000, 10000);
            }

            var dvm = (((MainPage as TabbedPage)?.Children[0] as NavigationPage)?.RootPage as DashboardView)?.ViewModel;
            dvm?.UpdateCurrentStatus();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Returns true only when location permission is already granted and the secure store holds
        /// at least one entry under APPNAME. Any missing key leaves token, username or location
        /// null. Any exception, such as a verbose value that Convert.ToBoolean cannot parse or a
        /// failure in GetAuthHeader, is logged and makes the result false.
        /// </summary>
        async Task<bool> GetStoredCredentials()
        {
            var SecurityStore = DependencyService.Get<ISecurityStore>();
            var TokenStore = DependencyService.Get<ITokenStore>();
            bool IsAuthenticated = false;

            try
            {
                // Session state is cleared first so a failed or partial restore leaves fresh
                // values instead of leftovers.
                ResetGlobalVariables();

                // Without location permission the login screen is set here. The constructor sets
                // it again because the result stays false.
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                {
                    var lvm = new LoginViewModel(new PageService());
                    MainPage = new LoginView(lvm);
                }
                else
                {
                    var credentials = SecurityStore.GetCredentials(APPNAME);
                    if (credentials.Count() > 0)
                    {
                        var token = "";
                        var username = "";
                        var storedLocation = "";
                        var loggingData = "";
                        credentials.TryGetValue("token", out token);
                        credentials.TryGetValue("username", out username);
                        credentials.TryGetValue("IxLocation", out storedLocation);

                        // Logging settings are kept in a separate store entry. A missing verbose
                        // key gives null, which Convert.ToBoolean turns into false.
                        var loggingCredentials = SecurityStore.GetCredentials(APPNAME + "_Logging");
                        if(loggingCredentials.Count() > 0) 
                        {
                            loggingCredentials.TryGetValue("verbose", out loggingData);
                            VerboseLogging = Convert.ToBoolean(loggingData);
                        }

                        AuthToken = token;
                        UserName = username;
                        USERLOCATION = storedLocation;
                        IsAuthenticated = true;

                        // The header is built from the restored username, APPGUID and stored
                        // location, so those assignments must come first.
                        AuthHeader = await TokenStore.GetAuthHeader(username, APPGUID, USERLOCATION);
                        APPCLAIMS = SecurityStore.GetCredentials(APPNAME + "_Claims");
                    }
                    else
                        IsAuthenticated = false;
                }
            }
            catch (Exception ex)
            {
                await DependencyService.Get<ILoggingStore>().WriteErrorAsync("High", Logger, "GetStoredCredentials", ex.Message);
                IsAuthenticated = false;
            }
            return IsAuthenticated;
        }

        /// <summary>
        /// Returns every session field to its empty value. CurrentStatus becomes Offline while the
        /// contact's Status string becomes Available. LogedInContact must already exist when this
        /// runs, or the last line throws.
        /// </summary>
        public static void ResetGlobalVariables()
        {
            CurrentPosition = new Position(){ Accuracy=0,Altitude=0,AltitudeAccuracy=0,Heading=0,Latitude=0,Longitude=0,Speed=0,Timestamp=DateTimeOffset.Now };
            ClientIDs = new Dictionary<string, string>();
            TaskID = -1;
            TaskCustomer = "";
            TaskDescription = "";
            TaskPunchInDateTime = null;
            APPCLAIMS = new Dictionary<string, string>();
            StatusDateTime = null;
            CurrentStatus = (int)Status.Offline;
            AuthToken = "";
            UserName = "";
            ContactNeedsRefreshing = true;
            LogedInContact.Status = Status.Available.ToString();
    }

        /// <summary>
        /// Asks for a single fix with 50-metre desired accuracy and a 10-second timeout. On any
        /// failure, including a timeout, CurrentPosition keeps its previous value.
        /// </summary>
        async Task GetCurrentPosition() 
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                CurrentPosition = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
            }
            catch(Exception) 
            {
            }
        }

        /// <summary>
        /// Requests the permission only if it is not already granted. Granted returns true. Unknown
        /// returns false and leaves state alone. Any other result, such as Denied, also returns
        /// false but first clears the session through ResetGlobalVariables.
        /// </summary>
        async Task<bool> CheckLocationPermission() 
        {
            var isGranted = false;
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if(status != PermissionStatus.Granted) 
            {
                await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location);
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                // The request result is read back for the location permission alone, replacing the
                // earlier status before it is tested.
                status = results[Permission.Location];
            }

            if (status == PermissionStatus.Granted)
            {
                isGranted = true;
            }
            else if (status != PermissionStatus.Unknown)
            {
                ResetGlobalVariables();
                isGranted = false;
            }

            return isGranted;
        }
    }
}
