/*
 * Routes the view models' page navigation and alerts through the application's main page. Most
 * working members cast Application.Current.MainPage to TabbedPage and act on the navigation stack
 * of the tab that is currently selected, so pushes and pops stay within that tab. View models hold
 * only an IPageService.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using System.Threading.Tasks;

using MobileTime_vNext.Views;

namespace MobileTime_vNext.ViewModels
{
    public class PageService : IPageService, INavigation
    {
        public IReadOnlyList<Page> ModalStack => throw new NotImplementedException();

        public IReadOnlyList<Page> NavigationStack => throw new NotImplementedException();

        public async Task<bool> DisplayAlert(string title, string message, string ok, string cancel)
        {
            // Uses the main page itself rather than the current tab, so it does not require
            // MainPage to be a TabbedPage.
            return await Application.Current.MainPage.DisplayAlert(title, message, ok, cancel);
        }

        public async Task DisplayAlert(string title, string message, string ok)
        {
            // Requires MainPage to be a TabbedPage; otherwise the as-cast yields null and the call
            // throws a NullReferenceException.
            await (Application.Current.MainPage as TabbedPage).CurrentPage.DisplayAlert(title, message, ok);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            throw new NotImplementedException();
        }

        public async Task PopAsync()
        {
            // Pops the current tab's stack, which is where PushAsync below put the page.
            await (Application.Current.MainPage as TabbedPage).CurrentPage.Navigation.PopAsync();
        }

        public Task<Page> PopAsync(bool animated)
        {
            throw new NotImplementedException();
        }

        public async Task PopModalAsync()
        {
            // Always pops without animation.
            await (Application.Current.MainPage as TabbedPage).CurrentPage.Navigation.PopModalAsync(false);
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            throw new NotImplementedException();
        }

        public Task PopToRootAsync()
        {
            throw new NotImplementedException();
        }

        public Task PopToRootAsync(bool animated)
        {
            throw new NotImplementedException();
        }

        public async Task PushAsync(Page page)
        {
            await (Application.Current.MainPage as TabbedPage).CurrentPage.Navigation.PushAsync(page);
        }

        public Task PushAsync(Page page, bool animated)
        {
            throw new NotImplementedException();
        }

        public async Task PushModalAsync(Page page)
        {
            // Always pushes without animation; the overload below lets the caller choose.
            await (Application.Current.MainPage as TabbedPage).CurrentPage.Navigation.PushModalAsync(page, false);
        }

        public async Task PushModalAsync(Page page, bool animated)
        {
            await (Application.Current.MainPage as TabbedPage).CurrentPage.Navigation.PushModalAsync(page, animated);
        }

        public void RemovePage(Page page)
        {
            throw new NotImplementedException();
        }

        Task<Page> INavigation.PopAsync()
        {
            throw new NotImplementedException();
        }

        Task<Page> INavigation.PopModalAsync()
        {
            throw new NotImplementedException();
        }
    }
}
