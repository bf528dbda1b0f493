/*
 * Code-behind for a page that shows a job's material list, keeps its view model as the
 * BindingContext, and reruns the view model's refresh command on pull-to-refresh.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileTime_vNext.ViewModels;
using MobileTime_vNext;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace MobileTime_vNext.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JobMaterialListView : ContentPage
	{
        public JobMaterialListViewModel ViewModel
        {
            // Returns null when the BindingContext holds anything other than a
            // JobMaterialListViewModel.
            get { return BindingContext as JobMaterialListViewModel; }
            set { BindingContext = value; }
        }
        void ListItems_Refreshing(object sender, EventArgs e)
        {
            ViewModel.CommandRefreshList.Execute(null);
            // Clears the refresh spinner as soon as Execute returns, whether or not the command's
            // work has finished.
            MaterialList.IsRefreshing = false;
        }

        public JobMaterialListView (JobMaterialListViewModel viewModel)
		{
			InitializeComponent ();
            // Assigned after InitializeComponent, so the bindings of the page's XAML resolve
            // against this view model.
            ViewModel = viewModel;
		}
	}
}
