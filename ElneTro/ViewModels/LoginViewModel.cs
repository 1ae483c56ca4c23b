using Xamarin.Forms;

namespace ElneTro.ViewModels
{
    /// <summary>
    /// Login page: its one button takes the user into the app.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        public Command LoginCommand { get; }

        public LoginViewModel()
        {
            LoginCommand = new Command(OnLoginClicked);
        }

        async void OnLoginClicked()
        {
            // The leading "//" makes this an absolute route, so the home tab replaces the login page.
            await Shell.Current.GoToAsync("//HomePage");
        }
    }
}
