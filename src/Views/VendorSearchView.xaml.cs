/*
 * Code-behind for a vendor search page that forwards its UI events to commands on the
 * VendorSearchViewModel held as its BindingContext. Typing and pull-to-refresh reload vendors with
 * the search text, while tapping create and selecting a list item run their matching commands.
 */
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendorSearchView : ContentPage
    {
        public VendorSearchView(VendorSearchViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            
        }

        /// <summary>
        /// Focus on the search box is requested after a 100 ms pause and is queued onto the main
        /// thread, where UI elements must be touched.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await System.Threading.Tasks.Task.Delay(100);
            Device.BeginInvokeOnMainThread(() => SearchText.Focus());
        }

        public VendorSearchViewModel ViewModel
        {
            // Returns null if the BindingContext is not a VendorSearchViewModel.
            get { return BindingContext as VendorSearchViewModel; }
            set { BindingContext = value; }
        }

        void OnVendorSearch(object sender, TextChangedEventArgs e)
        {
            ViewModel.CommandLoadVendors.Execute(e.NewTextValue);
        }
        private void OnCreate_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandCreateVendor.Execute(null);
        }
        void VendorList_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and in that case null is passed
            // to the command.
            Models.Vendor Selected = (Models.Vendor)e.SelectedItem;
            ViewModel.CommandSelectVendor.Execute(Selected);
           
        }

        private void OnVendorList_Refreshing(object sender, EventArgs e)
        {
            // The refresh spinner is turned off straight away, then vendors reload using the
            // current text in the search box.
            VendorList.IsRefreshing = false;
            ViewModel.CommandLoadVendors.Execute(SearchText.Text);
        }
    }

}
