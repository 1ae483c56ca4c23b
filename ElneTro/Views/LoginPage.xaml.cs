/*
 * Login screen that loads its XAML layout and binds it to a new LoginViewModel.
 */
using ElneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }
    }
}
