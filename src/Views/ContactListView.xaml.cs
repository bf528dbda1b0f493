/*
 * Builds the contact list page's view model, stores it as the binding context and reloads contacts
 * each time the page appears. Search text triggers filtering only when it is empty or at least
 * three characters long. Call, message and email menu items first make their contact the list's
 * selected item, then run a command with no parameter.
 */
using System;
using MobileTime_vNext.ViewModels;
using Xamarin.Forms;
using MobileTime_vNext.Models;

using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactListView : ContentPage
    {
        public ContactListView()
        {
            InitializeComponent();
            // The ViewModel setter assigns BindingContext, so the page's bindings resolve against
            // this instance.
            ViewModel = new ContactViewModel(new PageService());
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
           ViewModel.LoadContacts();
        }
        public ContactViewModel ViewModel
        {
            // This yields null if BindingContext holds another type, and the handlers below would
            // then throw.
            get { return BindingContext as ContactViewModel; }
            set { BindingContext = value; }
        }
        private void OnContact_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text filters with an empty string but still stores null as filteredText.
            if (e.NewTextValue is null)
            {
                ViewModel.SelectContactsCommand.Execute("");
                ViewModel.filteredText = e.NewTextValue;
            }
            else
            {
                // For example, "ab" keeps the previous filter, "abc" filters, and clearing to ""
                // resets it.
                if (e.NewTextValue.Length >= 3 || e.NewTextValue.Length == 0)
                {
                    ViewModel.SelectContactsCommand.Execute(e.NewTextValue);
                    ViewModel.filteredText = e.NewTextValue;
                }
            }
        }
        private void ContactList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ViewModel.OnSelectContactCommand.Execute(e.SelectedItem);
        }
        private void Call_Clicked(object sender, EventArgs e)
        {
            var contact = (sender as MenuItem).CommandParameter as Contact;
            // The command receives null, so the contact reaches it only through this selection.
            ContactList.SelectedItem = contact;
            ViewModel.OnCallCommand.Execute(null);
        }
        private void Message_Clicked(object sender, EventArgs e)
        {
            var contact = (sender as MenuItem).CommandParameter as Contact;
            ContactList.SelectedItem = contact;
            ViewModel.OnMessageCommand.Execute(null);
        }
        private void Email_Clicked(object sender, EventArgs e)
        {
            var contact = (sender as MenuItem).CommandParameter as Contact;
            ContactList.SelectedItem = contact;
            ViewModel.OnEmailCommand.Execute(null);
        }
        protected void ListItems_Refreshing(object sender, EventArgs e)
        {
            ViewModel.OnRefershCommnd.Execute(null);
            // Refreshing is ended as soon as Execute returns, without waiting for any work the
            // command may start.
            ContactList.EndRefresh();
        }
    }
}
