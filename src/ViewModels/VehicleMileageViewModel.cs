/*
 * Records a vehicle's odometer reading for a trip. It loads the user's vehicles, preselects the
 * one saved as preferred, fills the start reading from the server, and saves start and end miles
 * with a customer location. GetVehicles replaces Vehicles and raises a Vehicles change, which the
 * view model's own PropertyChanged handler answers by calling BindForm, so the preferred vehicle
 * is picked once the list arrives. A user status update reloads the list when App.CurrentStatus is
 * positive. Save converts a three-digit end reading to a full one unless override is on, then
 * persists the vehicle choice, resets the form and refetches the start reading.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class VehicleMileageViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Source name passed to every ActivityLogger call in this class.
        /// </summary>
        string Logger = "MobileTime.ModelViews.VehicleMileageViewModel";

        private readonly IPageService _pageService;

        private DashboardViewModel _viewModel;

        /// <summary>
        /// GetVehicles replaces this collection rather than refilling it. BindForm and
        /// OnSelectedVehicleChange look vehicles up here by ID.
        /// </summary>
        public ObservableCollection<Vehicle> Vehicles { get; private set; } = new ObservableCollection<Vehicle>();

        private Vehicle _SelectedVehicle;
        public Vehicle SelectedVehicle 
        { 
            get => _SelectedVehicle; 
            set
            {
                _SelectedVehicle = value;
                OnPropertyChanged("SelectedVehicle");
            }
        }

        private Customer _SelectedCustomer;

        private string _SelectedVehicleName;

        /// <summary>
        /// Kept as text for the entry field. Save converts it with Convert.ToInt32, so non-numeric
        /// text ends in the catch block and shows a check-values alert.
        /// </summary>
        private string _StartMiles;
        public string StartMiles 
        { 
            get => _StartMiles;
            set
            {
                _StartMiles = value;
                OnPropertyChanged("StartMiles");
            }
        }

        private Color _OverrideColor;
        public Color OverrideColor
        { 
            get => _OverrideColor;
            set
            {
                _OverrideColor = value;
                OnPropertyChanged("OverrideColor");
            }
        }

        /// <summary>
        /// When false, Save treats EndMiles as only the last three odometer digits; when true,
        /// EndMiles is the full reading. ResetForm sets it back to false.
        /// </summary>
        private bool _InOverride;
        public bool InOverride
        { 
            get => _InOverride;
            set
            {
                _InOverride = value;
                OnPropertyChanged("InOverride");
            }
        }

        private string _OverrideText;
        public string OverrideText
        { 
            get => _OverrideText;
            set
            {
                _OverrideText = value;
                OnPropertyChanged("OverrideText");
            }
        }

        /// <summary>
        /// Length limit for the end-reading entry: 3 in last-digits mode and 15 in override mode,
        /// matching OverrideText.
        /// </summary>
        private int _OverrideMaxLength;
        public int OverrideMaxLength
        { 
            get => _OverrideMaxLength;
            set
            {
                _OverrideMaxLength = value;
                OnPropertyChanged("OverrideMaxLength");
            }
        }

        /// <summary>
        /// Holds either the last three digits or the full reading, depending on InOverride.
        /// ResetForm clears it after each successful save.
        /// </summary>
        private string _EndMiles;
        public string EndMiles 
        { 
            get => _EndMiles; 
            set
            {
                _EndMiles = value;
                OnPropertyChanged("EndMiles");
            }
        }

        private void SelectCustomer( Customer customer )
        {
            if( customer == null )
                return;

            SelectedCustomer = customer;
        }

        public Customer SelectedCustomer
        {
            get { return _SelectedCustomer;}
            set
            {
                _SelectedCustomer = value;
                OnPropertyChanged("SelectedCustomer");
            }
        }

        /// <summary>
        /// ShowCustomerSearchView sets this to the chosen customer's name. Save refuses to run
        /// while it is null or empty.
        /// </summary>
        private string _selectedLocation;
        public string SelectedLocation
        {
            get { return _selectedLocation; }
            set { _selectedLocation = value; OnPropertyChanged("SelectedLocation"); }
        }

        private int _SelectedVehicleIndex;
        public int SelectedVehicleIndex
        {
            get { return _SelectedVehicleIndex; }
            set
            {
                _SelectedVehicleIndex = value;
                OnPropertyChanged("SelectedVehicleIndex");
            }
        }

        /// <summary>
        /// Save sets this false during the mileage request, and its finally block sets it back to
        /// true on every exit path.
        /// </summary>
        private bool _AreButtonsEnabled;
        public bool AreButtonsEnabled
        {
            get { return _AreButtonsEnabled; }
            set
            {
                _AreButtonsEnabled = value;
                OnPropertyChanged("AreButtonsEnabled");
            }
        }
        #endregion

        #region Commands
        public System.Windows.Input.ICommand CommandSaveMileage { protected set; get; }
        public System.Windows.Input.ICommand CommandCustomerSearchView { protected set; get; }
        public System.Windows.Input.ICommand CommandVehicleChange { protected set; get;}
        public System.Windows.Input.ICommand CommandBindVehicleForm { protected set; get;}
        public System.Windows.Input.ICommand CommandLoadVehicles { protected set; get;}
        public System.Windows.Input.ICommand CommandOverrideToggled { protected set; get;}

        #endregion

        #region Singleton
        public VehicleMileageViewModel( IPageService pageService )
        {
            _pageService = pageService;

            Classes.StatusChecker.UserStatusUpdated += (sender, e ) =>
            {
                StatusChecker_UserStatusUpdated( sender, e );
            };

            // Listening to its own PropertyChanged is how a finished GetVehicles triggers
            // BindForm.
            this.PropertyChanged += ( sender, e ) =>
            {
                VehicleMileageViewModel_PropertyChanged( sender, e );
            };
            // Starts enabled; only Save changes it afterwards.
            this.AreButtonsEnabled = true;


            CommandSaveMileage = new Command(
                async() =>
                {
                    await Save();
                });

            CommandCustomerSearchView = new Command(
                async() =>
                {
                    await ShowCustomerSearchView();
                });

            CommandVehicleChange = new Command<Vehicle>(
                async( Vehicle v) =>
                {
                    await OnSelectedVehicleChange( v );
                });

            CommandBindVehicleForm = new Command(
                async() =>
                {
                    await BindForm();
                });

            CommandLoadVehicles = new Command(
                async() =>
                {
                    await GetVehicles();
                });

            CommandOverrideToggled = new Command<bool>(            
                async(bool v) =>
                {
                    await OverrideToggled(v);
                });

            // Vehicles load on the main thread after construction, and the Vehicles notification
            // that follows runs BindForm.
            Device.BeginInvokeOnMainThread( async () =>
            {
                await GetVehicles();
            });

            // Starts in last-three-digits mode, with the same length and text that OverrideToggled
            // sets for false.
            this.OverrideMaxLength = 3;
            this.OverrideText = "last 3 digits";
        }

        /// <summary>
        /// Declared async void because it is an event handler. It reacts only to the Vehicles
        /// notification and ignores every other property this class announces.
        /// </summary>
        private async void VehicleMileageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if( e.PropertyName.Equals("Vehicles"))
            {
                await this.BindForm();
            }
        }

        /// <summary>
        /// Any positive App.CurrentStatus triggers a fresh vehicle list, which in turn reruns
        /// BindForm.
        /// </summary>
        private async void StatusChecker_UserStatusUpdated(object sender, EventArgs e)
        {
            if( App.CurrentStatus > 0 )
            {
                await this.GetVehicles();
            }            
        }
        #endregion

        #region APICalls
        /// <summary>
        /// A store failure is logged, and the previous Vehicles list stays in place.
        /// </summary>
        private async Task GetVehicles()
        {
            try 
            {
                if( App.VerboseLogging )
                {
                    await ActivityLogger.WriteTraceAsync( "Low", Logger, "GetVehicles"  );
                }

                var vehicles = await VehicleStore.GetVehiclesAsync( App.AuthToken);
                this.Vehicles = vehicles.ToObservableCollection();
                // This notification is needed because the collection instance was replaced. It is
                // also what runs BindForm, through the constructor's handler.
                OnPropertyChanged("Vehicles");
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "GetVehicles", innerEx.Message);
            }
        }


        private async Task GetVehicleMileage(Vehicle v)
        {
            try 
            {
                if( App.VerboseLogging )
                {
                    await ActivityLogger.WriteTraceAsync( "Low", Logger, "GetVehicleMileage"  );
                }

                // Cleared first, so a negative result or a failed call leaves the field empty
                // instead of showing the previous vehicle's reading. Save then stops with a
                // start-miles alert.
                this.StartMiles = "";
                int totalMiles = await VehicleStore.GetVehicleMileageAsync(App.AuthToken, v.ID);
                // Any negative total, for example -1, is treated as no reading.
                if( totalMiles > -1)
                {
                    this.StartMiles = totalMiles.ToString();
                }
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "GetVehicleMileage", innerEx.Message);
            }
        }
        #endregion

        #region APP logic

        /// <summary>
        /// Looks the vehicle up in Vehicles by ID and fetches its mileage only if that ID is in the
        /// current list.
        /// </summary>
        private async Task OnSelectedVehicleChange(Vehicle v)
        {
            if( App.VerboseLogging )
            {
                await ActivityLogger.WriteTraceAsync( "Low", Logger, "OnSelectedVehicleChange"  );
            }

            var vh = this.Vehicles.Where(x => x.ID.Equals(v.ID)).FirstOrDefault();
            if( vh != null )
            {
                await this.GetVehicleMileage( vh );
            }
        }

        /// <summary>
        /// Switches the end-miles entry between last-three-digits mode and full-reading mode by
        /// changing its color, hint text and length limit. Save reads InOverride, not this
        /// argument.
        /// </summary>
        private async Task OverrideToggled(bool v)
        {
            if( v )
            {
                OverrideColor = Color.LightYellow;
                OverrideText = "all digits";
                OverrideMaxLength = 15;
            }
            else
            {
                OverrideColor = Color.Transparent;
                OverrideText = "last 3 digits";
                OverrideMaxLength = 3;
            }

            OnPropertyChanged("OverrideColor");
            OnPropertyChanged("OverrideText");
            OnPropertyChanged("OverrideMaxLength");
        }

        /// <summary>
        /// Stores the vehicle's ID under the Vehicle key of the configprovider credentials, which
        /// BindForm reads to preselect the vehicle next time. A non-empty entry is replaced. A
        /// missing key is added when v is not null. A key whose value is empty is left unchanged,
        /// and nothing is saved.
        /// </summary>
        private async Task PersistPreferdVehicle( Vehicle v )
        {
            try 
            {
                if( App.VerboseLogging )
                {
                    await ActivityLogger.WriteTraceAsync( "Low", Logger, "PersistPreferdVehicle"  );
                }

                // store user preferred vehicle in security store
                IDictionary<string,string > creds = SecurityStore.GetCredentials("configprovider");
                if( creds.ContainsKey("Vehicle") )
                {
                    string cachedVehicleID = "";
                    creds.TryGetValue("Vehicle", out cachedVehicleID);

                    if( !string.IsNullOrEmpty(cachedVehicleID ))
                    {
                        // The key-value pair is removed before the new ID is added, because the
                        // key must be gone before Add can insert it again.
                        var item = creds.Where( kv => kv.Key.Equals("Vehicle")).FirstOrDefault();
                        if( !item.Equals((null)))
                        {
                            creds.Remove(item);
                            creds.Add("Vehicle", v.ID.ToString());

                            SecurityStore.SaveCredentials(App.UserName, "configprovider", creds);
                        }
                    }
                }
                else
                {
                    if( v != null )
                    {
                        creds.Add("Vehicle", v.ID.ToString());
                        SecurityStore.SaveCredentials(App.UserName, "configprovider", creds);
                    }                    
                }
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "PersistPreferdVehicle", innerEx.Message);
            }
        }

        /// <summary>
        /// Pushes the customer search page. When a customer is picked, its name becomes the
        /// location that Save requires, and the search page is popped.
        /// </summary>
        public async Task ShowCustomerSearchView()
        {
            if( App.VerboseLogging )
            {
                await ActivityLogger.WriteTraceAsync( "Low", Logger, "ShowCustomerSearchView"  );
            }

            var viewModel    = new CustomerSearchViewModel( this._pageService );
            var CustomerSearchView  = new CustomerSearchView( viewModel, _pageService );

            viewModel.CustomerSelected += ( source, customer ) =>
            {
                // customer selected.. use this object
                this.SelectedCustomer = customer;
                this.SelectedLocation = customer.Name;
                // PopAsync is not awaited here, so the handler returns before the page has gone.
                _pageService.PopAsync();
            };
           
            await _pageService.PushAsync( CustomerSearchView );
        }

        /// <summary>
        /// Checks the form in this order: vehicle, location, start miles, end miles. Each missing
        /// value shows its own alert, and nothing is saved.
        /// </summary>
        private async Task Save()
        {
            try 
            {
                if( App.VerboseLogging )
                {
                    await ActivityLogger.WriteTraceAsync( "Low", Logger, "Save"  );
                }

                if( SelectedVehicle != null )
                {
                    if( !String.IsNullOrEmpty(SelectedLocation))
                    {
                        if( String.IsNullOrEmpty(StartMiles))
                        {
                            await _pageService.DisplayAlert("Start Miles", "Miles are required", "OK");
                            return;
                        }

                        if( !String.IsNullOrEmpty(EndMiles))
                        {
                            // Buttons are disabled before parsing; the finally block re-enables
                            // them on every exit path.
                            this.AreButtonsEnabled = false;

                            int start = Convert.ToInt32(StartMiles);
                            int end = Convert.ToInt32(EndMiles);
                            int total = 0;
                            // Stays 0 in last-digits mode, so only override mode can fail the
                            // check below.
                            int overRide = 0;

                            if( !InOverride )
                            {
                                // convert mileage
                                int startLastDigits = start % 1000;
                                // Example: start 12995 with entry 2 gives last digits 995 and a
                                // difference of -993. Adding 1000 makes 7, so the total is 13002
                                // once the odometer passes the next thousand. Start 12345 with
                                // entry 350 gives 5 and a total of 12350.
                                int difference = (end - startLastDigits); 
                                if( difference < 0 )
                                    difference += 1000; // account for html millage odometers
                            
                                total = start + difference;
                            }
                            else
                            {
                                // In override mode EndMiles is the full reading. A value below
                                // start, such as 12300 after 12345, gives -45 and the check-values
                                // alert.
                                total = end;
                                overRide = end - start;
                            }

                            if( overRide >= 0 )
                            {
                                // A trip under 100 miles saves without asking; 100 or more asks
                                // the user to confirm the difference first.
                                if( (total-start) < 100)
                                {
                                     var saved = await VehicleStore.SaveVehicleMileagev2Async( App.AuthToken, SelectedVehicle.ID, start.ToString(), total.ToString(), SelectedLocation );
                                    // Re-enabled as soon as the store answers, before any alert.
                                    this.AreButtonsEnabled = true;

                                    if( !saved )
                                    {
                                        await _pageService.DisplayAlert("Millage", "Mileage submition failed", "OK");
                                        return;
                                    }
                                    else
                                    {
                                        await _pageService.DisplayAlert("Millage", "Mileage updated", "OK");

                                        // persist vehicle to configurator
                                        await this.PersistPreferdVehicle( this.SelectedVehicle );

                                        this.ResetForm();
                                        await this.GetVehicleMileage( SelectedVehicle );
                                    }
                                }
                                else
                                {
                                    // DisplayAlert returns true for Yes. No leaves the form as
                                    // entered and saves nothing.
                                    if( await _pageService.DisplayAlert("Millage", "Millage difference of {" + (total-start).ToString() + "} detected, continue?", "Yes", "No"))
                                    {
                                        var saved = await VehicleStore.SaveVehicleMileagev2Async( App.AuthToken, SelectedVehicle.ID, start.ToString(), total.ToString(), SelectedLocation );
                                        this.AreButtonsEnabled = true;

                                        if( !saved )
                                        {
                                            await _pageService.DisplayAlert("Millage", "Mileage submition failed", "OK");
                                            return;
                                        }
                                        else
                                        {
                                            await _pageService.DisplayAlert("Millage", "Mileage updated", "OK");

                                            // persist vehicle to configurator
                                            await this.PersistPreferdVehicle( this.SelectedVehicle );

                                            this.ResetForm();
                                            await this.GetVehicleMileage( SelectedVehicle );
                                        }
                                    }                
                                }
                            }
                            else
                            {
                                // Reached only in override mode, when the end reading is below the
                                // start reading.
                                await _pageService.DisplayAlert("Millage", "Please check entered values", "OK");
                            }
                        }
                        else
                        {
                            await _pageService.DisplayAlert("End Miles", "Miles are required", "OK");
                        }
                    }
                    else
                    {
                        await _pageService.DisplayAlert("Vehicle", "Location selection is required", "OK");
                    }
                }
                else
                {
                    await _pageService.DisplayAlert("Vehicle", "Vehicle selection is required", "OK");
                }
            }
            catch(Exception innerEx)
            {
                // Parse errors, such as letters in a mileage field, land here along with store
                // failures, and both show the same check-values alert.
                await ActivityLogger.WriteErrorAsync( "High", Logger, "Save", innerEx.Message);
                await _pageService.DisplayAlert("Millage", "Please check entered values", "OK");
            }
            finally
            {
                this.AreButtonsEnabled = true;
            }
        }

        /// <summary>
        /// Preselects the vehicle whose ID is stored under the Vehicle key, if it is in the current
        /// Vehicles list. An empty store, a missing key or an unknown ID leaves the selection as it
        /// is.
        /// </summary>
        public async Task BindForm()
        {
            IDictionary<string, string> creds = SecurityStore.GetCredentials("configprovider");
            string ID = "";

            if( creds.Count() > 0 )
            {
                creds.TryGetValue("Vehicle", out ID );

                if( !string.IsNullOrEmpty(ID))
                {
                    // The stored text is converted to int on each comparison; for example, "42"
                    // matches the vehicle with ID 42.
                    var found = Vehicles.Where(v => v.ID.Equals(Convert.ToInt32(ID))).FirstOrDefault();
                    if( found != null )
                    {
                        // The assignment is queued to the main thread, so SelectedVehicle changes
                        // after BindForm has returned.
                        Device.BeginInvokeOnMainThread( () => 
                        {
                            SelectedVehicle = found;
                        });
                    }
                }
            }
        }

        private void SelectVehicle( Vehicle vehicle )
        {
            if( vehicle == null )
                return;

            this.SelectedVehicle = vehicle;
        }

        /// <summary>
        /// Clears only the trip inputs. The selected vehicle and StartMiles stay, and Save reloads
        /// StartMiles right after.
        /// </summary>
        public void ResetForm()
        {
            this.EndMiles = "";
            this.SelectedLocation = null;
            this.InOverride = false;            
        }
        #endregion
    }
}
