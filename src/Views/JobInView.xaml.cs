/*
 * Code-behind for a job clock-in page. It sets the given view model as the page's BindingContext
 * and sends focus and click events to that view model's commands. When clock-out controls are
 * hidden, it fills the start date and time with the current moment. It also sets a layout height
 * for iOS and for Android. Focusing the job field opens the job search only once a customer is
 * selected.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobInView : ContentPage
    {

        IPageService _pageService;
        public JobInView(JobInViewModel viewModel, IPageService pageService)
        {
            _pageService = pageService;
            // The named controls used below are only assigned by InitializeComponent, so this call
            // must come before they are touched.
            InitializeComponent();
            this.ViewModel = viewModel;
            if (!viewModel.ShowClockOutControls)
            {
                // The date and the time of day are set separately, because the date picker and the
                // time picker are two controls.
                JobStartDate.Date = DateTime.Now;
                JobStartTime.Time = DateTime.Now.TimeOfDay;
            }
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    this.Lunch.HeightRequest = 28;
                    break;
                case Device.Android:
                    this.StackFormLayout.HeightRequest = 830;
                    break;
            }
        }


        public JobInViewModel ViewModel
        {
            // If BindingContext is not a JobInViewModel, this returns null, and every handler
            // below would throw when it uses it.
            get { return BindingContext as JobInViewModel; }
            set { BindingContext = value; }
        }

        private void Logout_Clicked(object sender, EventArgs e)
        {

        }

        private void Customer_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the customer field runs the same command as the customer search button.
            this.ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void Job_Focused(object sender, FocusEventArgs e)
        {
            // Without a selected customer, an alert is shown instead of the job search. The alert
            // is not awaited, so the handler returns at once.
            if (this.ViewModel.SelectedCustomer != null)
                this.ViewModel.CommandJobSearchView.Execute(null);
            else
                DisplayAlert("Job", "Customer selection is required", "OK");
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandSaveJob.Execute(null);
        }

        private void SearchCustomer_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void SearchJob_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandJobSearchView.Execute(null);
        }

        private void OnJobExpense_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandJobExpense.Execute(null);
        }


        private void OnMaterialList_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandMaterialListView.Execute(null);
        }
    }
}
