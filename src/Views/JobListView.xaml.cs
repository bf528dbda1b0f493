/*
 * A Xamarin.Forms page whose code-behind forwards list refreshes, customer field focus and button
 * taps to commands on a JobListViewModel kept in the page's BindingContext.
 */
using System;
using MobileTime_vNext.ViewModels;
using MobileTime_vNext.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobListView : ContentPage
    {
        /// <summary>
        /// Builds its own view model and sets the add button's enabled state from CanCreateJob only
        /// once, at construction.
        /// </summary>
        public JobListView()
        {
            InitializeComponent();
            ViewModel = new JobListViewModel(new PageService());
            AddNewJob.IsEnabled = ViewModel.CanCreateJob;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not touch AddNewJob's enabled state.
        /// </summary>
        public JobListView(JobListViewModel viewmodel)
        {
            InitializeComponent();
            ViewModel = viewmodel;
        }

        public JobListViewModel ViewModel
        {
            // Returns null if the context is not a JobListViewModel, so the handlers below need
            // one to be set.
            get { return this.BindingContext as JobListViewModel; }
            set { this.BindingContext = value; }
        }

        private void JobList_Refreshing(object sender, EventArgs e)
        {
            ViewModel.CommandJobSearch.Execute(null);
        }

        /// <summary>
        /// Focusing the customer field opens the same customer search as the search button.
        /// </summary>
        private void Customer_Focused(object sender, FocusEventArgs e)
        {
            ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void SearchCustomer_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void OnAddJob_Click(object sender, System.EventArgs e)
        {
            ViewModel.CommandAddNewJob.Execute(null);
        }

        private void ListItems_Refreshing(object sender, System.EventArgs e)
        {
            ViewModel.CommandListRefresh.Execute(null);
            // The refresh indicator is cleared as soon as Execute returns.
            JobList.IsRefreshing = false;
        }
    }
}
