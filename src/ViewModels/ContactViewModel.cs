/*
 * Keeps the signed-in user's chat phone book and the filtered view of it that the page binds to.
 * LoadContacts fetches the whole book into _PhoneBook and then re-applies filteredText. The filter
 * command narrows that cached copy by name without another server call, so it shows nothing until
 * a load has run. Each filter pass replaces Contacts with a new collection and raises the change
 * itself. The call, message and email commands act on SelectedContact, which the select command
 * sets.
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
    public class ContactViewModel : BaseViewModel
    {
        #region Properties
        private readonly IPageService _pageService;

        public ObservableCollection<Contact> Contacts { get; private set; } = new ObservableCollection<Contact>();

        private List<Contact> _PhoneBook = new List<Contact>();

        /// <summary>
        /// Filter that LoadContacts re-applies after each fetch.
        /// </summary>
        public string filteredText;

        private Contact _SelectedContact;
        public Contact SelectedContact
        {
            get { return _SelectedContact; }
            set
            {
                _SelectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }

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
        public System.Windows.Input.ICommand SelectContactsCommand { protected set; get; }
        public System.Windows.Input.ICommand OnSelectContactCommand { protected set; get; }
        public System.Windows.Input.ICommand OnCallCommand { protected set; get; }
        public System.Windows.Input.ICommand OnMessageCommand { protected set; get; }
        public System.Windows.Input.ICommand OnEmailCommand { protected set; get; }
        public System.Windows.Input.ICommand OnRefershCommnd { protected set; get; }
        #endregion

        #region Singleton
        public string Logger = "MobileTime.ModelViews.ContactViewModel";
        public ContactViewModel( IPageService pageService )
        {
            _pageService = pageService;

            SelectContactsCommand = new Command<string>( (filter) => FilterContacts( filter ) );
            OnSelectContactCommand = new Command<Contact>( (contact) => { SelectedContact = contact; } );
            OnCallCommand = new Command( () => Open( "tel:", SelectedContact?.PhoneNumber ) );
            OnMessageCommand = new Command( () => Open( "sms:", SelectedContact?.PhoneNumber ) );
            OnEmailCommand = new Command( () => Open( "mailto:", SelectedContact?.Email ) );
            OnRefershCommnd = new Command( async () => await LoadContacts() );
        }

        public async Task LoadContacts()
        {
            try
            {
                // The store logs its own errors and hands back an empty list, so a failed fetch
                // empties the view instead of keeping the old contacts.
                this._PhoneBook = await WhenToChatStore.GetPhoneBook( App.LogedInContact );
                FilterContacts( filteredText );
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "LoadContacts", innerEx.Message);
            }
        }

        private void FilterContacts( string filter )
        {
            IEnumerable<Contact> filteredlist = this._PhoneBook;
            if( !string.IsNullOrEmpty(filter) )
            {
                // Case-insensitive substring match: filter "ar" keeps "Harbor Office" and
                // "ARCHIVE" but not "Dock".
                filteredlist = filteredlist.Where(a => a.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 );
            }

            // Contacts has a private setter that raises no notification, so the explicit
            // OnPropertyChanged below is what lets bound views pick up the new collection.
            Contacts = filteredlist.ToObservableCollection();
            // IsNotEmptyData is true exactly when the filtered list has zero items.
            IsNotEmptyData = this.Contacts.Count > 0 ? false : true;
            OnPropertyChanged("Contacts");
        }

        private void Open( string scheme, string address )
        {
            if( !string.IsNullOrEmpty(address) )
            {
                // With SelectedContact null or its field empty, nothing opens. Otherwise "tel:"
                // plus "5551234" opens tel:5551234 through the platform.
                Device.OpenUri( new Uri( scheme + address ) );
            }
        }
        #endregion
    }
}
