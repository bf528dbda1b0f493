/*
 * Navigation and alerts for view models: push and pop pages or modals, and show an alert with one
 * button, or with OK and cancel returning a bool.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public interface IPageService : INavigation
    {
        Task PushAsync(Page page);

        Task PushModalAsync(Page page);

        Task PopAsync();

        Task PopModalAsync();

        Task<bool> DisplayAlert(string title, string message, string ok, string cancel);

        Task DisplayAlert(string title, string message, string ok);
    }
}
