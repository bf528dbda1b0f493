/*
 * Code-behind for a Xamarin.Forms page that holds its view model as the binding context and
 * forwards customer focus, customer search and create events to that view model's commands.
 */
using MobileTime_vNext.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobListViewDetail : ContentPage
    {
        /// <summary>
        /// The view model is set after InitializeComponent, so bindings resolve against controls
        /// the XAML has already built.
        /// </summary>
        public JobListViewDetail(JobListViewDetailModel _viewModel)
        {
            InitializeComponent();

            ViewModel = _viewModel;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // Only iOS gets a fixed description height of 28; other platforms keep the
                    // XAML layout.
                    JobDescription.HeightRequest = 28;
                    break;
                case Device.Android:
                    break;
                default:
                    break;
            }
        }

        public JobListViewDetailModel ViewModel
        {
            // Yields null when the binding context is some other type.
            get { return BindingContext as JobListViewDetailModel; }
            set
            {
                BindingContext = value;
            }
        }

        private void Customer_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the customer field opens the same customer search as the search button.
            ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void SearchCustomer_Clicked(object sender, System.EventArgs e)
        {
            ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void Create_Clicked(object sender, System.EventArgs e)
        {
            ViewModel.CommandCreateJob.Execute(null);
        }
    }
}
