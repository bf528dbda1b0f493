/*
 * Code-behind for a vehicle mileage page that forwards each user action to a command on its view
 * model, which is held as the binding context. A "ResetMillageView" message re-runs the vehicle
 * form binding command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleMileageView : ContentPage
    {
        public VehicleMileageView()
        {
            InitializeComponent();

            // Only this constructor creates its own view model and subscribes to the reset
            // message.
            ViewModel = new VehicleMileageViewModel(new PageService());

            MessagingCenter.Subscribe<string>("Foo", "ResetMillageView", (sender) =>
            {
                this.ViewModel.CommandBindVehicleForm.Execute(null);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
        }

        public VehicleMileageView(VehicleMileageViewModel viewModel, IPageService _pageService)
        {
            this.InitializeComponent();
            this.ViewModel = viewModel;


            
        }

        public VehicleMileageViewModel ViewModel
        {
            // Reads and writes go through BindingContext, so XAML bindings and this property share
            // one object.
            get => BindingContext as VehicleMileageViewModel;
            set => BindingContext = value;
        }

        private void SearchVehicle_Clicked(object sender, EventArgs e)
        {
            
            
        }

        private void SearchCustomer_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandCustomerSearchView.Execute(null);
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandSaveMileage.Execute(null);
        }

        void BindablePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection runs no command; otherwise the item is cast to Vehicle.
            if (PickerVehicles.SelectedItem != null){
                var selectedVehicle = (Vehicle)PickerVehicles.SelectedItem;
                ViewModel.CommandVehicleChange.Execute(selectedVehicle);
            }

        }
        private void PickerVehicles_Focused(object sender, FocusEventArgs e)
        {
            // Reloads vehicles on every focus, not once per page.
            ViewModel.CommandLoadVehicles.Execute(null);
        }
        private void EntOverride_Toggled(object sender, ToggledEventArgs e)
        {
            // Passes the switch's new state as the command parameter.
            ViewModel.CommandOverrideToggled.Execute(e.Value);
        }

    }
}
