/*
 * Shows a detail page backed by AboutDetailViewModel and hands that view model the page's Google
 * map control. It hides the social and email rows for which the view model has no value, and opens
 * the platform maps app at the entry's coordinates. Each time the page appears, the map is
 * reassigned and the view model's OnAppearing runs before the visibility checks read its
 * properties.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ElneTro.ViewModels;
using ElneTro.Services;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace ElneTro.Views
{
    public partial class AboutDetailPage : ContentPage
    {
        AboutDetailViewModel _viewModel;
        public AboutDetailPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new AboutDetailViewModel();
            // The map control is handed over here and again in OnAppearing, and zoom buttons are
            // turned off both times.
            _viewModel.Map = mapView;
            mapView.UiSettings.ZoomControlsEnabled = false;

            Shell.SetNavBarIsVisible(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.Map = mapView;
            _viewModel.OnAppearing();
            mapView.UiSettings.ZoomControlsEnabled = false;
            // These checks run after _viewModel.OnAppearing so they see its loaded values. This
            // code only ever hides these rows and never shows them again.
            if (_viewModel.Facebook == null)
            {
                GridFacebook.IsVisible = false;
            }
            if (_viewModel.Twitter == null)
            {
                GridTwitter.IsVisible = false;
            }
            if (_viewModel.Instagram == null)
            {
                GridInstagram.IsVisible = false;
            }
            if (_viewModel.Youtube == null)
            {
                GridYoutube.IsVisible = false;
            }
            // Only Email also treats an empty string as missing; the social rows are hidden only
            // when their value is null.
            if (_viewModel.Email == "" || _viewModel.Email == null)
            {
                GridEmail.IsVisible = false;
            }
        }
        public async void NavigateTo(String name, Xamarin.Essentials.Location location)
        {
            // Name becomes the label shown in the external maps app.
            var options = new MapLaunchOptions { Name = name };


            await Xamarin.Essentials.Map.OpenAsync(location, options);
        }
        private void HooTapped(object sender, EventArgs e)
        {

        }
        private void CarIconTapped(object sender, EventArgs e)
        {
            
            // Location is expected as "latitude,longitude" text. For "52.5,13.4", coords becomes
            // ["52.5","13.4"] and the Location gets latitude 52.5 and longitude 13.4. Invariant
            // culture keeps the dot as the decimal separator on devices whose locale uses a comma.
            // Text without a comma leaves coords with one element, and coords[1] then throws.
            string[] coords = _viewModel.Location.Split(',');
            Xamarin.Essentials.Location loc = new Xamarin.Essentials.Location(Convert.ToDouble(coords[0], CultureInfo.InvariantCulture), Convert.ToDouble(coords[1], CultureInfo.InvariantCulture));
            NavigateTo(_viewModel.Name, loc);
        }
        private async void GoBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
