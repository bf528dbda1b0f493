/*
 * Drives the job list for one chosen customer. The user picks a customer on a pushed search page,
 * then the list loads that customer's jobs from JobStore, and typed filters narrow the cached
 * result locally. _SelectedCustomer is the state every command depends on: without it, loading
 * does nothing and creating a job shows an alert. Customer search and job creation follow the same
 * steps: push a page, subscribe to its result event, pop back, and reload the list on the main
 * thread. CanCreateJob comes from the CreateJob claim, read once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using MobileTime_vNext.Classes;

namespace MobileTime_vNext.ViewModels
{
    public class JobListViewModel : BaseViewModel
    {
        private IPageService _pageService;
        bool _isDataLoaded = false;
        public ICommand CommandCustomerSearchView;
        public ICommand CommandJobSearch;
        public ICommand CommandAddNewJob;
        public ICommand CommandListRefresh;
        Customer _SelectedCustomer;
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

        string Logger = "MobileTime.ModelViews.JobListViewModel";

        List<Customer> _CustomerSearchCache = new List<Customer>();
        public ObservableCollection<Customer> Customers { get; private set; } = new ObservableCollection<Customer>();

        /// <summary>
        /// Holds the last full fetch for the selected customer. Filter searches run against this
        /// cache, not the server, so they only see jobs from the latest unfiltered load.
        /// </summary>
        List<Job> _JobSearchCache = new List<Job>();
        public ObservableCollection<Job> Jobs { get; private set; } = new ObservableCollection<Job>();

        public JobListViewModel(IPageService pageService)
        {
            _pageService = pageService;

            CommandCustomerSearchView = new Command(async () => await ShowCustomerSearchView());
            CommandJobSearch = new Command<string>(async (string filter) => { await LoadJobs(filter); });
            CommandAddNewJob = new Command(async () => await CreateJob());

            CommandListRefresh = new Command(async () => await ListRefresh());


            // App.APPCLAIMS is read once at construction, so later changes to the claims do not
            // update CanCreateJob. Only the exact value "3" sets it true; any other value, or no
            // claim at all, leaves it false.
            var CanCreateJobClaim = App.APPCLAIMS.Where(ac => ac.Key.Equals("CreateJob")).ToList();

            if (CanCreateJobClaim.Count > 0)
            {
                if (CanCreateJobClaim.First().Value.Equals("3"))
                    CanCreateJob = true;
            }
        }

        async Task ListRefresh()
        {
            await LoadJobs("");
        }
        /// <summary>
        /// A null or empty filter refetches from the server and replaces the cache. Any other text
        /// filters the cache with a case-insensitive substring match on ShortDescription; for
        /// example, "pump" matches "Replace Pump".
        /// </summary>
        async Task LoadJobs(string filter)
        {
            try
            {
                // Reset first, so an exception or an unselected customer leaves it false.
                IsNotEmptyData = false;

                if (_SelectedCustomer != null)
                {
                    if (string.IsNullOrEmpty(filter))
                    {
                        _JobSearchCache.Clear();

                        _JobSearchCache = await JobStore.GetJobsAsync(App.AuthToken, _SelectedCustomer.Name, "", "");

                        // Jobs is replaced rather than updated in place, so the explicit
                        // notification below is what lets bound views pick up the new collection.
                        Jobs = _JobSearchCache.ToObservableCollection();
                    }
                    else
                    {
                        Jobs = _JobSearchCache.Where(a => a.ShortDescription.IndexOf(
                                                        filter, StringComparison.OrdinalIgnoreCase) >= 0).ToObservableCollection();
                    }

                    // Ends true only when the resulting list is empty.
                    IsNotEmptyData = Jobs.Count > 0 ? false : true;

                    OnPropertyChanged(nameof(Jobs));
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and Jobs keeps whatever it held before.
                await ActivityLogger.WriteErrorAsync("High",
                                                        Logger,
                                                        "LoadJobs",
                                                        ex.Message);

            }
        }

        async Task CreateJob()
        {
            if (_SelectedCustomer != null)
            {
                // The detail model receives the current customer up front, so its customer check
                // in OnCreate passes.
                var jobListViewDetailModel = new JobListViewDetailModel(_pageService) { SelectedCustomer = _SelectedCustomer };
                var jobListViewDetail = new JobListViewDetail(jobListViewDetailModel);

                // source here is the EventArgs that the detail model passes; job is the detail
                // model itself.
                jobListViewDetailModel.JobListViewSaved += (object source, JobListViewDetailModel job) =>
                {
                    SelectCustomer(job.SelectedCustomer);
                    _SelectedCustomer = job.SelectedCustomer;

                    // The detail page is popped and a full reload is queued on the main thread, so
                    // the new job appears without a manual refresh.
                    _pageService.PopAsync();

                    Device.BeginInvokeOnMainThread(async () => { await LoadJobs(""); });
                };

                await _pageService.PushAsync(jobListViewDetail);
            }
            else
            {
                await _pageService.DisplayAlert("Create Job", "Customer select is required for this action", "OK");
            }

        }

        /// <summary>
        /// The handler is attached before the page is pushed, so a selection made on that page
        /// always reaches it.
        /// </summary>
        public async Task ShowCustomerSearchView()
        {
            var customerSearchViewModel = new CustomerSearchViewModel(_pageService);
            var customerSearchView = new CustomerSearchView(customerSearchViewModel, _pageService);

            customerSearchViewModel.CustomerSelected += (object source, Customer customer) =>
            {
                SelectCustomer(customer);

                _SelectedCustomer = customer;

                _pageService.PopAsync();

                Device.BeginInvokeOnMainThread(async () => { await LoadJobs(""); });
            };
            
            await _pageService.PushAsync(customerSearchView);
        }

        /// <summary>
        /// Sets the backing field and raises the notification directly, with the same effect as the
        /// CustomerName setter. A null customer leaves the name unchanged.
        /// </summary>
        private void SelectCustomer(Customer customer)
        {
            if (customer == null)
                return;

            _CustomerName = customer.Name;

            OnPropertyChanged(nameof(CustomerName));
        }

    }
}
