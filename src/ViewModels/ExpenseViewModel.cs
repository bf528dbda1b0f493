/*
 * Collects one expense entry (a receipt photo, vendor, receipt number, amount, gallons, end miles,
 * expense type and an optional job) for a bound page and saves it through ExpenseStore. The
 * constructor wires each command to a private async method. Taking or picking a photo stores its
 * bytes in imageData and shows a preview. Vendor, customer and job are chosen on pushed search
 * pages whose selection handlers write back and pop. SaveExpense creates the expense record first,
 * then uploads the image against the returned id, and deletes the record if the upload fails.
 * TaskId carries the chosen job between job selection, saving and the clear methods.
 */
using MobileTime_vNext.Models;
using MobileTime_vNext.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileTime_vNext.ViewModels
{
    /// <summary>
    /// Holds the expense form's state; IsLoading is the flag the form binds to while a save is
    /// running.
    /// </summary>
    public class ExpenseViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised after a saved expense when the user does not choose to add another one to the
        /// same job; a page that opened this form can subscribe to close it.
        /// </summary>
        public event EventHandler ExpenseSaved;
        /// <summary>
        /// Logging directive for various devices
        /// </summary>
        private string Logger = "MobileTime.ModelViews.ExpenseViewModel";

        /// <summary>
        /// Current Page service object for navigation
        /// </summary>
        private IPageService _pageService;
        /// <summary>
        /// Photo Take Click Event
        /// </summary>
        public ICommand CommandTakePhotoClick;
        public ICommand CommandPickPhotoClick;
        public ICommand CommandShowVendorSearch;

        public ICommand CommandSaveExpense;
        
        public ICommand CommandResetExpense;

        public ICommand CommandExpenseChange;
        
        public ICommand CommandJobSearchView;

        public ICommand CommandRefreshJobSelection;

        /// <summary>
        /// Loading control for async saving and populating data persistence
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Id of the job the expense is filed under; 0 means no job. Selecting a job sets it, and
        /// ClearJob and RefreshJobSelection set it back to 0.
        /// </summary>
        private int _taskId;

        /// <summary>
        /// Loading control for async saving and populating data persistence
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }
        
        /// <summary>
        /// Has no change notification, because no view reads it; SaveExpense sends it to
        /// ExpenseStore and uses TaskId &gt; 0 to decide whether to offer "add another".
        /// </summary>
        public int TaskId
        {
            get => _taskId;
            set
            {
                _taskId = value;
            }
        }
        /// <summary>
        /// Filled in the constructor with three fixed entries. SetSelectedExpenseType looks up
        /// IX_ExpenseType 1 and 2 with First, so those entries must stay in the list or that lookup
        /// throws.
        /// </summary>
        public ObservableCollection<Models.ExpenseType> ExpenseTypes { get; private set; } = new ObservableCollection<ExpenseType>();
        private ImageSource imageSource;
        public ImageSource ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }
        private byte[] _imageData;
        /// <summary>
        /// Raw photo bytes that SaveExpense uploads; a non-null value is the only check for the
        /// required image. ClearForm sets it back to null.
        /// </summary>
        public byte[] imageData
        {
            get { return _imageData; }
            set { _imageData = value; }
        }
        private string _vendorName;
        public string VendorName
        {
            get => _vendorName;
            set
            {
                _vendorName = value;
                OnPropertyChanged("VendorName");
            }
        }
        private string _ReceiptNumber;
        public string ReceiptNumber
        {
            get => _ReceiptNumber;
            set
            {
                _ReceiptNumber = value;
                OnPropertyChanged("ReceiptNumber");
            }
        }
        private string _PageTitle;
        public string PageTitle
        {
            get => _PageTitle;
            set
            {
                _PageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        private double? _Amount;
        /// <summary>
        /// The setter raises no notification, so ClearForm raises "Amount" itself after resetting
        /// it; the same holds for Gallons.
        /// </summary>
        public double? Amount
        {
            get => _Amount;
            set
            {
                _Amount = value;
            }
        }

        private double? _Gallons;
        public double? Gallons
        {
            get => _Gallons;
            set
            {
                _Gallons = value;
            }
        }
        /// <summary>
        /// When true, SaveExpense refuses to save without EndMiles. ExpenseTypeChange sets it to
        /// true only for IX_ExpenseType 2.
        /// </summary>
        private bool _IsGasReciept;
        public bool IsGasReciept
        {
            get => _IsGasReciept;
            set { _IsGasReciept = value; OnPropertyChanged("IsGasReciept"); }
        }
        
        private int? _EndMiles;
        public int? EndMiles
        {
            get => _EndMiles;
            set
            {
                _EndMiles = value;
                OnPropertyChanged("EndMiles");
            }
        }

        private ExpenseType _SelectedExpenseType;
        public ExpenseType SelectedExpenseType
        {
            get => _SelectedExpenseType;
            set
            {
                _SelectedExpenseType = value;
                OnPropertyChanged("SelectedExpenseType");
            }
        }

        private Customer _selectedCustomer;
        public Customer SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                _selectedCustomer = value;
            }
        }

        private Job _selectedJob;
        public Job SelectedJob
        {
            get => _selectedJob;
            set
            {
                _selectedJob = value;
                OnPropertyChanged("SelectedJob");
            }
        }
        
        public ExpenseViewModel(IPageService pageService)
        {
            _pageService = pageService;
            CommandSaveExpense = new Command(async () => await SaveExpense());
            CommandTakePhotoClick = new Command(async () => await TakePhotoClick());
            CommandPickPhotoClick = new Command(async () => await PickPhotoClick());
            CommandShowVendorSearch = new Command(async () => await ShowVendorSearch());
            CommandResetExpense = new Command(async () => await ClearForm());
            // The view passes the picked ExpenseType as the command parameter; ExpenseTypeChange
            // ignores null.
            CommandExpenseChange = new Command<ExpenseType>(async (x) => await ExpenseTypeChange(x));
            CommandJobSearchView = new Command(async () => await ShowCustomerSearchView());

            CommandRefreshJobSelection = new Command(async () => await RefreshJobSelection());

            IsLoading = false;
            // IX_ExpenseType 2 is the value that ExpenseTypeChange and SetSelectedExpenseType
            // treat as the gas type, and 1 is their default type.
            ExpenseTypes.Add(new ExpenseType() { IX_ExpenseType = 1, Name = "Material" });
            ExpenseTypes.Add(new ExpenseType() { IX_ExpenseType = 2, Name = "Gas" });
            ExpenseTypes.Add(new ExpenseType() { IX_ExpenseType = 3, Name = "Miscellaneous" });
            OnPropertyChanged("ExpenseTypes");
        }
        private async Task TakePhotoClick()
        {
            // Both checks must pass: the device needs a camera and the platform must support
            // taking photos.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await _pageService.DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }
            // The photo is taken with the rear camera, saved at compression quality 75 and resized
            // by MaxWidthHeight to 2000. Cropping is allowed and the photo is not saved to the
            // album.
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Test",
                SaveToAlbum = false,
                CompressionQuality = 75,
                CustomPhotoSize = 50,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 2000,
                AllowCropping = true,
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
            });

            // A null file means the user cancelled, and the form is left as it was.
            if (file == null)
                return;

            ShowPhoto(file);
        }
        private async Task PickPhotoClick()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await _pageService.DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }
            // The picked photo is scaled to the plugin's Medium size. A null result (cancelled
            // pick) is ignored below.
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            });

            if (file == null)
                return;

            ShowPhoto(file);
        }
        /// <summary>Keeps the photo's bytes for the upload and shows a copy of them.</summary>
        private void ShowPhoto(MediaFile file)
        {
            // The bytes are read into memory before the MediaFile is disposed. The preview's
            // factory returns a new MemoryStream over that array on every call, so each image load
            // reads from position 0.
            var stream = file.GetStream();
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var data = imageData = ms.ToArray();
            file.Dispose();
            ImageSource = ImageSource.FromStream(() => new MemoryStream(data));
        }
        private async Task ShowVendorSearch()
        {
            // Only the chosen vendor's Name is kept. The handler pops the search page it pushed
            // below.
            VendorSearchViewModel vendorSearchViewModel = new VendorSearchViewModel(_pageService);
            VendorSearchView vendorSearchView = new VendorSearchView(vendorSearchViewModel);
            vendorSearchViewModel.VendorSelected += async (source, Vendor) =>
            {
                VendorName = Vendor.Name;
                await _pageService.PopAsync();
            };
            await _pageService.PushAsync(vendorSearchView);
        }
        /// <summary>
        /// Checks in order: end miles for gas receipts, then that an image exists. It then creates
        /// the record, uploads the image, and clears the form or offers to add another expense.
        /// Every exit path after IsLoading is set to true sets it back to false.
        /// </summary>
        private async Task SaveExpense()
        {
            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "SaveExpense");
            }
            try
            {
                if (IsGasReciept)
                {
                    // This check runs before IsLoading is set, so returning here leaves the
                    // loading state untouched.
                    if (!EndMiles.HasValue)
                    {
                        await _pageService.DisplayAlert("Expense", "End Miles is required on Gas Expense", "OK");
                        return;
                    }
                }
                IsLoading = true;
                if (imageData != null)
                {
                    
                    
                    // Null numbers are sent as zero. For example, Amount 12.5, Gallons null and
                    // EndMiles 45000 send 12.5, 0.0 and 45000. SelectedExpenseType is read here,
                    // and it is inside the try, so any exception it raises goes to the catch.
                    long exp = await ExpenseStore.CreateExpense(App.AuthToken, TaskId, VendorName, ReceiptNumber, !Amount.HasValue ? 0.00 : Amount.Value, !Gallons.HasValue ? 0.00 : Gallons.Value, !EndMiles.HasValue ? 0 : EndMiles.Value, SelectedExpenseType.IX_ExpenseType);
                    if (App.VerboseLogging)
                    {
                        await ActivityLogger.WriteTraceAsync("Low", Logger, "CreateLocation; result:" + exp.ToString());
                    }
                    // A positive value is the new expense id; zero or less means creation failed
                    // and nothing was stored to roll back.
                    if (exp > 0)
                    {
                        if (await ExpenseStore.UploadExpenseImage(App.AuthToken, imageData, exp))
                        {
                            // "Add another" is offered only when a job is set and someone listens
                            // to ExpenseSaved; otherwise the form and job are cleared and
                            // ExpenseSaved is raised.
                            if (TaskId > 0 && ExpenseSaved != null)
                            {
                                IsLoading = false;
                                
                                // Answering Yes clears only the entry fields, so TaskId and
                                // SelectedJob stay set. ExpenseSaved is not raised, so the page
                                // stays open for the next expense on that job.
                                if (await _pageService.DisplayAlert("Expence", "Add another expense to selected job?", "Yes", "No"))
                                {
                                    //Keep the selected Task information
                                    await ClearForm();
                                    
                                }
                                else
                                {
                                    await ClearForm();
                                    await ClearJob();
                                    await _pageService.DisplayAlert("Expense", "Expense Saved!", "OK");
                                    ExpenseSaved?.Invoke(this, new EventArgs());
                                }
                                
                            }
                            else
                            {
                                IsLoading = false;
                                await ClearForm();
                                await ClearJob();
                                await _pageService.DisplayAlert("Expense", "Expense Saved!", "OK");
                                ExpenseSaved?.Invoke(this, new EventArgs());
                            }
                        }
                        else
                        {
                            IsLoading = false;

                            // The record created above is deleted so that no expense remains
                            // without its image. The form keeps its values, so the user can retry
                            // the save.
                            await ExpenseStore.DeleteExpense(App.AuthToken, exp);
                            await _pageService.DisplayAlert("Expense", "Expense Upload Failed, please try again", "OK");
                        }
                    }
                    else
                    {
                        IsLoading = false;
                        await _pageService.DisplayAlert("Expense", "Expense Save Failed, please try again", "OK");
                    }
                }
                else
                {
                    IsLoading = false;
                    await _pageService.DisplayAlert("Expense", "Image is a required field", "OK");
                }
                
            }
            catch (Exception exc)
            {
                // Any exception, including one from an ExpenseStore call, ends in the same failure
                // alert after the loading state is cleared.
                IsLoading = false;
                await ActivityLogger.WriteErrorAsync("High", Logger, "SaveJob", exc.Message);
                await _pageService.DisplayAlert("Expense", "Expense Save Failed, please try again", "OK");
            }
        }

        /// <summary>
        /// Maps IsGasReciept onto the list entry: true selects IX_ExpenseType 2, false selects 1.
        /// The method completes synchronously, so callers can run it without awaiting.
        /// </summary>
        public async Task SetSelectedExpenseType()
        {
            if (IsGasReciept)
            {
                SelectedExpenseType = ExpenseTypes.First(et => et.IX_ExpenseType.Equals(2));
            }
            else
            {
                SelectedExpenseType = ExpenseTypes.First(et => et.IX_ExpenseType.Equals(1));
            }
            OnPropertyChanged("SelectedExpenseType");
        }
        private async Task ExpenseTypeChange(ExpenseType v)
        {
            if (v == null)
            {
                return;
            }
            // Type 2 turns on the gas-receipt rule, and any other type turns it off, before the
            // selection is stored.
            if (v.IX_ExpenseType.Equals(2))
            {
                IsGasReciept = true;
            }
            else
            {
                IsGasReciept = false;
            }
            SelectedExpenseType = v;
        }
        /// <summary>
        /// Posts the reset to the main thread and returns without waiting for it, so the returned
        /// Task can complete before the fields are cleared. The photo goes back to a bundled
        /// placeholder image. TaskId, SelectedJob and the expense type are not touched.
        /// </summary>
        private async Task ClearForm()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                ImageSource = ImageSource.FromResource("baseline_money_black_24dp.png");
                imageData = null;
                VendorName = "";
                ReceiptNumber = "";
                Amount = null;
                Gallons = null;
                EndMiles = null;
                // Amount and Gallons have setters that don't notify, so the view learns of their
                // reset only through these calls.
                OnPropertyChanged("Gallons");
                OnPropertyChanged("Amount");
                OnPropertyChanged("ImageSource");       
            });
            
        }
        /// <summary>
        /// Drops the job link; a TaskId of 0 makes the next save skip the "add another" prompt.
        /// </summary>
        private async Task ClearJob()
        {
            TaskId = 0;            
            SelectedJob = null;
            OnPropertyChanged("SelectedJob");
        }
        /// <summary>
        /// Has the same effect as ClearJob and is bound to its own command.
        /// </summary>
        private async Task RefreshJobSelection()
        {
            TaskId = 0;
            SelectedJob = null;
            OnPropertyChanged("SelectedJob");

        }
        /// <summary>
        /// Runs a two-step pick: a customer first, then a job search scoped to that customer. The
        /// chosen job becomes the expense's TaskId.
        /// </summary>
        public async Task ShowCustomerSearchView()
        {
            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ShowCustomerSearchView");
            }
            
            CustomerSearchViewModel customerSearchViewModel = new CustomerSearchViewModel(_pageService);
            CustomerSearchView customerSearchView = new CustomerSearchView(customerSearchViewModel, _pageService);
            // The customer page is popped before the job page is pushed, so only one search page
            // is on the stack at a time.
            customerSearchViewModel.CustomerSelected += async (source, customer) => {
                SelectedCustomer = customer;
                await _pageService.PopAsync();
                await ShowJobSearchView();
            };
            await _pageService.PushAsync(customerSearchView);
        }
        /// <summary>
        /// Selecting a job copies its ID into TaskId, which SaveExpense sends with the new expense.
        /// </summary>
        private async Task ShowJobSearchView()
        {
            if (App.VerboseLogging)
            {
                await ActivityLogger.WriteTraceAsync("Low", Logger, "ShowJobSearchView");
            }

            JobsSearchViewModel jobSearchViewModel = new JobsSearchViewModel(SelectedCustomer, _pageService);
            JobSearchView jobSearchView = new JobSearchView(jobSearchViewModel, _pageService);
            jobSearchViewModel.JobSelected += (source, job) => {
                SelectedJob = job;
                TaskId = SelectedJob.ID;
                _pageService.PopAsync();
            };
            await _pageService.PushAsync(jobSearchView);
        }
    }
}
