/*
 * Base of every view model, of StatusChecker and of the stores: raises PropertyChanged for bound
 * properties and reaches each data store registered in App through DependencyService.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MobileTime_vNext.Models;
using MobileTime_vNext.Services;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed. With no
        /// subscribers, nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each accessor asks DependencyService on every read instead of keeping a field.
        /// DependencyService.Get returns the instance registered for that interface, or null when
        /// none is registered, so a store missing from the registrations shows up as a null
        /// reference at its first use.
        /// </summary>
        public ILoggingStore ActivityLogger => DependencyService.Get<ILoggingStore>();
        public ISecurityStore SecurityStore => DependencyService.Get<ISecurityStore>();
        public ITokenStore TokenStore => DependencyService.Get<ITokenStore>();
        public IClockStore ClockStore => DependencyService.Get<IClockStore>();
        public IJobStore<Job> JobStore => DependencyService.Get<IJobStore<Job>>();
        public IProjectStore ProjectStore => DependencyService.Get<IProjectStore>();
        public IUserTaskStore UserTaskStore => DependencyService.Get<IUserTaskStore>();
        public IVendorStore<Vendor> VendorStore => DependencyService.Get<IVendorStore<Vendor>>();
        public IExpenseStore<ExpenseType> ExpenseStore => DependencyService.Get<IExpenseStore<ExpenseType>>();
        public IAssetStore AssetStore => DependencyService.Get<IAssetStore>();
        public IVehicleStore<Vehicle> VehicleStore => DependencyService.Get<IVehicleStore<Vehicle>>();
        public IWhenToChatStore<Contact> WhenToChatStore => DependencyService.Get<IWhenToChatStore<Contact>>();
        public ICustomerStore<Customer> CustomerStore => DependencyService.Get<ICustomerStore<Customer>>();
    }
}
