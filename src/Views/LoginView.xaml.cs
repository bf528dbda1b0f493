/*
 * Code-behind for a Xamarin.Forms login page that binds a LoginViewModel and shows a
 * platform-specific image. Tapping that image swaps in a fresh LoginView with a new view model. An
 * authentication callback passes the token to the view model's login command.
 */
using MobileTime_vNext.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTime_vNext.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView(LoginViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;

            var imageSource = new FileImageSource();
            // On any platform other than iOS or Android, File stays unset and the image shows
            // nothing.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    imageSource.File = "Default-568h@2x.png";
                    break;
                case Device.Android: 
                    imageSource.File = "Default568hx.png";
                    break;
            }

            ImgLoading.Source = imageSource;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapGestureRecognizerTapped;
            ImgLoading.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void OnTapGestureRecognizerTapped(object sender, System.EventArgs args)
        {
            // A new view model with its own PageService means the new page keeps no state from
            // this one.
            var vm = new LoginViewModel(new PageService());
            Application.Current.MainPage= new LoginView(vm);
        }

        public LoginViewModel ViewModel
        {
            get
            {
                // Returns null if BindingContext holds any other type.
                return BindingContext as LoginViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        public void OnAuthenticationCompleted(bool isAuthenticated, string token)
        {
            // On failure nothing runs and the token is dropped.
            if (isAuthenticated)
            {
                ViewModel.LoginCommand.Execute(token);
            }
        }
    }
}
