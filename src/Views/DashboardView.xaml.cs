/*
 * Code-behind for a Xamarin.Forms dashboard page: the constructor creates a page service, hands it
 * to a new DashboardViewModel and makes that view model the page's binding context. Each click
 * handler then runs one command on the view model with a null parameter, so the navigation and
 * logout behaviour live in the view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Auth;

using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardView : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {

        private IPageService _pageService;

        public DashboardView()
        {
            InitializeComponent();

            // Created before the view model because the view model's constructor receives it.
            this._pageService = new PageService();

            var vm = new MobileTime_vNext.ViewModels.DashboardViewModel(this._pageService);

            // Goes through the ViewModel setter, which assigns BindingContext, so XAML bindings
            // resolve against vm.
            this.ViewModel = vm;
        }

        /// <summary>
        /// The getter casts BindingContext with "as", so it returns null if the context is replaced
        /// with another type, and the click handlers would then throw.
        /// </summary>
        public DashboardViewModel ViewModel
        {
            get { return BindingContext as DashboardViewModel; }
            set { BindingContext = value; }
        }

        void OnJobListView_Clicked(object sender, EventArgs e)
        {
            // Handlers call Execute directly without checking CanExecute first.
            this.ViewModel.CommandViewJobList.Execute(null);
        }

        private void UserStatus_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandUserStatusChange.Execute(null);
        }

        private void JobStatus_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandViewJobInView.Execute(null);
        }

        void MileageLog_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandViewVehicelMileage.Execute(null);
        }

        void TaskSearch_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandViewTaskSearch.Execute(null);
        }

        private void WriteLog_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandWriteLoggs.Execute(null);
        }

        private void CallStatus_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.OnCallStatusCommand.Execute(null);
        }

        void OnLogout_Clicked(object sender, EventArgs e)
        {
            this.ViewModel.CommandClearCredintials.Execute(null);
        }
    }
}
