/*
 * Backs the job-creation form. The user picks a customer and types a description. OnCreate, run by
 * CommandCreateJob, creates a project for that customer, then a task under it, and raises
 * JobListViewSaved on success. Validation failures and exceptions end in an alert through the page
 * service instead of reaching the caller. IsLoading drives AreButtonsEnabled, so the form's
 * buttons are off while the two store calls run. SelectedCustomer has to be set before the command
 * runs; both job view models do this in an object initializer.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.ViewModels
{
    public class JobListViewDetailModel : BaseViewModel
    {
        private IPageService _PageService;
        private JobsSearchViewModel viewModel;
        public ICommand CommandCreateJob;
        public ICommand CommandCustomerSearchView;

        private string _CustomerName;
        private string _JobDescription;
        private Customer _SelectedCustomer;

        private bool isLoading;

        private bool _AreButtonsEnabled;

        public string CustomerName 
        { 
            get => _CustomerName;
            set
            {
                _CustomerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }
        public string JobDescription
        {
            get => _JobDescription;
            set
            {
                _JobDescription = value;
                OnPropertyChanged(nameof(JobDescription));
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            // Setting this also sets AreButtonsEnabled to the opposite value, so one assignment
            // raises both change notifications.
            set
            {
                isLoading = value;
                AreButtonsEnabled = !IsLoading;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        public bool AreButtonsEnabled
        {
            get => _AreButtonsEnabled;
            set
            {
                _AreButtonsEnabled = value;
                OnPropertyChanged(nameof(AreButtonsEnabled));
            }
        }

        string Logger = "MobileTime.ModelViews.JobListViewDetailModel";

        public event EventHandler<JobListViewDetailModel> JobListViewSaved;

        public JobListViewDetailModel(IPageService pageService)
        {
            _PageService = pageService;
            // Assigned through the property rather than the field, so AreButtonsEnabled also
            // starts out true.
            IsLoading = false;

            CommandCreateJob = new Command(async () => await OnCreate());
        }


        /// <summary>
        /// The customer is checked first, so a missing customer is reported even when the
        /// description is also blank. The project is created before the task because the task call
        /// needs the returned project ID. An iResult of zero or less counts as failure.
        /// </summary>
        async Task OnCreate()
        {
            try
            {
                if (SelectedCustomer != null)
                {
                    if (!string.IsNullOrEmpty(JobDescription))
                    {
                        IsLoading = true;

                        int iResult = -1;
                        
                        long iProjectID = await ProjectStore.CreateProjectAsync(App.AuthToken,
                                                                                    SelectedCustomer.Name,
                                                                                    JobDescription);
                        iResult = await UserTaskStore.CreateTaskAsync(App.AuthToken,
                                                                                    iProjectID,
                                                                                    JobDescription);

                        if (App.VerboseLogging)
                            await ActivityLogger.WriteTraceAsync("Low",
                                                                    Logger,
                                                                    "OnCreate:" + iResult.ToString());

                        // Cleared before the result check, so the buttons come back on both the
                        // failure path and the success path.
                        IsLoading = false;

                        if (iResult <= 0)
                        {
                            await _PageService.DisplayAlert("Create Job", "Unable to create the job!", "OK");
                            return;
                        }

                        // With no subscriber the job is still created; only the notification is
                        // skipped.
                        if (JobListViewSaved == null)
                            return;

                        // The arguments go in as sender = a new EventArgs and e = this.
                        // Subscribers therefore read the saved model from the second parameter, as
                        // the job list view models do.
                        JobListViewSaved(new EventArgs(), this);
                    }
                    else
                    {
                        await _PageService.DisplayAlert("Create Job", "Job title is required!", "OK");
                    }
                }
                else
                {
                    await _PageService.DisplayAlert("Create Job", "A customer selection required!", "OK");
                }

            }
            catch (Exception ex)
            {
                // Reset here as well, because an exception from either store call skips the reset
                // above.
                IsLoading = false;
                await ActivityLogger.WriteErrorAsync("High",
                                        Logger,
                                        "UserStatusChange",
                                        ex.Message);
                await _PageService.DisplayAlert("Create Job", "Unable to create the job!", "OK");
            }

        }

        public Customer SelectedCustomer
        {
            get => _SelectedCustomer;
            set
            {
                _SelectedCustomer = value;
                // Also copies the customer's Name into CustomerName. The value must not be null,
                // since Name is read without a check.
                CustomerName = value.Name;
            }
        }

    }
}
