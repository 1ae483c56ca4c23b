/*
 * Hosts the about view with its view model, passes appearing on to it, routes to the map page
 * through Shell and asks for confirmation before closing the app on back.
 */
using System;
using Xamarin.Forms;
using ElneTro.Services;
using ElneTro.ViewModels;

namespace ElneTro.Views
{
    public partial class AboutPage : ContentPage
    {
        AboutViewModel _viewModel;
        public AboutPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new AboutViewModel();

            Shell.SetNavBarIsVisible(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();

        }
        private void OpenMapView(object sender, EventArgs e)
        {
            
            // The // prefix makes the route absolute from the Shell root, and GMapPage is pushed
            // under AboutPage. The returned task is not awaited.
            Shell.Current.GoToAsync("//AboutPage/GMapPage"); //string param specifies Route
        }

        protected override bool OnBackButtonPressed()
        {
            // This override must return synchronously, so the alert is awaited inside this
            // main-thread callback. CloseApp runs only on Yes, and only if a platform service is
            // registered.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("Alert!", "Do you really want to exit?", "Yes", "No");
                if (answer == true)
                {
                    DependencyService.Get<IDeviceSpecificService>()?.CloseApp();
                }
            });
            // Returning true consumes the back press, so default navigation never happens and the
            // dialog alone decides.
            return true;
            
        }
    }
}
