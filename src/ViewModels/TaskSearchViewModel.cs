/*
 * Lists the user's tasks for a chosen date and lets the user delete or edit one of them. The
 * constructor wires four commands and queues a first search for today on the main thread.
 * SearchTask replaces the Tasks collection and announces the swap so bindings pick up the new
 * instance. Deleting asks for confirmation, calls the task store, then drops the row locally and
 * resyncs status. Editing opens a job page whose change event reruns the search for the stored
 * date.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    public class TaskSearchViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Source name passed to every ActivityLogger call in this class.
        /// </summary>
        string Logger = "MobileTime.ModelViews.TaskSearchViewModel";

        private readonly IPageService _pageService;

        /// <summary>
        /// Dashboard view model handed on to each JobInViewModel that EditTask creates.
        /// </summary>
        private DashboardViewModel  _viewModel;
                             
        public ObservableCollection<UserTask> Tasks { get; private set; } = new ObservableCollection<UserTask>();

        private UserTask _SelectedTask;

        /// <summary>
        /// Date the search runs against; both SearchTask and the edit callback read it, so a new
        /// date takes effect at the next search.
        /// </summary>
        private DateTime _TaskSearchDate;
        public DateTime TaskSearchDate
        {
            get { return _TaskSearchDate; }
            set
            {
                _TaskSearchDate = value;
                OnPropertyChanged("TaskSearchDate");
            }
        }
        #endregion

        #region Commands
        public System.Windows.Input.ICommand CommandSelectTask { protected set; get; }
        public System.Windows.Input.ICommand CommandSearchTask { protected set; get; }
        public System.Windows.Input.ICommand CommandDeleteTask { protected set; get; }
        public System.Windows.Input.ICommand CommandEditTask { protected set; get; }

        #endregion

        #region Singleton

        public TaskSearchViewModel( DashboardViewModel viewmodel, IPageService pageService )
        {
            _pageService = pageService;

            _viewModel = viewmodel;

            CommandSelectTask = new Command<UserTask>(
                vm =>
                {
                    SelectTask( vm );
                });

            CommandSearchTask = new Command<DateTime>(
                async(filter) =>
                {
                    await SearchTask( filter );
                });

            CommandDeleteTask = new Command<UserTask>(
                async(vm) =>
                {
                    await DeleteTask( vm );
                });

            CommandEditTask = new Command<UserTask>(
                async(vm) =>
                {
                    await EditTask( vm );
                });

            // Setting the property raises TaskSearchDate so a bound date shows today. The first
            // search is queued on the main thread because a constructor cannot await it.
            TaskSearchDate = DateTime.Now;
            Device.BeginInvokeOnMainThread( async () =>
            { 
                await SearchTask( DateTime.Now );
            });
        }
        #endregion

        #region APICalls
        private async Task SearchTask( DateTime filter )
        {
            if( App.VerboseLogging )
            {
                await ActivityLogger.WriteTraceAsync( "Low", Logger, "SearchTask" );
            }

            // Clearing first empties the list on screen while the request runs; the cleared
            // collection is then replaced rather than refilled.
            Tasks.Clear();
            // The store receives only the date part of TaskSearchDate: 14:30 on a given day
            // becomes 00:00 of that day.
            var tasks = await UserTaskStore.SearchTasksAsync( App.AuthToken, new DateTime(  TaskSearchDate.Year, TaskSearchDate.Month, TaskSearchDate.Day ) );
            Tasks = tasks.ToObservableCollection();

            // Tasks now holds a new instance and its setter raises nothing, so this notification
            // is what makes bound lists read it again.
            OnPropertyChanged( "Tasks" );
        }


        /// <summary>
        /// Asks for confirmation, then deletes the task on the server by ID. Only when the store
        /// reports success does it confirm to the user, remove the row from Tasks and resync the
        /// current status. A false result is only logged, and exceptions are logged without an
        /// alert.
        /// </summary>
        private async Task DeleteTask( UserTask task )
        {
            try 
            {
                if( App.VerboseLogging )
                {
                    await ActivityLogger.WriteTraceAsync( "Low", Logger, "DeleteTask" );
                }

                if(task != null )
                {
                    var answer = await _pageService.DisplayAlert("Delete Task?", "This will permanently remove the selected task, continue?", "Yes","No");

                    if( answer )
                    {
                        var result = await UserTaskStore.DeleteTasksAsync(App.AuthToken, task.ID);
                        if( result )
                        {
                            await ActivityLogger.WriteTraceAsync( "Low", Logger, "DeleteTask; result:" + result.ToString() );
                            await _pageService.DisplayAlert("Delete Task", "Task removed successfully", "OK");
                            // Removing the same instance the list shows updates the bound list
                            // without running another search.
                            Tasks.Remove( task );
                            StatusChecker.SyncCurrentStatus();
                        }
                        else
                        {
                            await ActivityLogger.WriteTraceAsync( "Low", Logger, "DeleteTask; result:" + result.ToString() );
                            await ActivityLogger.WriteErrorAsync( "High", Logger, "DeleteTask", "Task Deletion Failed");
                        }
                    }
                }
                else
                {
                    // A null task only produces this alert; nothing is sent to the store.
                    await _pageService.DisplayAlert("Task", "A selected task is required for this event", "OK" );
                }
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "DeleteTask", innerEx.Message);
            }
        }


        /// <summary>
        /// Opens the job page for the chosen task and reruns the search whenever that page reports
        /// a change, so edits show up in this list.
        /// </summary>
        private async Task EditTask( UserTask task )
        {
            try 
            {
                if( App.VerboseLogging )
                {
                    await ActivityLogger.WriteTraceAsync( "Low", Logger, "EditTask" );
                }

                if(task != null )
                {
                    var viewModel    = new JobInViewModel( _viewModel, task, _pageService );
                    var jobInView    = new JobInView( viewModel, _pageService );

                    // Each call creates a new view model and page, so this handler is tied to that
                    // page only. It searches by the stored date, not by today.
                    viewModel.UserTaskChange += new EventHandler(async (object sender, EventArgs e ) => 
                    {
                        await SearchTask( _TaskSearchDate );
                    });

                    await _pageService.PushAsync( jobInView );                   
                }
                else
                {
                    await _pageService.DisplayAlert("Task", "A selected task is required for this event", "OK" );
                }
            }
            catch(Exception innerEx)
            {
                await ActivityLogger.WriteErrorAsync( "High", Logger, "EditTask", innerEx.Message);
            }
        }
        #endregion

        #region APP logic

        /// <summary>
        /// A null argument leaves the previous selection in place.
        /// </summary>
        private void SelectTask( UserTask task )
        {
            if( task == null )
                return;

            this.SelectedTask = task;
        }

        #endregion

        #region Getters / Setters
        public UserTask SelectedTask
        {
            get { return _SelectedTask; }
            set
            {
                _SelectedTask = value;
            }
        }
        #endregion
    }
}
