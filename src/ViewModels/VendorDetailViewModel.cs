/*
 * Collects a new vendor's name and whether to tag it with the device position, creates the vendor
 * through VendorStore, and raises VendorSaved with the name so the opener can reload and close the
 * page. Without a name it only shows an alert. Store failures are logged, and VendorSaved is not
 * raised.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class VendorDetailViewModel : BaseViewModel
    {
        private readonly IPageService _pageService;

        private string _VendorName ;
        /// <summary>
        /// These properties raise no change notifications; OnCreate reads their values when the
        /// command runs.
        /// </summary>
        public string VendorName
        {
            get { return _VendorName; }
            set {  _VendorName = value; }
        }

        private string _VendorNumber;
        public string VendorNumber
        {
            get { return _VendorNumber; }
            set {  _VendorNumber = value; }
        }

        /// <summary>
        /// When true, OnCreate sends the longitude and latitude of App.CurrentPosition; when false,
        /// it sends 0 for both.
        /// </summary>
        private bool _UseCurrentPosition;
        public bool UseCurrentPosition
        {
            get { return _UseCurrentPosition; }
            set {  _UseCurrentPosition = value; }
        }

        #region Command
        public System.Windows.Input.ICommand CommandCreateVendor { protected set; get; }
        #endregion
        #region Events
        public event EventHandler<string> VendorSaved;
        #endregion
        public string Logger = "MobileTime.ModelViews.VendorDetailViewModel";
        public VendorDetailViewModel( IPageService pageService )
        {
            _pageService = pageService;

            CommandCreateVendor = new Command(
                async() =>
                {
                    await OnCreate();
                });
        }


        private async Task OnCreate()
        {
            try 
            {
                if( !String.IsNullOrEmpty(VendorName ))
                {
                    // The returned number is used only in the verbose trace below.
                    long _result = await VendorStore.CreateVendor(App.AuthToken, VendorName, UseCurrentPosition ? App.CurrentPosition.Longitude : 0, UseCurrentPosition ? App.CurrentPosition.Latitude : 0);
                       
                    if( App.VerboseLogging )
                    {
                        await ActivityLogger.WriteTraceAsync( "Low", Logger, "OnCreate:" + _result.ToString() );
                    }

                    // The sender argument is a new EventArgs object, not this view model; handlers
                    // receive the vendor name as the event data.
                    VendorSaved?.Invoke( new EventArgs(), VendorName );
                }
                else
                {
                    await _pageService.DisplayAlert("Create Vendor", "Vendor name is required!", "OK");
                }
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "OnCreate", innerEx.Message);
            }
        }
    }
}
