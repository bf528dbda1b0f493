/*
 * Code-behind for a task search page that passes list selection, chosen dates and context-menu
 * actions to commands on the view model held as BindingContext. Cancel pops the page through the
 * injected page service. The search button only focuses the date picker, and the search itself
 * runs once a date is chosen there.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileTime_vNext.ViewModels;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskSearchView : ContentPage
    {
        private IPageService _pageService;
        public TaskSearchView(TaskSearchViewModel viewModel, IPageService pageService)
        {
            InitializeComponent();
            ViewModel = viewModel;
            _pageService = pageService;          
            TaskSearchStartDate.Date = DateTime.Now;
        }

        public TaskSearchViewModel ViewModel
        {
            // Yields null when BindingContext holds another type, and only SearchDate_DateSelected
            // guards against that.
            get { return BindingContext as TaskSearchViewModel; }
            set { BindingContext = value; }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            _pageService.PopAsync();
        }

        private void TaskList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {            
            ViewModel.CommandSelectTask.Execute(e.SelectedItem as UserTask);
        }      

        private void SearchTask_Clicked(object sender, EventArgs e)
        {
            // Focusing the picker lets the user choose a date. SearchDate_DateSelected then runs
            // the search with that date.
            TaskSearchStartDate.Focus();          
        }

        private void SearchDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.CommandSearchTask.Execute(e.NewDate);
            }      
        }   
        
        private void EditMenuItem_Clicked(object sender, EventArgs e)
        {
            UserTask task =  (sender as MenuItem).CommandParameter as UserTask;
            // If this row differs from the current selection, setting it also raises ItemSelected.
            // That runs CommandSelectTask before the edit command.
            TaskList.SelectedItem = task;
            ViewModel.CommandEditTask.Execute(task);
        }

        private void DeleteMenuItem_Clicked(object sender, EventArgs e)
        {
            UserTask task = (sender as MenuItem).CommandParameter as UserTask;
            // Same as editing: the row is selected first, which can also trigger
            // CommandSelectTask.
            TaskList.SelectedItem = task;
            ViewModel.CommandDeleteTask.Execute(task);
        }

        private void ResetSearchTask_Clicked(object sender, EventArgs e)
        {
            // Resets the view model's date rather than setting the picker's Date directly.
            ViewModel.TaskSearchDate = DateTime.Now;
        }
    }
}
