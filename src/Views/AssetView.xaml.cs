/*
 * Code-behind for a page that lists assets by type and passes user actions to an AssetViewModel,
 * which it builds with a new PageService and sets as the binding context. A "ResetAssetView"
 * string message reloads the asset types through the view model. The event handlers turn list,
 * menu-item and picker events into view model command calls.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileTime_vNext.ViewModels;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetView : ContentPage
    {
        public AssetView()
        {
            InitializeComponent();

            var viewModel = new AssetViewModel(new PageService());
            ViewModel = viewModel;

            // The lambda reads ViewModel when the message arrives, so it uses whatever view model
            // is bound at that moment.
            MessagingCenter.Subscribe<string>("Foo", "ResetAssetView",
                sender =>
                {
                    ViewModel.CommandLoadAssetTypes.Execute(null);
                });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// view model implementation as binding context
        /// </summary>
        public AssetViewModel ViewModel
        {
            // Backed by BindingContext, so XAML bindings and these handlers share one view model;
            // the 'as' cast yields null if another object is bound.
            get { return BindingContext as AssetViewModel; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// event method for asset list selection
        /// 
        /// send selected asset to view model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssetList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A selection that is not an Asset, such as a cleared selection, reaches the command
            // as null.
            ViewModel.CommandSelectAsset.Execute(e.SelectedItem as Asset);
        }

        private void EditMenuItem_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The asset from the menu item's parameter is selected first, so the parameterless
            // edit command runs after that selection.
            ViewModel.CommandSelectAsset.Execute(menuItem.CommandParameter);
            ViewModel.CommandEditAsset.Execute(null);
        }

        private void PickerAssets_Focused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// event method for asset type selection
        ///
        /// send selected asset type to view model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PickerAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            var selectedItem = picker.SelectedItem;

            // With no picker selection or a non-AssetType item, the command receives null.
            ViewModel.CommandSelectAssetType.Execute(selectedItem as AssetType);
        }

        private void AssetList_Refreshing(object sender, EventArgs e)
        {
            // The refresh indicator is cleared at once, before the reload command runs, not when
            // it finishes.
            AssetList.IsRefreshing = false;
            ViewModel.CommandRefreshAssetsByType.Execute(null);
        }
    }
}
