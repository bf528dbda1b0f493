/*
 * View model for an asset screen. At construction it loads asset types from AssetStore using
 * App.AuthToken. Choosing a type stores it and loads that type's assets, and choosing an asset
 * stores it for editing. Loads replace the collections rather than filling them, so each
 * replacement raises its own property-changed notification for bindings to pick it up. Editing
 * pushes a detail page, and a save on that page pops it and reloads the current type's assets.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MobileTime_vNext.Classes;
using MobileTime_vNext.Services;
using MobileTime_vNext.Views;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.ViewModels
{
    public class AssetViewModel : BaseViewModel
    {
        IPageService _pageService;

        public ICommand CommandSelectAsset;
        public ICommand CommandSelectAssetType;
        public ICommand CommandEditAsset;
        public ICommand CommandLoadAssetTypes;
        public ICommand CommandLoadAssetsByType;
        public ICommand CommandRefreshAssetsByType;

        public ObservableCollection<Models.AssetType> AssetTypes { get; private set; } = new ObservableCollection<Models.AssetType>();
        public ObservableCollection<Models.Asset> Assets { get; private set; } = new ObservableCollection<Models.Asset>();

        public string Logger = "MobileTime_vNext.ViewModels.AssetViewModel";

        public AssetViewModel(IPageService pageService)
        {
            _pageService = pageService;

            CommandSelectAsset = new Command<Asset>(async (asset) => { await SelectAsset(asset); });
            CommandSelectAssetType = new Command<AssetType>(async (assettype) => { await SelectAssetType(assettype); });
            CommandEditAsset = new Command(async () => { await EditAsset(); });
            CommandLoadAssetTypes = new Command(async () => { await LoadAssetTypes(); });
            CommandLoadAssetsByType = new Command(async () => { await LoadAssetsByType(); });
            // Refresh runs the same load as CommandLoadAssetsByType.
            CommandRefreshAssetsByType = new Command(async () => { await LoadAssetsByType(); });

            // A constructor cannot await, so the first type load is queued on the main thread, and
            // the view model exists before any types arrive.
            Device.BeginInvokeOnMainThread(async () => { await LoadAssetTypes(); });
        }

        private async Task LoadAssetTypes()
        {
            // Assets is cleared in place, while AssetTypes becomes a new collection that bindings
            // see only after the notification below.
            Assets.Clear();
            AssetTypes = (await AssetStore.ReturnAssetTypes(App.AuthToken)).ToObservableCollection();
            
            // update categories
            OnPropertyChanged("AssetTypes");
            OnPropertyChanged("Assets");
        }

        private async Task LoadAssetsByType()
        {
            // With no type selected nothing is fetched and Assets keeps its current contents.
            if(SelectedAssetType != null)
            {
                Assets = (await AssetStore.ReturnAssets(App.AuthToken, SelectedAssetType.Name)).ToObservableCollection();
                OnPropertyChanged("Assets");
            }
        }

        /// <summary>
        /// Contains no await, so it completes synchronously; null arguments are ignored.
        /// </summary>
        public async Task SelectAsset(Asset asset)
        {
            if (asset == null)
            {
                return;
            }

            SelectedAsset = asset;
        }

        public async Task SelectAssetType(AssetType assettype)
        {
            if (assettype == null)
            {
                return;
            }

            // The type must be stored first because LoadAssetsByType reads SelectedAssetType.
            SelectedAssetType = assettype;
            await LoadAssetsByType();
        }


        private Asset _SelectedAsset;
        public Asset SelectedAsset
        {
            get { return this._SelectedAsset; }
            set
            {
                this._SelectedAsset = value;
                OnPropertyChanged("SelectedAsset");
            }
        }

        private AssetType _SelectedAssetType;
        public AssetType SelectedAssetType
        {
            get { return this._SelectedAssetType; }
            set
            {
                this._SelectedAssetType = value;
                OnPropertyChanged("SelectedAssetType");
            }
        }



        public async Task EditAsset()
        {
            var model = new AssetDetailViewModel(_pageService);

            model.SelectedAsset = SelectedAsset;

            var view = new AssetDetailView(model);

            // Push page on main thread  as causes app to crash
            Device.BeginInvokeOnMainThread(async () =>
            {

                // Each EditAsset call builds a new detail model, so this handler belongs to that
                // page only; on save it closes the page and reloads the selected type's assets.
                model.AssetSaved += async (source, customer) => {
                    await _pageService.PopAsync();
                    await LoadAssetsByType();
                };

                // The handler is attached before the push, so any save raised by the page reaches
                // it.
                await _pageService.PushAsync(view);

                
            });
        }
    }
}
