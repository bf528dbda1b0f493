/*
 * A Xamarin.Forms view model for the dashboard screen. It shows the user's time-clock punch state,
 * job punch, mileage and task-search entry points, and chat availability. It mirrors state held on
 * the static App class and keeps it current by listening to StatusChecker events. Each event
 * handler reads App fields and copies them into bindable properties that raise change
 * notifications. Commands either post changes through ClockStore or WhenToChatStore, or push child
 * pages through the injected page service. Status codes 1 and 2 count as punched in, 3 as punched
 * out, and any value of zero or below as unknown.
 */
using MobileTime_vNext.Classes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    /// <summary>
    /// Most bindable properties follow one pattern: set the backing field, then raise
    /// PropertyChanged with the property's name. IsLoading is the one setter that also updates
    /// another property.
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// Page service used for alerts and for pushing child pages. It is passed on to each child
        /// view model created here, except the login page, which gets a new PageService.
        /// </summary>
        private IPageService _pageService;
        /// <summary>
        /// Event handlers are attached before anything else. The SyncCurrentStatus call further
        /// down may then raise UserStatusUpdated and reach UpdateCurrentStatus on this instance.
        /// </summary>
        public DashboardViewModel(IPageService pageService)
        {
            _pageService = pageService;
            // UserStatusUpdated refreshes the whole punch display, PunchedInSinceChanged refreshes
            // the worked-time text, and ContactRefreshed refreshes the chat availability controls.
            StatusChecker.UserStatusUpdated += StatusChecker_UserStatusUpdated;
            StatusChecker.PunchedInSinceChanged += StatusChecker_PunchedInSinceChanged;
            StatusChecker.ContactRefreshed += StatusChecker_ContactRefreshed; ;
            

            // Each command wraps an async method in an async lambda. Any exception those methods
            // do not catch themselves leaves through that lambda and is not observed here.
            OnCallStatusCommand = new Command(async () => { await CallStatusCommand(); });
            CommandViewJobList = new Command(async () => { await ViewJobList(); });
            CommandViewJobInView = new Command(async () => { await ViewJobInView(); });
            CommandUserStatusChange = new Command(async () => { await UserStatusChange(); });
            CommandViewVehicelMileage = new Command(async () => { await ViewVehicleMileage(); });
            CommandViewTaskSearch = new Command(async () => { await ViewTaskSearch(); });
            CommandClearCredintials = new Command(async () => { await ClearCache(); });

            // Setting IsLoading to true also sets AreButtonsEnabled to false, so the dashboard
            // buttons stay disabled until UpdateCurrentStatus sees a positive status.
            IsLoading = true;

            CommandWriteLoggs = new Command(async () => { await WriteLoggs(); });

            CurrentUser = App.UserName;
            // -1 marks the punch status as unknown. If UpdateCurrentStatus runs before a real
            // status arrives, it takes its "unable to determine" branch and disables every punch
            // control.
            App.CurrentStatus = -1;
            CurrentStatusButtonColor = Color.Gray;
            StatusLogo = new FileImageSource();
            // Gray colours and the index-1 icons are placeholders until the first status update
            // picks real ones.
            StatusLogo = IconStatus[1];
            JobStatusButtonColor = Color.Gray;
            JobStatusIcon = new FileImageSource();
            JobStatusIcon = IconJobStatus[1];
            // Flags the logged-in contact for a reload. The flag is also set again after every
            // availability change made here.
            App.ContactNeedsRefreshing = true;
            IsCallStatusEnabled = false;
            CallStatusButtonColor = Color.Gray;
            CallStatusIcon = new FileImageSource();
            CallStatusIcon = IconCallStatus[1];
        

            
            

            // Requests the current punch status. Any change in status comes back to this view
            // model through the UserStatusUpdated event.
            StatusChecker.SyncCurrentStatus();


            // The location permission check is queued on the UI thread, so the constructor returns
            // before the check runs. The returned bool is awaited but not used.
            Device.BeginInvokeOnMainThread(async () => { await CheckLocationPermission(); });

        }

       



        #endregion
        #region Properties
        /// <summary>
        /// Local copy of App.CurrentStatus, written only by UpdateCurrentStatus. UserStatusChange
        /// reads it to choose between punching in and punching out.
        /// </summary>
        public int CurrentStatus
        {
            get { return _CurrentStatus; }
            set
            {
                _CurrentStatus = value;
                OnPropertyChanged("CurrentStatus");
            }
        }
        private int _CurrentStatus;
        public Color CurrentStatusButtonColor
        {
            get { return _CurrentStatusButtonColor; }
            set
            {
                _CurrentStatusButtonColor = value;
                OnPropertyChanged("CurrentStatusButtonColor");
            }
        }
        private Color _CurrentStatusButtonColor;

        public string CurrentStatusText
        {
            get { return _CurrentStatusText; }
            set
            {
                _CurrentStatusText = value;
                OnPropertyChanged("CurrentStatusText");
            }
        }
        private string _CurrentStatusText;


        public string CallStatusText
        {
            get { return _CallStatusText; }
            set
            {
                _CallStatusText = value;
                OnPropertyChanged("CallStatusText");
            }
        }
        private string _CallStatusText;

        public bool IsCallStatusEnabled
        {
            get { return _IsCallStatusEnabled; }
            set
            {
                _IsCallStatusEnabled = value;
                OnPropertyChanged("IsCallStatusEnabled");
            }
        }
        private bool _IsCallStatusEnabled;

        public string CurrentUser
        {
            get { return _CurrentUser; }
            set
            {
                _CurrentUser = value;
                OnPropertyChanged("CurrentUser");
            }
        }
        private string _CurrentUser;

        public string StatusLogo
        {
            get { return _StatusLogo; }
            set
            {
                _StatusLogo = value;
                OnPropertyChanged("StatusLogo");
            }
        }
        private string _StatusLogo;

        public string JobStatus
        {
            get { return _JobStatus; }
            set
            {
                _JobStatus = value;
                OnPropertyChanged("JobStatus");
            }
        }
        private string _JobStatus;

        public Color JobStatusButtonColor
        {
            get { return _JobStatusButtonColor; }
            set
            {
                _JobStatusButtonColor = value;
                OnPropertyChanged("JobStatusButtonColor");
            }
        }
        private Color _JobStatusButtonColor;

        public Color CallStatusButtonColor
        {
            get { return _CallStatusButtonColor; }
            set
            {
                _CallStatusButtonColor = value;
                OnPropertyChanged("CallStatusButtonColor");
            }
        }
        public Color _CallStatusButtonColor;

        public string JobID
        {
            get { return _JobID; }
            set
            {
                _JobID = value;
                OnPropertyChanged("JobID");
            }
        }
        private string _JobID;

        public string MileageLog
        {
            get { return _MileageLog; }
            set
            {
                _MileageLog = value;
                OnPropertyChanged("MileageLog");
            }
        }
        private string _MileageLog;
        public string TaskSearch
        {
            get { return _TaskSearch; }
            set
            {
                _TaskSearch = value;
                OnPropertyChanged("TaskSearch");
            }
        }
        private string _TaskSearch;

        public bool IsTaskSearchEnabled
        {
            get { return _IsTaskSearchEnabled; }
            set
            {
                _IsTaskSearchEnabled = value;
                OnPropertyChanged("IsTaskSearchEnabled");
            }
        }
        private bool _IsTaskSearchEnabled;

        public bool IsTimePunchEnabled
        {
            get { return _IsTimePunchEnabled; }
            set
            {
                _IsTimePunchEnabled = value;
                OnPropertyChanged("IsTimePunchEnabled");
            }
        }
        private bool _IsTimePunchEnabled;

        public bool IsJobPunchEnabled
        {
            get { return _IsJobPunchEnabled; }
            set
            {
                _IsJobPunchEnabled = value;
                OnPropertyChanged("IsJobPunchEnabled");
            }
        }
        private bool _IsJobPunchEnabled;

        public bool IsMilagePunchEnabled
        {
            get { return _IsMilagePunchEnabled; }
            set
            {
                _IsMilagePunchEnabled = value;
                OnPropertyChanged("IsMilagePunchEnabled");
            }
        }
        private bool _IsMilagePunchEnabled;

        public bool ShowPunchDisabledText
        {
            get { return _ShowPunchDisabledText; }
            set
            {
                _ShowPunchDisabledText = value;
                OnPropertyChanged("ShowPunchDisabledText");
            }
        }
        private bool _ShowPunchDisabledText;



        /// <summary>
        /// While loading, the buttons are disabled. Observers see the AreButtonsEnabled
        /// notification before the IsLoading one.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                // This reads the getter after the field has been written, so it always reflects
                // the new value.
                AreButtonsEnabled = !IsLoading;
                OnPropertyChanged("IsLoading");
            }
        }
        private bool isLoading;

        public bool AreButtonsEnabled
        {
            get { return _AreButtonsEnabled; }
            set
            {
                _AreButtonsEnabled = value;
                OnPropertyChanged("AreButtonsEnabled");
            }
        }
        private bool _AreButtonsEnabled;


        public string JobStatusIcon
        {
            get { return _JobStatusIcon; }
            set
            {
                _JobStatusIcon = value;
                OnPropertyChanged("JobStatusIcon");
            }
        }
        private string _JobStatusIcon;

        public string CallStatusIcon
        {
            get { return _CallStatusIcon; }
            set
            {
                _CallStatusIcon = value;
                OnPropertyChanged("CallStatusIcon");
            }
        }
        private string _CallStatusIcon;

        public string DocumentPath
        {
            get { return _DocumentPath; }
            set
            {
                _DocumentPath = value;
                OnPropertyChanged("DocumentPath");
            }
        }
        private string _DocumentPath;

        /// <summary>
        /// Holds either the formatted day/week worked-time text or the literal "0" after a punch
        /// out.
        /// </summary>
        public string MyPunchedInMinutes
        {
            get { return _MyPunchedInMinutes; }
            set
            {
                _MyPunchedInMinutes = value;
                OnPropertyChanged("MyPunchedInMinutes");
            }
        }
        private string _MyPunchedInMinutes;


        #endregion

        #region Commands

        /// <summary>
        /// Only some of these command properties are given a Command in the constructor.
        /// </summary>
        public ICommand OnCallStatusCommand { get; set; }
        public ICommand CommandViewJobList { get; set; }
        public ICommand CommandViewJobInView { get; set; }
        public ICommand CommandUserStatusChange { get; set; }
        public ICommand CommandViewVehicelMileage { get; set; }
        public ICommand CommandViewTaskSearch { get; set; }
        public ICommand CommandClearCredintials { get; set; }
        public ICommand CommandSendGPS { get; set; }
        public ICommand CommandSendLoggs { get; set; }
        public ICommand CommandSetVerboseLogging { get; set; }
        public ICommand CommandWriteLoggs { get; set; }
        #endregion

        #region Field
        /// <summary>
        /// Source name passed to every ActivityLogger call from this class.
        /// </summary>
        string Logger = "MobileTime.ModelViews.MainPageViewModel";
        /// <summary>
        /// Index 0 is red and index 1 is green. The icon lists below use the same convention: index
        /// 1 is the active or available state and index 0 is the inactive one.
        /// </summary>
        public List<Color> PunchStatusColor = new List<Color> { Color.Red, Color.Green };
        public List<string> IconStatus = new List<string> { "ic_timer_white_3x.png", "ic_timer_off_white_3x.png" };
        public List<string> IconJobStatus = new List<string> { "ic_cast_white_3x.png", "ic_cast_connected_white_3x.png" };
        public List<string> IconCallStatus = new List<string> { "phonelink_erase_white_3x.png", "stay_primary_portrait_white_3x.png" };
        
        
        #endregion


        #region Methods

        /// <summary>
        /// Reloads the logged-in contact and, if that contact has a phone number, enables the chat
        /// availability button and sets its colour, icon and text from the contact's Status.
        /// </summary>
        private void StatusChecker_ContactRefreshed(object sender, EventArgs e)
        {
            List<MobileTime_vNext.Models.Contact> items = new List<MobileTime_vNext.Models.Contact>();
            // Wait() blocks the handler's thread until GetSubscriber finishes, so items is filled
            // before its count is checked. A failure inside the task surfaces here as an
            // AggregateException.
            Task.Run(async () =>
            {
                items = await WhenToChatStore.GetSubscriber(App.LogedInContact);
            }).Wait();

            // An empty result leaves App.LogedInContact and the chat controls unchanged.
            if (items.Count > 0)
            {
                App.LogedInContact = items.First();

                // Only an exact empty string skips the update; a null PhoneNumber is not equal to
                // "" and counts as present. ClearCache sets it to "" on logout.
                if (App.LogedInContact.PhoneNumber != "")
                {
                    IsCallStatusEnabled = true;
                    CallStatusButtonColor = PunchStatusColor[(App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString()) ? 1 : 0];
                    CallStatusIcon = IconCallStatus[(App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString()) ? 1 : 0];
                    if (App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString())
                    {
                        CallStatusText = "I'm available to chat";
                    }
                    else
                    {
                        CallStatusText = "I'm unavailable to chat";
                    }
                }
            }
        }


        /// <summary>
        /// Toggles the user's chat availability, saves it, then redraws the chat controls. Any
        /// status other than Available becomes Available.
        /// </summary>
        private async Task CallStatusCommand()
        {
            // The local contact is changed before the store update. If UpdateSubscriber throws,
            // the new status remains in App.LogedInContact, but the text, icon and colour below
            // are never updated.
            if (App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString())
            {
                App.LogedInContact.Status = MobileTime_vNext.Models.Status.Unavailable.ToString();
            }
            else
            {
                App.LogedInContact.Status = MobileTime_vNext.Models.Status.Available.ToString();
            }

            // The store update is awaited before the UI changes, so the controls only change after
            // a successful save.
            await WhenToChatStore.UpdateSubscriber(App.LogedInContact);
            if (App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString())
            {
                CallStatusText = "I'm available to chat";
            }
            else
            {
                CallStatusText = "I'm unavailable to chat";
            }

            CallStatusIcon = new FileImageSource();
            CallStatusIcon = IconCallStatus[(App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString()) ? 1 : 0];
            CallStatusButtonColor = PunchStatusColor[(App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString()) ? 1 : 0];
            // Requests a contact reload, which can end up in StatusChecker_ContactRefreshed
            // re-reading the saved status.
            App.ContactNeedsRefreshing = true;

        }

        /// <summary>
        /// Formats today's punched-in time and this week's total as "Day: (h : m) - Week: h : mm".
        /// </summary>
        private void StatusChecker_PunchedInSinceChanged(object sender, EventArgs e)
        {
            // TimeSpan.Hours is the hours component (0 to 23), so 135 minutes shows as 2 : 15, but
            // 1500 minutes shows as 1 : 0 because the full day goes into Days. Day minutes are not
            // zero-padded.
            TimeSpan PunchedIn = TimeSpan.FromMinutes(App.PunchedInMinutes);
            // Weekly hours are converted to whole minutes with Math.Round's default to-even
            // rounding. For example, 7.05 hours gives 423 minutes, which becomes 7 hours and 3
            // minutes.
            Int32 weekMinutes = Convert.ToInt32(Math.Round(App.WeeklyHoursWorked * 60));

            int weekHoursWorked = weekMinutes / 60;
            int weekMinutesWorked = weekMinutes % 60;
            // Week minutes of 9 or less get a leading zero, so 423 minutes prints as "7 : 03". The
            // interpolated string is already complete before string.Format receives it.
            MyPunchedInMinutes = string.Format($"Day: ({PunchedIn.Hours} : {PunchedIn.Minutes}) - Week: {weekHoursWorked} : {(weekMinutesWorked<=9?"0":"")}{weekMinutesWorked}");
            OnPropertyChanged("MyPunchedInMinutes");
        }

        /// <summary>
        /// Asks for confirmation, then punches out (status 1 or 2) or in (status 3) through
        /// ClockStore. It shows a failure alert unless the store returns a positive id.
        /// </summary>
        private async Task UserStatusChange()
        {
            try
            {
                if (App.VerboseLogging)
                {
                    await ActivityLogger.WriteTraceAsync("Low", Logger, "UserStatusChange");
                }
                // Requests a fresh status before the prompt. CurrentStatus is only updated when
                // the resulting UserStatusUpdated event reaches UpdateCurrentStatus.
                StatusChecker.SyncCurrentStatus();

                long _result = -1;
                //prompt with a confimation to punch in/out
                if (await _pageService.DisplayAlert("Time Clock", string.Format("This will punch you {0}, Continue?", (CurrentStatus.Equals(1) || CurrentStatus.Equals(2)) ? "Out" : "In"), "Yes", "No"))
                {

                    // Disables the buttons while the punch request runs. Both the normal path and
                    // the catch block set it back to false.
                    IsLoading = true;


                    //perfome the action
                    switch (CurrentStatus)
                    {
                        // Status 1 and 2 both mean punched in, so both punch out. The extra string
                        // arguments are passed as empty strings.
                        case 1:
                        case 2:
                            {

                                _result = await ClockStore.PunchOutTimeAsync(App.AuthToken, DateTime.Now, App.AppSource.ToString(), "", "", "", "");

                                // Resets the worked-time text on the UI thread, because this
                                // continuation may not run there.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    MyPunchedInMinutes = "0";
                                });

                                // Status 0 counts as unknown until the sync reports the new state.
                                // UpdateCurrentStatus then treats any value of zero or below as
                                // "unable to determine".
                                App.CurrentStatus = 0;
                                StatusChecker.SyncCurrentStatus();
                                break;
                            }
                        case 3:
                            {
                                // Punching in also marks the user as available to chat and saves
                                // that change, so the chat controls are switched to their
                                // available state here.
                                _result = await ClockStore.PunchInTimeAsync(App.AuthToken, DateTime.Now, App.AppSource.ToString(), "", "", "", "", "");
                                //make user available
                                App.LogedInContact.Status = MobileTime_vNext.Models.Status.Available.ToString();
                                await WhenToChatStore.UpdateSubscriber(App.LogedInContact);
                                CallStatusText = "I'm available to chat";
                                CallStatusIcon = new FileImageSource();
                                CallStatusIcon = IconCallStatus[(App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString()) ? 1 : 0];
                                CallStatusButtonColor = PunchStatusColor[(App.LogedInContact.Status == MobileTime_vNext.Models.Status.Available.ToString()) ? 1 : 0];
                                //tell other people it is done
                                App.ContactNeedsRefreshing = true;
                                break;
                            }

                        // Unknown statuses, including 0 and -1, are logged. _result stays -1, so
                        // the "Punch action Failed" alert is shown.
                        default:
                            await ActivityLogger.WriteErrorAsync("High", Logger, "UserStatusChange", "Current status has no usecase");
                            break;
                    }
                    IsLoading = false;


                    // A positive id from ClockStore counts as success and triggers another status
                    // sync. Zero or a negative value shows the failure alert.
                    if (_result > 0)
                    {
                        StatusChecker.SyncCurrentStatus();
                    }
                    else
                    {
                        await _pageService.DisplayAlert("Punch", "Punch action Failed", "OK");
                    }

                    
                }
            }
            catch (Exception exp)
            {
                // After an exception, the buttons are re-enabled and the error is logged; no alert
                // is shown to the user.
                IsLoading = false;
                await ActivityLogger.WriteErrorAsync("High", Logger, "UserStatusChange", exp.Message);
            }
        }



        /// <summary>
        /// Called whenever StatusChecker reports a new punch status; it only forwards to
        /// UpdateCurrentStatus.
        /// </summary>
        private void StatusChecker_UserStatusUpdated(object sender, EventArgs e)
        {
            UpdateCurrentStatus();
        }

        /// <summary>
        /// Rebuilds every punch-related property from App.CurrentStatus, App.TaskID and
        /// App.StatusDateTime. Exceptions are written to the error log and not rethrown.
        /// </summary>
        public async void UpdateCurrentStatus()
        {



            try
            {
                if (App.VerboseLogging)
                {
                    ActivityLogger.WriteTrace("Low", Logger, "UpdateCurrentStatus");
                }

                // Every control starts enabled. Only the unknown-status branch below turns them
                // off again.
                IsTimePunchEnabled = true;
                ShowPunchDisabledText = false;
                IsMilagePunchEnabled = true;
                IsJobPunchEnabled = true;
                IsTaskSearchEnabled = true;
                IsCallStatusEnabled = true;

                // Status 1 or 2 selects index 1 of the colour and icon lists (green, timer-off
                // icon). Every other value selects index 0.
                CurrentStatus = App.CurrentStatus;
                MileageLog = "Log Mileage, click the icon to log vehicle mileage";
                CurrentStatusButtonColor = this.PunchStatusColor[(CurrentStatus.Equals(1) || CurrentStatus.Equals(2)) ? 1 : 0];
                // The job colour and icon test TaskID < 0, while the job text below tests for
                // exactly -1.
                JobStatusButtonColor = this.PunchStatusColor[(App.TaskID < 0) ? 0 : 1];

                StatusLogo = new FileImageSource();
                StatusLogo = IconStatus[(CurrentStatus.Equals(1) || CurrentStatus.Equals(2)) ? 1 : 0];
                JobStatusIcon = new FileImageSource();
                JobStatusIcon = IconJobStatus[(App.TaskID < 0) ? 0 : 1];

                // Any positive status, including 3 (not punched in), enables the dashboard and
                // ends loading.
                if (App.CurrentStatus > 0)
                {
                    IsLoading = false;
                    TaskSearch = string.Format("Click the icon to edit job activity");
                    // While punched into a job, the time-clock punch is disabled, so the user has
                    // to punch out of the job first.
                    if (App.TaskID == -1)
                    {
                        JobStatus = "You are not currently punched into a job";
                        IsTimePunchEnabled = true;
                    }
                    else
                    {
                        JobStatus = String.Format("You are currently punched into (Job {0}) for {1} since {2}. Click the icon to punch out of that job", App.TaskID, App.TaskCustomer, App.TaskPunchInDateTime);
                        IsTimePunchEnabled = false;
                    }
                    // Status 1 and 2 show the same text: the start date in short-date format and
                    // the time in long-time format, both in the current culture.
                    switch (CurrentStatus)
                    {
                        case 1:
                            CurrentStatusText = string.Format("Punched in since {0} {1}. Click the icon to punch yourself out.", String.Format("{0:d}", App.StatusDateTime), String.Format("{0:T}", App.StatusDateTime));
                            break;
                        case 2:
                            CurrentStatusText = string.Format("Punched in since {0} {1}. Click the icon to punch yourself out.", String.Format("{0:d}", App.StatusDateTime), String.Format("{0:T}", App.StatusDateTime));
                            break;
                        case 3:
                            CurrentStatusText = string.Format("Currently not punched in. Click the icon to punch yourself in.");
                            // Resets the worked-time text on the UI thread when the user is not
                            // punched in.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                MyPunchedInMinutes = "0";
                            });
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    // Unknown status: all actions are disabled and IsLoading is set to true, which
                    // also keeps AreButtonsEnabled false.
                    IsCallStatusEnabled = false;
                    IsTimePunchEnabled = false;
                    ShowPunchDisabledText = true;
                    IsMilagePunchEnabled = false;
                    IsJobPunchEnabled = false;
                    IsTaskSearchEnabled = false;
                    IsLoading = true;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MyPunchedInMinutes = "0";
                    });
                    JobStatus = "Unable to determin job status";
                    CurrentStatusText = string.Format("Unable to determin punch status");
                    TaskSearch = string.Format("Unable to determin task status");
                }

            }
            catch (Exception exp)
            {
                // Uses the synchronous logger because this method awaits nothing.
                ActivityLogger.WriteError("High", Logger, "UpdateCurrentStatus", exp.Message);
            }
        
    }

        /// <summary>
        /// Each navigation method follows the same steps: build the child view model with the
        /// shared page service, write a trace if verbose logging is on, then push its view.
        /// </summary>
        private async Task ViewJobList()
        {

            JobListViewModel viewModel = new JobListViewModel(_pageService);

            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ViewJobList");
            }

            await _pageService.PushAsync(new Views.JobListView(viewModel));
        }

        private async Task ViewJobInView()
        {




            // This dashboard is passed in as the first argument, so the child view model holds a
            // reference back to it. The second argument is null.
            JobInViewModel viewModel = new JobInViewModel(this, null, _pageService);

            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ViewJobInView");
            }

            await _pageService.PushAsync(new Views.JobInView(viewModel, _pageService));
        }

        private async Task ViewVehicleMileage()
        {
            

            VehicleMileageViewModel viewModel = new VehicleMileageViewModel(_pageService);

            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ViewVehicleMileage");
            }
            await _pageService.PushAsync(new Views.VehicleMileageView(viewModel, _pageService));
        }

        private async Task ViewTaskSearch()
        {



            // TaskSearchViewModel also receives this dashboard instance.
            TaskSearchViewModel viewModel = new TaskSearchViewModel(this, _pageService);

            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ViewTaskSearch");
            }
            await _pageService.PushAsync(new Views.TaskSearchView(viewModel, _pageService));
        }

        /// <summary>
        /// Logs the user out: clears stored credentials, replaces the main page with a fresh login
        /// page, blanks the contact's phone number and disposes App.t.
        /// </summary>
        private async Task ClearCache()
        {


            try
            {

                // A return value below 1 is logged as an error, but the logout continues anyway.
                if(SecurityStore.ClearCredentials(App.APPNAME) < 1)
                {
                    await ActivityLogger.WriteErrorAsync("High", Logger, "ClearCache", "unable to clear credentials");
                }
                // Assigning MainPage replaces the whole navigation stack with the login view. That
                // view gets a new PageService, not the injected _pageService.
                LoginViewModel viewModel = new LoginViewModel(new PageService());
                Xamarin.Forms.Application.Current.MainPage = new Views.LoginView(viewModel);
                // With an empty phone number, later ContactRefreshed events leave the chat
                // controls untouched.
                App.LogedInContact.PhoneNumber = "";
                // This is the last step, so if it throws, the login page is already shown and the
                // exception is only logged.
                App.t.Dispose();
            }
            catch (Exception e)
            {
                await ActivityLogger.WriteErrorAsync("High", Logger, "ClearCache", e.Message);
            }
        }

        /// <summary>
        /// Writes one error entry and one trace entry, whatever the VerboseLogging setting.
        /// </summary>
        private async Task WriteLoggs()
        {
            await ActivityLogger.WriteErrorAsync("Low", Logger, "WriteLoggs", "Write Log Test");
            await ActivityLogger.WriteTraceAsync("Low", Logger, "WriteLoggs");
        }

        /// <summary>
        /// Returns true only when location permission ends up Granted. It asks the user only if
        /// permission is not already granted.
        /// </summary>
        private async Task<bool> CheckLocationPermission()
        {
            var isGranted = false;
            var locationStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            // When the platform says a rationale should be shown, the alert is awaited before the
            // system request appears.
            if (locationStatus != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                {
                    await _pageService.DisplayAlert("Need location", "Gunna need that location", "OK");
                }

                // The result dictionary is indexed by the requested permission, so it is expected
                // to contain a Location entry.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                locationStatus = results[Permission.Location];
            }

            // Unknown, denied and every other status all leave isGranted false. The else-if branch
            // does not change the result.
            if (locationStatus == PermissionStatus.Granted)
            {
                isGranted = true;
            }
            else if (locationStatus != PermissionStatus.Unknown)
            {
                //location denied
                isGranted = false;
            }

            // The constructor awaits this value but does not use it.
            return isGranted;
            
        }


        #endregion
    }
}
