/*
 * Drives the form that starts a task, ends the running task or edits an existing one. The
 * constructor picks the mode: an edit task or a non-negative App.TaskID makes BindForm fill the
 * fields and lock editing, and otherwise GetLastTaskTime seeds the start time. SaveJob chooses the
 * matching ClockStore call (punch in, punch out or update). On a positive result it may record the
 * current position, then syncs status and pops the page. The customer, job, expense and material
 * pages are pushed from here, and the expense and material pages are tied to the edit task's
 * TaskID or to App.TaskID.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.Services;
using MobileTime_vNext.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class JobInViewModel : BaseViewModel
    {
        

        private string Logger = "MobileTime.ModelViews.JobInViewModel";
        /// <summary>
        /// Current Page service object for navigation
        /// </summary>
        private IPageService _PageService;
        private DashboardViewModel _viewModel;
        /// <summary>
        /// Event that notifies of a change to user task, used primaryily for updating user task current status
        /// </summary>
        public EventHandler UserTaskChange;
        /// <summary>
        /// Customer selected for this task
        /// </summary>
        private Customer _SelectedCustomer = null;
        /// <summary>
        /// Null until the user picks a job on the search page; a punch-in is refused while it is
        /// null.
        /// </summary>
        private Job _SelectedJob = null;
        /// <summary>
        /// Job description that accompanies the Job selected
        /// </summary>
        private string _JobName;
        /// <summary>
        /// Customer Name associated with selected Customer context in this task
        /// </summary>
        private string _CustomerName;
        /// <summary>
        /// Task start date
        /// </summary>
        private DateTime _JobStartDate;
        /// <summary>
        /// Task Start Time
        /// </summary>
        private TimeSpan _JobStartTime;
        /// <summary>
        /// Task End Date
        /// </summary>
        private DateTime _JobEndDate;
        /// <summary>
        /// Task End Time
        /// </summary>
        private TimeSpan _JobEndTime;
        /// <summary>
        /// Task work done description
        /// </summary>
        private string _JobWorkDone;
        /// <summary>
        /// Task Materials description
        /// </summary>
        private string _Materials = "";
        /// <summary>
        /// Task lunch description
        /// </summary>
        private string _Lunch;
        /// <summary>
        /// Stays false for a new punch-in; BindForm turns it on once a task exists that an expense
        /// can attach to.
        /// </summary>
        private bool _EnableExpenseAdd;
        private bool isLoading;

        private bool _AreButtonsEnabled;
        /// <summary>
        /// When true, a successful SaveJob also stores App.CurrentPosition as a location for the
        /// selected customer.
        /// </summary>
        private bool _UseCurrentPosition;

        private bool _ShowClockOutControls;

        private bool _ShowCurrentPositionControls;
        private bool _EnableEdit;
        /// <summary>
        /// When non-null, the form edits this task. SaveJob then sends its ID, and the expense and
        /// material pages use its TaskID instead of App.TaskID.
        /// </summary>
        private UserTask _editTask = null;
        /// <summary>
        /// MVVM command bound to save Job action
        /// </summary>
        public ICommand CommandSaveJob;
        /// <summary>
        /// MVVM command bound to Customer search and selection action
        /// </summary>
        public ICommand CommandCustomerSearchView;
        /// <summary>
        /// MVVM command bound to Job serarch selection
        /// </summary>
        public ICommand CommandJobSearchView;
        /// <summary>
        /// MVVM command bound to Job expense view
        /// </summary>
        public ICommand CommandJobExpense;
        /// <summary>
        /// MVVM command bound to Job materials view
        /// </summary>
        public ICommand CommandMaterialListView;
        public string JobName { 
            get => _JobName;
            set {
                _JobName = value;
                OnPropertyChanged("JobName");
            } 
        }
        public string CustomerName { 
            get => _CustomerName;
            set { _CustomerName = value;
                OnPropertyChanged("CustomerName");
            }
        }
        public DateTime JobStartDate 
        {
            get => _JobStartDate;
            set {
                _JobStartDate = value;
                OnPropertyChanged("JobStartDate");
            }
        }
        public TimeSpan JobStartTime { 
            get => _JobStartTime;
            set { 
                _JobStartTime = value;
                OnPropertyChanged("JobStartTime");
            } 
        }
        public DateTime JobEndDate {
            get => _JobEndDate;
            set {
                _JobEndDate = value;
                OnPropertyChanged("JobEndDate");
            }
        }
        public TimeSpan JobEndTime {
            get => _JobEndTime;
            set { 
                _JobEndTime = value;
                OnPropertyChanged("JobEndTime");
            } 
        }   
        public string JobWorkDone {
            get => _JobWorkDone;
            set { 
                _JobWorkDone = value;
                OnPropertyChanged("JobWorkDone");
            } 
        }
        public string Materials {
            get => _Materials;
            set {
                _Materials = value;
                OnPropertyChanged("Materials");
            }
        }
        public string Lunch {
            get => _Lunch;
            set { 
                _Lunch = value;
                OnPropertyChanged("Lunch");
            } 
        }

        public bool EnableExpenseAdd
        {
            get => _EnableExpenseAdd;
            set
            {
                _EnableExpenseAdd = value;
                OnPropertyChanged("EnableExpenseAdd");
            }
        }
        /// <summary>
        /// Also sets AreButtonsEnabled to the opposite value, so starting a load disables the
        /// buttons and ending it enables them again.
        /// </summary>
        public bool IsLoading { 
            get => isLoading;
            set { 
                isLoading = value;
                AreButtonsEnabled = !IsLoading;
                OnPropertyChanged("IsLoading");
            } 
        }

        public bool AreButtonsEnabled
        {
            get => _AreButtonsEnabled;
            set{
                _AreButtonsEnabled = value;
                OnPropertyChanged("AreButtonsEnabled");
            }
        }
        /// <summary>
        /// Has no change notification; SaveJob reads it only after the server call has succeeded.
        /// </summary>
        public bool UseCurrentPosition { 
            get => _UseCurrentPosition;
            set{ 
                _UseCurrentPosition = value; 
            } 
        }
        public bool ShowClockOutControls { 
            get => _ShowClockOutControls;
            set { 
                _ShowClockOutControls = value;
                OnPropertyChanged("ShowClockOutControls");
            } 
        }
        public bool ShowCurrentPositionControls { 
            get => _ShowCurrentPositionControls;
            set { 
                _ShowCurrentPositionControls = value; 
                OnPropertyChanged("ShowCurrentPositionControls");
            } 
            
        }
        public bool EnableEdit
        {
            get => _EnableEdit;
            set{
                _EnableEdit = value;
                OnPropertyChanged("EnableEdit");
            }
        }
        public JobInViewModel(DashboardViewModel viewModel, UserTask editTask, IPageService pageService)
        {
            _PageService = pageService;
            _viewModel = viewModel;
            _editTask = editTask;
            IsLoading = false;
            EnableEdit = true;
            
            EnableExpenseAdd = false;
            ShowClockOutControls = false;
            ShowCurrentPositionControls = true;

            // A running task or an edit task means the form shows existing times. Only when
            // neither exists does it prepare a new punch-in.
            if (App.TaskID >= 0 || _editTask != null)
            {
                
                BindForm();
            }
            else
            {
                //This job view will create a new job
                GetLastTaskTime();
            }
            

            // The commands are created after the mode setup, so each one calls the method that
            // runs in the chosen mode.
            CommandSaveJob = new Command(async () => await SaveJob());
            CommandCustomerSearchView = new Command(async () => await ShowCustomerSearchView());
            CommandJobSearchView = new Command(async () => await ShowJobSearchView());
            CommandJobExpense = new Command(async () => await ShowJobExpense());
            CommandMaterialListView = new Command(async () => await ShowMaterialListView());
        }
        /// <summary>
        /// Has three paths. Punch-in runs when there is no edit task and App.TaskID is -1;
        /// punch-out runs for the running task; the update path runs for _editTask. Each path
        /// leaves a server result in _result, and a positive value counts as success.
        /// </summary>
        public async Task SaveJob()
        {
            try
            {
                AreButtonsEnabled = false;
                if (App.VerboseLogging)
                {
                    await ActivityLogger.WriteTraceAsync("Low", Logger, "SaveJob");
                }
                // -1 is the failure value that stays if no ClockStore call assigns a result.
                long _result = -1L;
                IsLoading = true;
                
                if (_editTask == null)
                {
                    if (App.TaskID.Equals(-1))
                    {
                        //Create new task
                        if (SelectedCustomer != null)
                        {
                            if (SelectedJob != null)
                            {
                                DateTime date = this.JobStartDate;
                                // The start is built as the date plus the time's ticks. For
                                // example, a date at midnight plus a JobStartTime of 08:30 gives
                                // 08:30 on that day.
                                var tempJobStart = date.AddTicks(JobStartTime.Ticks);
                                // The job ID is sent as text along with the customer name and the
                                // job's short description; the two trailing arguments are empty
                                // strings.
                                _result = await ClockStore.PunchInTaskAsync(App.AuthToken, tempJobStart, SelectedJob == null ? "" : "" + SelectedJob.ID, SelectedCustomer.Name, SelectedJob != null ? SelectedJob.ShortDescription : "", "", "");
                                if (App.VerboseLogging)
                                {
                                    await ActivityLogger.WriteTraceAsync("Low", Logger, "SaveJob InsertTask; result:" + _result.ToString());
                                }
                            }
                            else
                            {
                                await _PageService.DisplayAlert("Job", "Job selection is required", "OK");
                                IsLoading = false;
                                AreButtonsEnabled = true;
                                return;
                            }
                        }
                        else
                        {
                            await _PageService.DisplayAlert("Job", "Customer selection is required", "OK");
                            IsLoading = false;
                            AreButtonsEnabled = true;
                            return;
                        }
                    }
                    else
                    {
                        // The end time is built by adding ticks to the date. The start is rebuilt
                        // by joining the short date text with the time text and parsing them with
                        // Convert.ToDateTime, which reads them in the current culture. An empty
                        // task id string is sent on this path.
                        DateTime endDate = this.JobEndDate;
                        var tempJobEnd = endDate.AddTicks(JobEndTime.Ticks);

                        DateTime startDate = this.JobStartDate;
                        var startDateText = startDate.ToShortDateString();
                        var startTimeText = JobStartTime.ToString();
                        var SiteJobStart = Convert.ToDateTime(startDateText + " " + startTimeText);
                        //Update existing task
                        _result = await ClockStore.PunchOutTaskAsync(App.AuthToken, "", SiteJobStart, tempJobEnd, JobWorkDone, "", "", "", "", Materials, Lunch);
                        if (App.VerboseLogging)
                        {
                            await ActivityLogger.WriteTraceAsync("Low", Logger, "SaveJob UpdateTask; result:" + _result.ToString());
                        }
                    }
                }
                else
                {
                    // This is the reverse of the punch-out path: the start is built from ticks and
                    // the end is parsed from text. The edited task's ID is sent as a string.
                    DateTime startDate = this.JobStartDate;
                    var tempJobStart = startDate.AddTicks(JobStartTime.Ticks);

                    DateTime endDate = this.JobEndDate;
                    var endDateText = endDate.ToShortDateString();
                    var endTimeText = JobEndTime.ToString();
                    var SiteJobEnd = Convert.ToDateTime(endDateText + " " + endTimeText);
                    //Update existing task
                    _result = await ClockStore.PunchOutTaskAsync(App.AuthToken, "" + _editTask.ID, tempJobStart, SiteJobEnd, JobWorkDone, "", "", "", "", Materials, Lunch);
                    if (App.VerboseLogging)
                    {
                        await ActivityLogger.WriteTraceAsync("Low", Logger, "SaveJob EditTask; result:" + _result.ToString());
                    }

                    if (_result > 0 && UserTaskChange != null)
                    {
                        UserTaskChange(this, new EventArgs());
                    }
                }

                if (_result > 0)
                {

                    // A failed location insert is only logged; the save still counts as successful
                    // and the page is still popped.
                    if (UseCurrentPosition)
                    {
                        bool newLocation = await JobStore.CreateLocationAsync(App.AuthToken, SelectedCustomer.Name, App.CurrentPosition.Longitude, App.CurrentPosition.Latitude);
                        if (App.VerboseLogging)
                        {
                            await ActivityLogger.WriteTraceAsync("Low", Logger, "CreateLocation; result:" + newLocation.ToString());
                        }
                        if (!newLocation){
                            await ActivityLogger.WriteErrorAsync("High", Logger, "SaveJob", string.Format("Unable to create a new location at {0},{1} for {2}", App.CurrentPosition.Longitude, App.CurrentPosition.Latitude, SelectedCustomer.Name));
                        }
                    }
                    // The status sync runs after the location step and before the loading state is
                    // cleared and the page is popped.
                    StatusChecker.SyncCurrentStatus();
                    IsLoading = false;
                    AreButtonsEnabled = true;
                    await _PageService.PopAsync();
                }
                else
                {
                    IsLoading = false;
                    AreButtonsEnabled = true;
                    await _PageService.DisplayAlert("Job", "Job action failed", "OK");
                }

            }
            catch (Exception exc)
            {
                IsLoading = false;
                AreButtonsEnabled = true;
                await ActivityLogger.WriteErrorAsync("High", Logger, "SaveJob", exc.Message);
                await _PageService.DisplayAlert("Job", "Job action failed", "OK");
            }
            
        }
        /// <summary>
        /// Picking a customer sets SelectedCustomer, whose setter also fills CustomerName, and pops
        /// the search page. Unlike the expense form, this does not chain into the job search.
        /// </summary>
        public async Task ShowCustomerSearchView()
        {
            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ShowCustomerSearchView");
            }
            CustomerSearchViewModel customerSearchViewModel = new CustomerSearchViewModel(_PageService);
            CustomerSearchView customerSearchView = new CustomerSearchView(customerSearchViewModel, _PageService);
            customerSearchViewModel.CustomerSelected += (source, customer) => {
                SelectedCustomer = customer;
                _PageService.PopAsync();
            };
            await _PageService.PushAsync(customerSearchView);
        }
        private async Task ShowJobSearchView()
        {
            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ShowJobSearchView");
            }
            // The job search is scoped to the customer currently in SelectedCustomer.
            JobsSearchViewModel jobSearchViewModel = new JobsSearchViewModel(SelectedCustomer, _PageService);
            JobSearchView jobSearchView = new JobSearchView(jobSearchViewModel, _PageService);
            jobSearchViewModel.JobSelected += (source, job) => {
                SelectedJob = job;
                _PageService.PopAsync();
            };
            await _PageService.PushAsync(jobSearchView);
        }
        /// <summary>
        /// Opens the material list only when a task exists, using the edit task's TaskID first and
        /// App.TaskID otherwise. The list is refreshed through its command before the page is
        /// pushed.
        /// </summary>
        private async Task ShowMaterialListView()
        {
            if (_editTask != null || App.TaskID > 0)
            {
                JobMaterialListViewModel jobMaterialListView = new JobMaterialListViewModel(_PageService);
                if (_editTask != null)
                {
                    jobMaterialListView.TaskID = _editTask.TaskID;
                }
                else
                {
                    jobMaterialListView.TaskID = App.TaskID;
                }
                jobMaterialListView.CommandRefreshList.Execute(null);

                JobMaterialListView newJobMaterialListView = new JobMaterialListView(jobMaterialListView);
                await _PageService.PushAsync(newJobMaterialListView);
            }
            else
            {
                await _PageService.DisplayAlert("Materials", "Unable to locate Task", "OK");
            }
        }
        /// <summary>
        /// Splits the last punch-in time returned by the server into date and time-of-day fields.
        /// If there is none, it uses the current moment. Errors are only logged, and the fields
        /// keep whatever values they had.
        /// </summary>
        private async Task GetLastTaskTime()
        {
            try
            {
                if (App.VerboseLogging)
                {
                    await ActivityLogger.WriteTraceAsync("Low", Logger, "GetLastTaskTime");
                }
                DateTime? t = await SecurityStore.GetPunchinTimeResultAsync(App.AuthToken);
                if (t.HasValue)
                {
                    JobStartDate = t.Value.Date;
                    JobStartTime = t.Value.TimeOfDay;
                }
                else
                {
                    JobStartDate = DateTime.Now.Date;
                    JobStartTime =  DateTime.Now.TimeOfDay;
                }
                
            }
            catch (Exception exc)
            {
                await ActivityLogger.WriteErrorAsync("High", Logger, "GetLastTaskTime", exc.Message);
            }
        }
        /// <summary>
        /// Opens a new expense form tied to this task, or does nothing when no task exists. The
        /// form's SelectedJob is a Job built from the task ID and JobName. Because TaskId is
        /// positive and ExpenseSaved has a listener, that form offers "add another", and its saved
        /// event pops the expense page.
        /// </summary>
        private async Task ShowJobExpense()
        {
            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ShowJobExpense");
            }
            if(App.TaskID > 0 || _editTask != null)
            {
                ExpenseViewModel expenseViewModel = new ExpenseViewModel(_PageService);
                expenseViewModel.IsGasReciept = false;
                expenseViewModel.PageTitle = "Job Expense";
                // This runs after IsGasReciept is set to false, so the new form starts on
                // IX_ExpenseType 1.
                expenseViewModel.SetSelectedExpenseType();
                if(_editTask != null) 
                {
                    expenseViewModel.SelectedJob = new Job() { ID = _editTask.TaskID, ShortDescription = JobName };
                    expenseViewModel.TaskId = _editTask.TaskID;
                }
                else
                {
                    expenseViewModel.SelectedJob = new Job() { ID = App.TaskID, ShortDescription = JobName };
                    expenseViewModel.TaskId = App.TaskID;
                }
                ExpenseView expenseView = new ExpenseView(expenseViewModel);
                expenseViewModel.ExpenseSaved += (source, arg) => {
                    _PageService.PopAsync();
                };
                await _PageService.PushAsync(expenseView);
                
            }
        }
        /// <summary>
        /// Switches the form into its existing-task layout: it shows clock-out controls, hides
        /// position controls, locks editing and allows expenses. The edit path reads
        /// StartTime.Value and EndTime.Value, so both must be set on the edit task.
        /// </summary>
        public void BindForm()
        {
            ShowClockOutControls = true;
            EnableEdit = false;
            ShowClockOutControls = true;
            ShowCurrentPositionControls = false;
            EnableExpenseAdd = true;
            if(_editTask != null)
            {

                CustomerName = _editTask.Customer;
                JobStartDate = _editTask.StartTime.Value.Date;
                JobStartTime = _editTask.StartTime.Value.TimeOfDay;
                JobEndDate = _editTask.EndTime.Value.Date;
                JobEndTime = _editTask.EndTime.Value.TimeOfDay;
                JobWorkDone = _editTask.WorkDone;
                JobName = _editTask.TaskDescription;
                Lunch = _editTask.Lunch;
                Materials = _editTask.Materials;
            }
            else
            {
                CustomerName = App.TaskCustomer;
                // JobStartDate here keeps the punch-in time of day. The punch-out path in SaveJob
                // rebuilds the start from ToShortDateString, which drops that time part before
                // JobStartTime is added.
                JobStartDate = App.TaskPunchInDateTime.Value;
                JobStartTime = App.TaskPunchInDateTime.Value.TimeOfDay;
                // A running task has no end yet, so the end fields default to the moment the form
                // is bound.
                JobEndDate = DateTime.Now.Date;
                JobEndTime = DateTime.Now.TimeOfDay;
                JobName = App.TaskDescription;
            }
        }
        /// <summary>
        /// Assigning a customer also copies its Name into CustomerName, which raises the
        /// notification; the value must not be null.
        /// </summary>
        public Customer SelectedCustomer
        {
            get => _SelectedCustomer;
            set
            {
                _SelectedCustomer = value;
                CustomerName = value.Name;
            }
        }

        /// <summary>
        /// Assigning a job also copies its ShortDescription into JobName for display; the value
        /// must not be null.
        /// </summary>
        public Job SelectedJob
        {
            get => _SelectedJob;
            set
            {
                _SelectedJob = value;
                JobName = value.ShortDescription;
            }
        }
    }
}
