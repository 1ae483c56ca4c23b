/*
 * Shows a Google map, hands it to the view model taken from the binding context, and enables
 * location, traffic and the map toolbar. Selecting a pin changes the page title. Tapping or
 * long-tapping a place pin's info bubble navigates to a detail page for that pin's item. Each time
 * the page appears, it also notifies the view model.
 */
using ElneTro.Converters;
using ElneTro.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms.GoogleMaps;
using ElneTro.Models;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GMapPage : ContentPage
    {
        GMapViewModel _viewModel;

        public GMapPage()
        {
            InitializeComponent();

            // Must come after InitializeComponent, which sets the binding context and creates
            // mapView.
            _viewModel = BindingContext as GMapViewModel;
            _viewModel.Map = mapView;

            mapView.MyLocationEnabled = true;
            mapView.IsTrafficEnabled = true;
            mapView.UiSettings.MapToolbarEnabled = true;

            mapView.InfoWindowClicked += MapView_InfoWindowClicked;
            mapView.InfoWindowLongClicked += MapView_InfoWindowLongClicked;
            mapView.SelectedPinChanged += MapView_SelectedPinChanged;

        }

        private void MapView_SelectedPinChanged(object sender, SelectedPinChangedEventArgs e)
        {
            if(e.SelectedPin != null)
            {
                Title = "Tap bubble for more info";
            }
            else
            {
                Title = "Select a location";
            }
        }

        void DoNavigationWithTag(RemoteJson remoteJson)
        {
            // Because the query key comes from the property name, an Id of 7 gives
            // "AboutDetailPage?ItemId=7".
            Shell.Current.GoToAsync($"AboutDetailPage?{nameof(AboutDetailViewModel.ItemId)}={remoteJson.Id}");
        }

        private void MapView_InfoWindowLongClicked(object sender, InfoWindowLongClickedEventArgs e)
        {
            // Only place pins navigate, and their Tag is cast to RemoteJson, so place pins must
            // carry one.
            if (e.Pin.Type == PinType.Place)
            {
                DoNavigationWithTag((RemoteJson)e.Pin.Tag);
            }
        }

        private void MapView_InfoWindowClicked(object sender, InfoWindowClickedEventArgs e)
        {
            if (e.Pin.Type == PinType.Place)
            {
                DoNavigationWithTag((RemoteJson)e.Pin.Tag);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
