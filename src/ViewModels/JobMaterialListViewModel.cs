/*
 * Loads the materials of one task into MaterialList for binding. The constructor starts a
 * background load, and CommandRefreshList repeats it. Each load runs only when TaskID is positive,
 * so TaskID must be set before a load can fetch anything.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using MobileTime_vNext.Models;
using MobileTime_vNext.Classes;


namespace MobileTime_vNext.ViewModels
{
    public class JobMaterialListViewModel : BaseViewModel
    {
        private IPageService _pageService;

        public int TaskID { get; set; }

        string Logger = "MobileTime_vNext.ModelViews.JobMaterialListViewModel";

        public ObservableCollection<Material> MaterialList { get; private set; } = new ObservableCollection<Material>();
        public ICommand CommandRefreshList;

        public JobMaterialListViewModel(IPageService pageService)
        {
            _pageService = pageService;

            CommandRefreshList = new Command(async () => await LoadMaterials());
            
            Task.Run(async () => await LoadMaterials());

        }

        async Task LoadMaterials()
        {
            try
            {
                // With TaskID zero or negative, the method returns silently and the list keeps its
                // contents.
                if (TaskID > 0)
                {
                    MaterialList.Clear();

                    // The collection is replaced rather than filled, so OnPropertyChanged is
                    // needed for bound views to see it. Errors are only logged.
                    MaterialList = (await UserTaskStore.GetMaterialsByTaskAsync(App.AuthToken, TaskID)).ToObservableCollection();
                    OnPropertyChanged(nameof(MaterialList));
                }
            }
            catch (Exception ex)
            {
                await ActivityLogger.WriteErrorAsync("High",
                                                        Logger,
                                                        "LoadJobs",
                                                         ex.Message);

            }
        }
    }
}
