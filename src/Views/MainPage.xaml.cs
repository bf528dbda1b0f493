/*
 * Configures the tabbed main page and watches for tab changes: each change compares the current
 * page's Title with fixed strings and, on a match, broadcasts a reset message through
 * MessagingCenter; other titles send nothing.
 */
using System;

using MobileTime_vNext.Models;
using Xamarin.Forms;
using MobileTime_vNext.Services;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : Xamarin.Forms.TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();

            // These calls affect only Android; other platforms ignore them.
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            On<Android>().SetBarItemColor(Color.Black);
            On<Android>().SetBarSelectedItemColor(Color.Red);
            On<Android>().SetIsSwipePagingEnabled(false);
            this.CurrentPageChanged +=MainPage_CurrentPageChanged;
        }

        void MainPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Exact, case-sensitive Title match, so renaming a tab silently stops its message.
            if (this.CurrentPage.Title == "Mileage")
            {
                // Subscribers receive this only if they subscribe with string as the sender type
                // and this exact message name.
                MessagingCenter.Send<string>("Foo", "ResetMillageView");
            }
            else if (this.CurrentPage.Title == "Expense")
            {
                MessagingCenter.Send<string>("Foo", "ResetExpenseView");
            }
            else if (this.CurrentPage.Title == "Asset")
            {
                MessagingCenter.Send<string>("Foo", "ResetAssetView");
            }
        }
    }
}
