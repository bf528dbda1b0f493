/*
 * Lists the jobs of the customer given at construction and lets the user pick one or create a new
 * one. LoadJobs fetches from JobStore into a cache and filters that cache by text; the constructor
 * starts an unfiltered load in the background. Picking a job raises JobSelected. Creating one
 * pushes the job detail page; once that page reports a save, this pops it and reloads with the new
 * job's description as the filter, so the list shows the match. CanCreateJob is set from the
 * CreateJob claim in the same way as in the job list view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

using MobileTime_vNext.Models;
using MobileTime_vNext.Classes;
using MobileTime_vNext.Views;

namespace MobileTime_vNext.ViewModels
{
    public class JobsSearchViewModel : BaseViewModel
    {
        private IPageService _pageService;
        private Customer _customer;

        public ICommand CommandFilterJob;
        public ICommand CommandSelectJob;
        public ICommand OnCreateJobClick;

        public event EventHandler<Job> JobSelected;

        Job _SelectedJob;
        public Job SelectedJob
        {
            get => _SelectedJob;
            // The setter raises no change notification, so bound views are not told when the
            // selected job changes.
            set
            {
                _SelectedJob = value;
            }
        }

        bool _CanCreateJob;
        public bool CanCreateJob
        {
            get => _CanCreateJob;
            set
            {
                _CanCreateJob = value;
                OnPropertyChanged(nameof(CanCreateJob));
            }
        }
        string _CustomerName;
        public string CustomerName
        {
            get => _CustomerName;
            set
            {
                _CustomerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }
        bool _IsNotEmptyData;
        public bool IsNotEmptyData
        {
            get => _IsNotEmptyData;
            set
            {
                _IsNotEmptyData = value;
                OnPropertyChanged(nameof(IsNotEmptyData));
            }
        }

        /// <summary>
        /// Updates the displayed name without going through the setter; a null customer is ignored.
        /// </summary>
        private void SelectCustomer(Customer customer)
        {
            if (customer == null)
                return;

            _CustomerName = customer.Name;

            OnPropertyChanged(nameof(CustomerName));
        }

        Customer _SelectedCustomer;

        string Logger = "MobileTime_vNext.ModelViews.JobsSearchViewModel";

        /// <summary>
        /// Holds the last full fetch for _customer; text filters run against this cache.
        /// </summary>
        List<Job> _JobSearchCache = new List<Job>();
        public ObservableCollection<Job> Jobs { get; private set; } = new ObservableCollection<Job>();

        /// <summary>
        /// customer must not be null, because the background load and CreateJobClick both read its
        /// Name or pass it on.
        /// </summary>
        public JobsSearchViewModel(Customer customer, IPageService pageService)
        {
            _pageService = pageService;
            _customer = customer; 

            CommandSelectJob = new Command<Job>((Job vm) => { SelectJob(vm); });
            CommandFilterJob = new Command<string>(async (string filter) => { await LoadJobs(filter); });
            OnCreateJobClick = new Command(async () => await CreateJobClick());

            // Runs on the thread pool, so the first list may arrive after the constructor returns.
            // Exceptions are caught and logged inside LoadJobs.
            Task.Run(async () => { await LoadJobs(""); });

            var CanCreateJobClaim = App.APPCLAIMS.Where(ac => ac.Key.Equals("CreateJob")).ToList();

            if (CanCreateJobClaim.Count > 0)
            {
                if (CanCreateJobClaim.First().Value.Equals("3"))
                    CanCreateJob = true;
            }
        }

        /// <summary>
        /// There are three cases. An empty filter fetches and shows all jobs; reload fetches and
        /// then filters by the text; anything else filters the existing cache. The single |
        /// evaluates both operands, which gives the same result as || for these bools.
        /// </summary>
        async Task LoadJobs(string filter, bool reload = false)
        {
            try
            {
                if (string.IsNullOrEmpty(filter) | reload)
                {
                    _JobSearchCache.Clear();

                    _JobSearchCache = await JobStore.GetJobsAsync(App.AuthToken, _customer.Name, "", "");

                    Jobs = _JobSearchCache.ToObservableCollection();

                    // Example: after saving a job described as "Gate repair", a reload with that
                    // text fetches all of the customer's jobs. It keeps those whose
                    // ShortDescription contains "gate repair" in any letter case.
                    if (reload)
                    {
                        Jobs =  _JobSearchCache.Where(a => a.ShortDescription.IndexOf(
                                                        filter, StringComparison.OrdinalIgnoreCase) >= 0).ToObservableCollection();
                    }
                }
                else
                {
                    Jobs = _JobSearchCache.Where(a => a.ShortDescription.IndexOf(
                                                        filter, StringComparison.OrdinalIgnoreCase) >= 0).ToObservableCollection();
                }

                // True only when the list being shown is empty.
                IsNotEmptyData = Jobs.Count > 0 ? false : true;

                OnPropertyChanged(nameof(Jobs));
            }
            catch (Exception ex)
            {
                await ActivityLogger.WriteErrorAsync("High",
                                                        Logger,
                                                        "LoadJobs",
                                                        ex.Message);

            }
        }

        async Task CreateJobClick()
        {
                // Uses the customer passed to the constructor, so no selection check is needed
                // here.
                var jobListViewDetailModel = new JobListViewDetailModel(_pageService) { SelectedCustomer = _customer };
                var jobListViewDetail = new JobListViewDetail(jobListViewDetailModel);

                jobListViewDetailModel.JobListViewSaved += (object source, JobListViewDetailModel job) =>
                {
                    SelectCustomer(job.SelectedCustomer);
                    _SelectedCustomer = job.SelectedCustomer;

                    _pageService.PopAsync();

                    // The reload runs on the thread pool with reload = true, which forces a fresh
                    // fetch even though the filter text is not empty.
                    Task.Run(async () => { await LoadJobs(job.JobDescription, true); });
                };

                await _pageService.PushAsync(jobListViewDetail);

        }

        /// <summary>
        /// Null picks are ignored. The event passes this view model as the sender and the job as
        /// its argument.
        /// </summary>
        private void SelectJob(Job job)
        {
            if (job == null)
                return;
            SelectedJob = job;

            if (JobSelected != null)
                JobSelected(this, job);
        }
    }

}
