/*
 * Code-behind for an expense entry page that binds to an ExpenseViewModel and passes its UI events
 * on to that view model's commands. The parameterless constructor builds its own view model
 * flagged as a gas receipt and listens for a reset message. The constructor that takes a view
 * model uses it as given and subscribes to nothing. Text-change handlers turn the amount, gallons
 * and end-miles entries into nullable numbers, so blank or unparseable text becomes null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseView : ContentPage
    {
        #region Constructors
        public ExpenseView()
        {
            InitializeComponent();

            ExpenseViewModel viewModel = new ExpenseViewModel(new PageService());
            // A page built this way starts with the gas receipt flag already on.
            viewModel.IsGasReciept = true;
            this.ViewModel = viewModel;

            // Only messages with a string sender and this message name reach the handler. It runs
            // the reset command first, so the title and default expense type are applied to the
            // cleared expense.
            MessagingCenter.Subscribe<string>("Foo", "ResetExpenseView", (sender) =>
            {
                ViewModel.CommandResetExpense.Execute(null); // reset the object
                ViewModel.PageTitle = "Expense";
                ViewModel.SetSelectedExpenseType(); // set the selected expense to the defult unspecified
            });

        }

        public ExpenseView(ExpenseViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
        }
        #endregion

        #region Override Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #endregion

        #region Properities
        public ExpenseViewModel ViewModel
        {
            get
            {
                // The view model exists only as the BindingContext; the as-cast yields null
                // instead of throwing when the context is some other type.
                return this.BindingContext as ExpenseViewModel;
            }
            set { BindingContext = value; }
        }

        #endregion

        #region Event Handling
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// handles the take photo click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnTakePhoto_Clicked(object sender, EventArgs e)
        {

            ViewModel.CommandTakePhotoClick.Execute(null);

        }

        void OnPickPhoto_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandPickPhotoClick.Execute(null);
        }

        void OnVendor_Focused(object sender, EventArgs e)
        {
            this.ViewModel.CommandShowVendorSearch.Execute(null);
        }

        void OnSave_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandSaveExpense.Execute(null);
        }

        void Amount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ( this.Amount.Text == null || this.Amount.Text.Equals(""))
            {
                this.ViewModel.Amount = null;
            }
            else
            {
                // TryParse uses the current culture. For example, "12.5" sets 12.5, while "abc"
                // sets null rather than keeping the earlier amount.
                ViewModel.Amount = double.TryParse(this.Amount.Text, out var amount) ? amount : (double?)null;
            }
        }

        void Gallons_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.Gallons.Text == null || this.Gallons.Text.Equals(""))
            {
                this.ViewModel.Gallons = null;
            }
            else
            {
                ViewModel.Gallons = double.TryParse(this.Gallons.Text, out var gallons) ? gallons : (double?)null;
            }
        }

        void OnExpenseType_Focused(object sender, FocusEventArgs e)
        {

        }


        void OnPickerExpenseType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is chosen, so the command runs only for a real
            // selection; the cast assumes the picker items are ExpenseType.
            if (((Picker)sender).SelectedItem != null)
            {
                ExpenseType et = (ExpenseType)((Picker)sender).SelectedItem;
                this.ViewModel.CommandExpenseChange.Execute(et);
            }
        }

        void TxtEndMiles_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtEndMiles.Text == null || this.txtEndMiles.Text.Equals(""))
            {
                this.ViewModel.EndMiles = null;
            }
            else
            {
                // int.TryParse rejects decimals, so "100.5" sets EndMiles to null.
                ViewModel.EndMiles = int.TryParse(this.txtEndMiles.Text, out var endMiles) ? endMiles : (int?)null;
            }
        }

        void Job_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the job entry and clicking the search button both open the same job search.
            ViewModel.CommandJobSearchView.Execute(null);
        }

        void SearchJob_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandJobSearchView.Execute(null);
        }

        void RefreshJob_Clicked(object sender, EventArgs e)
        {
            ViewModel.CommandRefreshJobSelection.Execute(null);
        }


        #endregion
    }
}
