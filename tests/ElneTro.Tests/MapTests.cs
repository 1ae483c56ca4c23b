/*
 * Each test settles the app, opens GMapPage through OpenMap, and then reads the Map view and its
 * view model on the main thread through Phone.OnMain and Phone.RunOnMain. The first test checks
 * the pins and the starting camera built from the Atlanta fixture, and checks that an info-window
 * tap opens the location detail. The second test types a city prefix and checks both the
 * suggestions and the request sent for them. It then picks a suggestion and checks that the map
 * moves and the list empties.
 */
using System.Linq;
using ElneTro.Models;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The map of all locations (GMapPage) and its city search.
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void MapPinsEveryLocationUnderOneCameraAndOpensTheDetailFromAnInfoWindow()
        {
            // Under de-DE the decimal separator is a comma, so the exact coordinates below show
            // that positions are read the same under that culture.
            using (var run = new AppRun(fix: AppRun.Atlanta, culture: "de-DE"))
            {
                var page = OpenMap(run);
                var map = AppRun.Find<Map>(page, "mapView");
                // The count is polled with WaitFor because the four pins need not be there when
                // the page first shows.
                Assert.True(run.WaitFor(() => map.Pins.Count == 4));
                var bounds = Phone.OnMain(() => map.InitialCameraUpdate.Bounds);
                // The south edge, 29.79, is the latitude of the 96DUR-HOU pin checked below, so
                // the starting camera's box reaches down to that pin.
                Assert.Equal((29.79, -111.0373), (bounds.SouthWest.Latitude, bounds.SouthWest.Longitude));
                Assert.Equal((45.6793, -84.383), (bounds.NorthEast.Latitude, bounds.NorthEast.Longitude));

                // Each pin's Tag holds its RemoteJson, and its Id picks out one location.
                var pin = Phone.OnMain(() => map.Pins.Single(p => ((RemoteJson)p.Tag).Id == "96DUR-HOU"));
                Assert.Equal("Duro Grill Heights", pin.Label);
                Assert.Equal((29.79, -95.398), (pin.Position.Latitude, pin.Position.Longitude));
                Phone.RunOnMain(() => map.SelectedPin = pin);
                // Selecting a pin is expected to turn the page title into a hint before any detail
                // page opens.
                Assert.Equal("Tap bubble for more info", Phone.OnMain(() => page.Title));

                // The info-window click must open AboutDetailPage bound to a view model with the
                // same Id as the pin.
                Phone.RunOnMain(() => map.SendInfoWindowClicked(pin));
                var detail = run.Shows<AboutDetailPage>();
                Assert.Equal("96DUR-HOU", Phone.OnMain(() => ((AboutDetailViewModel)detail.BindingContext).Id));
            }
        }

        [Fact]
        public void MapSearchSuggestsCitiesAndMovesToTheChosenOne()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var page = OpenMap(run);
                var map = AppRun.Find<Map>(page, "mapView");
                var vm = (GMapViewModel)page.BindingContext;
                Phone.RunOnMain(() => vm.SearchBarText = "At");
                AppRun.Run(vm.AddressSearchCommand);
                // The prefix "At" is expected to give exactly two suggestions.
                Assert.True(run.WaitFor(() => vm.PlaceSearchAutoComplete.Count == 2));
                var athens = Phone.OnMain(() => vm.PlaceSearchAutoComplete.Single(p => p.structured_formatting.main_text == "Athens"));
                Assert.Equal("Athens, GA, USA", athens.description);
                // The request log must show the autocomplete call carrying the typed text and
                // App.GoogleApiKey.
                Assert.Contains(run.Requests, r => r.Contains("autocomplete/json?input=At&key=" + App.GoogleApiKey));

                AppRun.Run(vm.PlacePredictionSelectCommand, athens);
                // VisibleRegion is polled until it is set, and then its center must be the chosen
                // city's position.
                Assert.True(run.WaitFor(() => map.VisibleRegion != null));
                Assert.Equal((33.9519, -83.3576), Phone.OnMain(() => (map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude)));
                // After a choice is made, the suggestion list must be emptied.
                Assert.Empty(Phone.OnMain(() => vm.PlaceSearchAutoComplete.ToList()));
            }
        }

        static GMapPage OpenMap(AppRun run)
        {
            run.Settle();
            // OpenMap waits on the GoTo task itself before it asks for the shown page.
            Phone.GoTo("//AboutPage/GMapPage").Wait();
            return run.Shows<GMapPage>();
        }
    }
}
