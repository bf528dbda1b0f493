/*
 * Shows vendors that match typed text. It keeps the last server result in a cache and filters that
 * list locally, raises VendorSelected when a vendor is picked, and opens a vendor creation page.
 * LoadVendors decides on each call whether to ask the server: an empty filter with a known
 * position fetches by coordinates, a filter shorter than two characters fetches again by text, and
 * a longer filter only narrows the cached list. Creating a vendor reloads the cache with the new
 * name and pops the creation page.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class VendorSearchViewModel : BaseViewModel
    { 
        #region Properties
        private readonly IPageService _pageService;

        public ObservableCollection<Vendor> Vendors { get; private set; } = new ObservableCollection<Vendor>();

        /// <summary>
        /// Last list returned by VendorStore.GetVendors; filters of two or more characters search
        /// only this list.
        /// </summary>
        private List<Vendor> _VendorSearchCache = new List<Vendor>();

        private Vendor _SelectedVendor;
        public Vendor SelectedVendor
        {
            get { return _SelectedVendor; }
            set 
            {
                _SelectedVendor = value;
                OnPropertyChanged("SelectedVendor");
            }
        }

        /// <summary>
        /// LoadVendors sets this to true when Vendors ends up empty and to false when it has rows.
        /// It is also false while a load runs.
        /// </summary>
        private bool _IsNotEmptyData;
        public bool IsNotEmptyData 
        { 
            get { return _IsNotEmptyData; }
            set
            {
                _IsNotEmptyData = value; 
                OnPropertyChanged("IsNotEmptyData");
            }
        }
        #endregion

        #region Command
        public System.Windows.Input.ICommand CommandSelectVendor { protected set; get; }
        public System.Windows.Input.ICommand CommandLoadVendors { protected set; get; }
        public System.Windows.Input.ICommand CommandCreateVendor { protected set; get; }
        public System.Windows.Input.ICommand CommandRefreshVendor { protected set; get; }
        #endregion

        #region Events
        public event EventHandler<Vendor> VendorSelected;
        #endregion

        #region Singleton
        public string Logger = "MobileTime.ModelViews.VendorSearchViewModel";
        public VendorSearchViewModel( IPageService pageService )
        {
            _pageService = pageService;

            CommandSelectVendor = new Command<Vendor>(
                async(vm) => 
                {
                    await SelectVendor( vm );
                });

            CommandLoadVendors = new Command<string>(
                async(filter) => 
                {
                    await LoadVendors( filter,  App.CurrentPosition?.Longitude ?? 0, App.CurrentPosition?.Latitude ?? 0 );
                });

            CommandCreateVendor = new Command(
                async() => 
                {
                    await CreateVendor();
                });

            CommandRefreshVendor = new Command<string>(
                async(filter) => 
                {
                    await RefreshVendor( filter );
                });

            // Initial load with coordinates 0, 0. With no known position, the empty filter takes
            // the text branch, where it matches every name because IndexOf of an empty string
            // returns 0.
            Device.BeginInvokeOnMainThread( async () => 
            {
                await LoadVendors("", 0, 0 );
            });           
        }

        /// <summary>
        /// Calls LoadVendors with coordinates 0, 0; the extra notification repeats the one
        /// LoadVendors raises.
        /// </summary>
        public async Task RefreshVendor(string filter)
        {
            try 
            {
                await LoadVendors( filter, 0, 0 );
                OnPropertyChanged("Vendors");
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "LoadCustomers", innerEx.Message);
            }
        }

        public async Task LoadVendors(string filter, double Longitude = 0.0f, double Latitude = 0.0f) 
        {
            try 
            {
                IsNotEmptyData = false;
                // Position known and no text: the server list for the given coordinates replaces
                // the cache and is shown unchanged.
                if(App.CurrentPosition != null && string.IsNullOrEmpty(filter))
                {
                    // initial load
                    this._VendorSearchCache.Clear();
                    this._VendorSearchCache = await VendorStore.GetVendors(App.AuthToken, "", Longitude, Latitude );
                
                    Vendors = this._VendorSearchCache.ToObservableCollection();
                    
                }
                else
                {
                    // Example: typing "a" fetches the server's matches for "a". Typing "ab" then
                    // skips the server and narrows that cached list.
                    if( filter.Length < 2) 
                    {   
                        this._VendorSearchCache.Clear();
                        this._VendorSearchCache = await VendorStore.GetVendors(App.AuthToken, filter, 0, 0 );
                    }

                    // Case-insensitive substring match, so "ac" matches both "Acme" and "Pacific".
                    IEnumerable<Vendor> filteredlist = this._VendorSearchCache.Where(a => a.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 );

                    Vendors = filteredlist.ToObservableCollection();
                }

                IsNotEmptyData = this.Vendors.Count > 0 ? false : true;
                OnPropertyChanged("Vendors");
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "LoadCustomers", innerEx.Message);
            }
        }

        /// <summary>
        /// Ignores null; otherwise records the vendor and passes it to the VendorSelected
        /// subscribers.
        /// </summary>
        private async Task SelectVendor( Vendor vendor )
        {
            if( vendor == null )
                return;

            this.SelectedVendor = vendor;

            VendorSelected?.Invoke( this, vendor);
        }

        /// <summary>
        /// Opens VendorDetailView. After a save, the handler refetches the cache by the new name,
        /// shows it through LoadVendors, and pops the detail page.
        /// </summary>
        private async Task CreateVendor()
        {
            var viewmodel     = new VendorDetailViewModel( _pageService );
            var view          = new VendorDetailView( viewmodel );

            viewmodel.VendorSaved += async ( source, VendorName ) =>
            {
                this._VendorSearchCache = await VendorStore.GetVendors(App.AuthToken, VendorName, 0, 0 );
                // With a name of two or more characters, this filters the cache fetched just
                // above; a shorter name causes another fetch.
                await LoadVendors( VendorName, 0, 0 );
                await _pageService.PopAsync();                
            };

            await _pageService.PushAsync( view );           
        }
        #endregion
    }
}
