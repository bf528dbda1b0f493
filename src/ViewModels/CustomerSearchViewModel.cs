/*
 * Loads customers for a search page and reports the one the user picks. An empty filter fetches
 * customers near App.CurrentPosition, and a one-character filter fetches from the server by that
 * text. Longer filters only narrow _CustomerSearchCache locally, so typing "b" and then "br" costs
 * one request. Every load replaces Customers and raises its change. Picking a customer sets
 * SelectedCustomer and then raises CustomerSelected for the page.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class CustomerSearchViewModel : BaseViewModel
    {
        #region Properties
        private readonly IPageService _pageService;

        public ObservableCollection<Customer> Customers { get; private set; } = new ObservableCollection<Customer>();

        private List<Customer> _CustomerSearchCache = new List<Customer>();

        private Customer _SelectedCustomer;
        public Customer SelectedCustomer
        {
            get { return _SelectedCustomer; }
            set
            {
                _SelectedCustomer = value;
                OnPropertyChanged("SelectedCustomer");
            }
        }
        #endregion

        #region Command
        public System.Windows.Input.ICommand CommandSelectCustomer { protected set; get; }
        public System.Windows.Input.ICommand CommandFilterCompany { protected set; get; }
        public System.Windows.Input.ICommand CommandRefreshCustomer { protected set; get; }
        #endregion

        #region Events
        public event EventHandler<Customer> CustomerSelected;
        #endregion

        #region Singleton
        public string Logger = "MobileTime.ModelViews.CustomerSearchViewModel";
        public CustomerSearchViewModel( IPageService pageService )
        {
            _pageService = pageService;

            CommandSelectCustomer = new Command<Customer>(
                (customer) =>
                {
                    SelectCustomer( customer );
                });

            CommandFilterCompany = new Command<string>(
                async(filter) =>
                {
                    await LoadCustomers( filter );
                });

            CommandRefreshCustomer = new Command(
                async() =>
                {
                    // Refresh always goes back to the nearby list and drops the results of any
                    // typed filter.
                    await LoadCustomers( "" );
                });

            // The load is started and not awaited, so the constructor returns before the first
            // list arrives. That load runs on a pool thread, so Customers is first set and
            // announced from there.
            Task.Run( async () =>
            {
                await LoadCustomers( "" );
            });
        }

        public async Task LoadCustomers(string filter)
        {
            try
            {
                if( string.IsNullOrEmpty(filter) )
                {
                    // customers near the device
                    this._CustomerSearchCache = await CustomerStore.GetCustomersAsync(App.AuthToken, "", App.CurrentPosition.Longitude, App.CurrentPosition.Latitude );

                    Customers = this._CustomerSearchCache.ToObservableCollection();
                }
                else
                {
                    // Only a filter of exactly one character goes to the server, since the empty
                    // case was handled above. From two characters on, the cache from the last
                    // fetch is searched: "b" fetches matches for b, then "bra" keeps those whose
                    // Name contains bra. A two-character filter with no earlier one-character
                    // fetch searches whatever the cache holds, such as the nearby list.
                    if( filter.Length < 2 )
                    {
                        this._CustomerSearchCache = await CustomerStore.GetCustomersAsync(App.AuthToken, filter );
                    }

                    // The one-character case also passes through this line, so the fetched rows
                    // are narrowed by the same case-insensitive substring test.
                    Customers = this._CustomerSearchCache.Where(a => a.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ).ToObservableCollection();
                }

                OnPropertyChanged("Customers");
            }
            catch(Exception innerEx)
            {
                // Any failure is logged and Customers keeps its previous collection, because it is
                // only assigned after the fetch returns.
                await ActivityLogger.WriteErrorAsync( "High", Logger, "LoadCustomers", innerEx.Message);
            }
        }

        private void SelectCustomer( Customer customer )
        {
            // A null pick, such as a list clearing its selection, is ignored. SelectedCustomer is
            // never reset to null here, and no event fires.
            if( customer == null )
                return;

            this.SelectedCustomer = customer;

            // Raised after SelectedCustomer changes, so handlers already see the new value on the
            // bound property.
            CustomerSelected?.Invoke( this, customer );
        }
        #endregion
    }
}
