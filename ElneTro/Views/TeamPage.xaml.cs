/*
 * Xamarin.Forms page that builds its own TeamViewModel as the binding context, keeps the Shell
 * navigation bar visible, and passes each page appearance on to that view model.
 */
using ElneTro.Models;
using ElneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamPage : ContentPage
    {
        TeamViewModel _viewModel;

        public TeamPage()
        {
            InitializeComponent();

            // The same instance goes into _viewModel, so OnAppearing can call it without casting
            // BindingContext.
            BindingContext = _viewModel = new TeamViewModel();
            Shell.SetNavBarIsVisible(this, true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs every time the page appears, not only on first construction.
            _viewModel.OnAppearing();
        }
    }
}
