/*
 * Backs an asset detail page where the user sets an asset's location, optionally tied to a
 * customer and a job, and saves it through AssetStore.UpdateAssetLocation with the app's auth
 * token. The constructor wires three commands to Save, the customer search and the job search.
 * Each search pushes its own page through the shared page service and writes the chosen item back
 * into SelectedCustomer or SelectedJob, which Save then reads. The job search only opens once a
 * customer has been chosen.
 */
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MobileTime_vNext.ViewModels;
using System.Windows.Input;
using Xamarin.Auth;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class AssetDetailViewModel: BaseViewModel
    {
        /// <summary>
        /// Page service used for every alert and for pushing and popping the search pages; it is
        /// also handed on to the search view models and views.
        /// </summary>
        IPageService _pageService;
        public ICommand CommndSave;
        public ICommand CommandShowCusomerSearch;

        public ICommand CommandJobSearchView;

        private Asset selectedAsset;
        public Asset SelectedAsset
        {
            get => selectedAsset;
            set
            {
                selectedAsset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised after a successful save and carries the selected customer, which can be null.
        /// </summary>
        public event EventHandler<Customer> AssetSaved;
     
        public ObservableCollection<Customer> Customers { get; private set; } = new ObservableCollection<Customer>();

        private Customer _SelectedCustomer;
        public Customer SelectedCustomer
        {
            get => _SelectedCustomer;
            set
            {
                _SelectedCustomer = value;
                OnPropertyChanged();
            }
        }

        private string _LocationText;
        public string LocationText
        {
            get => _LocationText;
            set
            {
                _LocationText = value;
                OnPropertyChanged();
            }
        }


        private Job _SelectedJob;
        public Job SelectedJob
        {
            get => _SelectedJob;
            set
            {
                _SelectedJob = value;
                OnPropertyChanged();
            }
        }


        bool isLoading = false;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Source name passed to ActivityLogger when a save throws.
        /// </summary>
        public string Logger = "MobileTime_vNext.ViewModels.AssetDetailViewModel";

        /// <summary>
        /// Each command wraps an async method in an async lambda, so Execute returns before that
        /// method's awaited work finishes.
        /// </summary>
        public AssetDetailViewModel(IPageService pageService)
        {
            _pageService = pageService;

            CommndSave = new Command(async () =>
            {

                await Save();

            });

            CommandShowCusomerSearch = new Command(async () =>
            {
                await ShowCusomerSearch();
            });

            CommandJobSearchView = new Command(async () =>
            {
                await ShowJobSearchView();
            });

        }

        /// <summary>
        /// The checks run in order: an asset must be selected, then LocationText must be non-empty.
        /// The first check that fails shows its alert, and no store call is made. IsLoading is set
        /// true only around the store call and is reset to false on every exit path, including the
        /// exception handler.
        /// </summary>
        public async Task Save()
        {
            try
            {
                if (SelectedAsset != null)
                {
                    if (!String.IsNullOrEmpty(LocationText))
                    {
                        IsLoading = true;
                        // A missing customer or job is sent as 0; for example, with no customer
                        // and a job whose ID is 7, the call gets customer 0 and job 7.
                        bool results = await AssetStore.UpdateAssetLocation(
                            App.AuthToken,
                            selectedAsset.ID,
                            (SelectedCustomer != null ? SelectedCustomer.NameID : 0),
                            LocationText,
                            (SelectedJob != null ? SelectedJob.ID : 0)
                            );
                        if (results)
                        {
                            IsLoading = false;
                            // Listeners learn of the save only through this event; on success no
                            // alert is shown here.
                            AssetSaved?.Invoke(this, SelectedCustomer);
                        }
                        else
                        {
                            IsLoading = false;
                            await _pageService.DisplayAlert("Asset", "Save failed", "OK");
                        }
                    }
                    else
                    {
                        IsLoading = false;
                        await _pageService.DisplayAlert("Asset", "Location is required", "OK");
                    }
                }
                else
                {
                    IsLoading = false;
                    await _pageService.DisplayAlert("Asset", "Asset not selected", "OK");
                }
            }
            catch (Exception e)
            {
                IsLoading = false;
                // Any exception from the store call is logged with its message only and then shown
                // to the user as a plain save failure.
                await ActivityLogger.WriteErrorAsync("High", Logger, "SaveAsset", e.Message);
                await _pageService.DisplayAlert("Asset", "Save failed", "OK");
            }

        }

        /// <summary>
        /// A new view model and view are built on each call, so no search state carries over
        /// between visits.
        /// </summary>
        public async Task ShowCusomerSearch()
        {
            CustomerSearchViewModel customerSearchViewModel = new CustomerSearchViewModel(_pageService);
            CustomerSearchView AssetCustomerSearch = new CustomerSearchView(customerSearchViewModel, _pageService);
            // The handler is attached before the page is pushed; a pick sets SelectedCustomer and
            // pops the search page off the stack.
            customerSearchViewModel.CustomerSelected += (object source, Customer customer) =>
            {
                SelectedCustomer = customer;
                _pageService.PopAsync();
            };

            await _pageService.PushAsync(AssetCustomerSearch);
        }

        /// <summary>
        /// Ignores null, so a null argument never wipes an existing customer.
        /// </summary>
        private void SelectCustomer(Customer customer)
        {
            if (customer == null)
                return;
            SelectedCustomer = customer;
        }

        /// <summary>
        /// Refuses to open without a customer, because the job search view model is built from
        /// SelectedCustomer. A picked job replaces SelectedJob and pops the page.
        /// </summary>
        private async Task ShowJobSearchView()
        {
            if (SelectedCustomer != null)
            {
                JobsSearchViewModel jobsearchViewModel = new JobsSearchViewModel(SelectedCustomer, _pageService);
                JobSearchView jobView = new JobSearchView(jobsearchViewModel, _pageService);
                jobsearchViewModel.JobSelected += (object source, Job job) =>
                {
                    SelectedJob = job;
                    _pageService.PopAsync();
                };

                await _pageService.PushAsync(jobView);
            }
            else
            {
                await _pageService.DisplayAlert("Asset", "A Selected Customer is Required", "OK");
            }
        }
    }
}
