/*
 * Code-behind for an asset detail page that hands its behaviour to an AssetDetailViewModel stored
 * as the BindingContext. Its handlers pass button clicks and entry focus on to view model
 * commands, and copy the location text into the view model. Every handler uses ViewModel, so the
 * constructor must receive a non-null view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AssetDetailView : ContentPage
	{
		public AssetDetailView(AssetDetailViewModel viewModel)
		{
			InitializeComponent();
			ViewModel = viewModel;
		}

        protected override void OnAppearing() {
            base.OnAppearing();
        }

		/// <summary>
		/// Returns null if BindingContext holds any other type.
		/// </summary>
		public AssetDetailViewModel ViewModel
		{
			get { return BindingContext as AssetDetailViewModel; }
			set { BindingContext = value; }
		}



		private void Save_Clicked(object sender, EventArgs e)
		{
            ViewModel.CommndSave.Execute(null);

		}

		/// <summary>
		/// Focusing the entry opens the search, as the reset button does.
		/// </summary>
		private void TxtDestinLocationName_Focused(object sender, FocusEventArgs e)
		{
            ViewModel.CommandShowCusomerSearch.Execute(null);
		}

		private void ResetLocation_Clicked(object sender, EventArgs e)
		{
			ViewModel.CommandShowCusomerSearch.Execute(null);
		}

		private void TxtLocation_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Runs on every keystroke.
            ViewModel.LocationText = txtLocation.Text;
		}

		private void SearchJob_Clicked(object sender, EventArgs e)
		{
			ViewModel.CommandJobSearchView.Execute(null);
		}

		private void TxtJob_Focused(object sender, FocusEventArgs e)
		{
            ViewModel.CommandJobSearchView.Execute(null);
		}
	}
}
