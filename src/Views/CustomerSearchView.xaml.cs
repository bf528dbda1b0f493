/*
 * A customer search page whose handlers pass each user action to the view model held as its
 * binding context: typed text filters, a selected item is chosen, pull-to-refresh reloads, and
 * cancel pops the page through the page service. On appearing it puts focus in the search box.
 */
using MobileTime_vNext.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerSearchView : ContentPage
    {
        #region properties
        /// <summary>
        /// Used only to pop this page when cancel is clicked.
        /// </summary>
        private IPageService _pageService;
        #endregion

        #region constructors
        public CustomerSearchView(CustomerSearchViewModel _viewModel, IPageService pageService)
        {
            this._pageService = pageService;
            // Set before InitializeComponent, so bindings created from the XAML start with this
            // view model as their context.
            ViewModel = _viewModel;
            InitializeComponent();
        }
        #endregion

        #region overiding methods
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(async () =>
            {
                CustomerSearchText.Focus();
            });
        }
        #endregion

        #region methods
        #endregion

        #region command bindings
        public CustomerSearchViewModel ViewModel
        {
            // Yields null if the binding context holds another type, and the handlers below would
            // then throw.
            get => BindingContext as CustomerSearchViewModel;
            set => BindingContext = value;
        }
        #endregion

        #region ui events
        private void CustomerList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The command gets the raw item, which is null when the selection is cleared.
            ViewModel.CommandSelectCustomer.Execute(e.SelectedItem);
        }

        private void OnCustomerSearch(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change with the entry's full current text.
            ViewModel.CommandFilterCompany.Execute(CustomerSearchText.Text);
        }

        private async void OnCancelClick(object sender, EventArgs e)
        {
            await _pageService.PopAsync();
        }

        private void OnCustomerList_Refreshing(object sender, EventArgs e)
        {
            // The spinner is switched off at once, so it does not wait for the reload to finish.
            CustomerList.IsRefreshing = false;
            ViewModel.CommandRefreshCustomer.Execute(null);
        }
        #endregion
    }
}
