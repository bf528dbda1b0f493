using MobileTime_vNext.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSearchView : ContentPage
    {
        private IPageService _pageService;

        #region Public Methods
        public JobSearchView(JobsSearchViewModel viewModel, IPageService pageService)
        {
            InitializeComponent();
            _pageService = pageService;
            ViewModel = viewModel;
            Create.IsEnabled = viewModel.CanCreateJob;
        }
        #endregion

        #region Overridden Methods

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await Task.Delay(TimeSpan.FromMilliseconds(100));
            Device.BeginInvokeOnMainThread(async () =>
            {
                SearchText.Focus();
            });
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Property for instance of ViewModel.
        /// </summary>
        public JobsSearchViewModel ViewModel
        {
            get
            {
                return BindingContext as JobsSearchViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }
        #endregion

        #region Private Methods
       
        /// <summary>
        /// Method to handle job selection event.
        /// </summary>
        /// <param name="sender">Control object</param>
        /// <param name="e">Event data</param>
        private void JobList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ViewModel.CommandSelectJob.Execute(e.SelectedItem);
        }

        /// <summary>
        /// event handle to job search
        /// </summary>
        /// <param name="sender">Control object</param>
        /// <param name="e">Event data</param>
        private void OnJobSearch(object sender, TextChangedEventArgs e)
        {
            ViewModel.CommandFilterJob.Execute(SearchText.Text);
        }

        /// <summary>
        /// method to create a job
        /// </summary>
        /// <param name="sender">Control object</param>
        /// <param name="e">Event data</param>
        private void CreateJob_Clicked(object sender, EventArgs e)
        {
            ViewModel.OnCreateJobClick.Execute(null);
        }

        /// <summary>
        /// method to handle cancel event
        /// </summary>
        /// <param name="sender">Control object</param>
        /// <param name="e">Event data</param>
        private void OnCancelClick(object sender, EventArgs e)
        {
            _pageService.PopAsync();
        }
        #endregion
    }
}
