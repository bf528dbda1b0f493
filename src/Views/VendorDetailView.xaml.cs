/*
 * Shows a vendor detail page bound to the supplied view model, and sends the save button's click
 * to that view model's create-vendor command.
 */
using System;

using MobileTime_vNext.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendorDetailView : ContentPage
    {
        public VendorDetailView(VendorDetailViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
        }

        public VendorDetailViewModel ViewModel
        {
            // There is no separate field: this reads and writes BindingContext, so the getter
            // returns null if BindingContext holds a different type.
            get => BindingContext as VendorDetailViewModel; set => BindingContext = value;
        }

        private void OnSave_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandCreateVendor.Execute(null);
        }
    }
}
