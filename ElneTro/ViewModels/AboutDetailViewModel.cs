/*
 * Shows the detail of one location. Shell passes an id through the ItemId query property, which
 * fetches the record and fills the bound properties, the favorite look and the opening-hours list.
 * OnAppearing then reads Location as "lat,lon" text, drops a pin on the Map and schedules a camera
 * move to that pin. Commands route taps to the phone dialer, mail composer, maps app and browser,
 * and to the menu and order pages, which also receive the chosen address through MessagingCenter.
 * SetPreferredLocation stores or clears this location as the favorite in Settings and moves the
 * push-topic subscription with it.
 */
using Acr.UserDialogs;
using ElneTro.Models;
using Plugin.FirebasePushNotification;
using Plugin.StoreReview;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Map = Xamarin.Forms.GoogleMaps.Map;

namespace ElneTro.ViewModels
{
    /// <summary>
    /// One row of the hours list; IsToday is true only for the row whose day name matches the
    /// current local weekday.
    /// </summary>
    public class HoursOf
    {
        public string Day { get; set; }
        public string Hours { get; set; }
        public bool IsToday { get; set; }
    }

    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class AboutDetailViewModel : BaseViewModel
    {
        private Map map;
        private string id, itemId, name, address, location, phone, email, hoo, website, sociallinks, youtube, facebook, twitter, instagram, directions, murl, ourl, currentday;
        private bool prefId;
        private Color favoriteColor;
        private string favoriteIcon;
        private bool preferredLocation;

        /// <summary>
        /// Numbers the days from Monday = 0 to Sunday = 6, so GetHours maps the first
        /// comma-separated entry of HOO to Monday. The member names must match the System.DayOfWeek
        /// names, because the two are compared as strings.
        /// </summary>
        public enum DaysOfWeek
        {
            Sunday = 6,
            Monday = 0,
            Tuesday = 1,
            Wednesday = 2,
            Thursday = 3,
            Friday = 4,
            Saturday = 5
        }


        public Map Map { get => map; set => SetProperty(ref map, value); }

        public bool PreferredLocation { get => preferredLocation; set => SetProperty(ref preferredLocation, value); }
        public string Id { get => id; set => SetProperty(ref id, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Title { get => name; set => SetProperty(ref name, value); }
        public string Address { get => address; set => SetProperty(ref address, value); }
        public string Location { get => location; set => SetProperty(ref location, value); }

        //pretty phone number
        public string Phone
        {
            // Exactly ten characters are required, and a null, empty or other-length value gives
            // the fixed fallback number. Ten digits such as 5551234567 become (555) 123-4567. Ten
            // characters that are not all digits fail the regex match and come back unchanged.
            get => (phone == string.Empty || phone == null || phone.Length != 10) ? "555-555-0100" : Regex.Replace(phone, @"(\d{3})(\d{3})(\d{4})", "($1) $2-$3");
            set => SetProperty(ref phone, value);
        }
        public string Email { get => email; set => SetProperty(ref email, value); }

        public string CurrentDay { get => currentday; set => SetProperty(ref currentday, value); }
        /// <summary>
        /// Bound list of day rows. It is created once in the constructor and refilled in place by
        /// GetHours, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<HoursOf> HoursOfOpp { get; }

        /// <summary>
        /// Needs Map assigned and Location set as "lat,lon" with invariant-culture numbers, for
        /// example "40.71,-74.00". A null Location or a missing comma throws here, because this
        /// method has no catch.
        /// </summary>
        public void OnAppearing()
        {
            var lat = Convert.ToDouble(Location.Split(',')[0], CultureInfo.InvariantCulture);
            var lon = Convert.ToDouble(Location.Split(',')[1], CultureInfo.InvariantCulture);

            var pin = new Pin()
            {
                Label = Name,
                Position = new Position(lat, lon),
                Type = PinType.Place
            };

            // Red marks a location whose record has PreferredLocation set, and blue marks any
            // other. The color comes from the data, not from the user's favorite in Settings.
            if (PreferredLocation)
            {
                pin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red);
            }
            else
            {
                pin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue);
            }

            Map.Pins.Add(pin);

            // Not awaited, so OnAppearing goes on to set the map options while LoadCamera runs.
            // The pin added above is the one MoveCameraToPin later centers on.
            LoadCamera();

            Map.UiSettings.ZoomControlsEnabled = false;
        }

        /// <summary>
        /// While Map is null, this blocks the calling thread for one second and calls itself again
        /// without awaiting, repeating until Map is set. Bad Location text throws in the parse, the
        /// catch swallows it, and no camera move is scheduled.
        /// </summary>
        public async Task LoadCamera()
        {
            try
            {
                if (Map == null)
                {
                    System.Threading.Thread.Sleep(1000);
                    LoadCamera();
                    return;
                }

                var lat = Convert.ToDouble(Location.Split(',')[0], CultureInfo.InvariantCulture);
                var lon = Convert.ToDouble(Location.Split(',')[1], CultureInfo.InvariantCulture);

                // Delays the camera move by half a second, presumably so the map has its pin
                // before it centers; MoveCameraToPin returns false, so it runs only once.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), MoveCameraToPin);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Timer callback that zooms, animated, to a 500 m radius around the first pin and selects
        /// that pin so its label shows. With no pins, Pins[0] throws and the catch also returns
        /// false, so the timer never repeats either way.
        /// </summary>
        private bool MoveCameraToPin()
        {
            try
            {
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(Map.Pins[0].Position, Distance.FromMeters(500)), true);
                if (Map.Pins[0] != null)
                {
                    Map.SelectedPin = Map.Pins[0];
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds HoursOfOpp from HOO, one comma-separated entry per day starting with Monday.
        /// For example, "9-5,9-5,,9-5,9-5,10-2,'*12-4*'" gives Monday 9-5, Wednesday Closed,
        /// Saturday 10-2 and Sunday 12-4. An eighth entry wraps back to Monday through index % 7,
        /// and fewer than seven entries leave the later days out.
        /// </summary>
        public void GetHours()
        {
            // The split runs before the try, so hoo must be non-null when this is called;
            // LoadItemId sets HOO just before calling it.
            var days = hoo.Split(',');


            DaysOfWeek day;
            var today = DateTime.Now.DayOfWeek;

            bool highlight = false;
            // Cleared first, so a repeated load replaces the rows instead of appending to them.
            HoursOfOpp.Clear();

            try
            {
                foreach (var (item, index) in days.Select((v, i) => (v, i)))
                {
                    day = (DaysOfWeek)(index % 7);

                    // Both sides are English day names from ToString, for example "Monday" on both
                    // sides when today is a Monday.
                    if (day.ToString() == today.ToString())
                    {
                        highlight = true;
                    }
                    else
                        highlight = false;

                    // Strips asterisks, spaces and single quotes from both ends of each entry; an
                    // empty entry, or one holding only spaces, shows as "Closed".
                    var trimChars = new[] { '*', ' ', '\'' };

                    HoursOfOpp.Add(new HoursOf
                    {
                        Day = day.ToString(),
                        Hours = string.IsNullOrWhiteSpace(item) ? "Closed" : item.Trim(trimChars),
                        IsToday = highlight
                    });

                }
            }
            catch (Exception ex)
            {

            }

        }

        public string HOO { get => hoo; set => SetProperty(ref hoo, value); }
        public string MUrl { get => murl; set => SetProperty(ref murl, value); }
        public string OUrl { get => ourl; set => SetProperty(ref ourl, value); }
        public string Website { get => website; set => SetProperty(ref website, value); }
        public string SocialLinks { get => sociallinks; set => SetProperty(ref sociallinks, value); }
        public string Youtube { get => youtube; set => SetProperty(ref youtube, value); }
        public string Twitter { get => twitter; set => SetProperty(ref twitter, value); }
        public string Facebook { get => facebook; set => SetProperty(ref facebook, value); }
        public string Instagram { get => instagram; set => SetProperty(ref instagram, value); }
        public string Directions { get => directions; set => SetProperty(ref directions, value); }

        //prefId is only for button text purpose, it is different to preferredLocation which makes the marker pin red
        public bool PrefId { get => prefId; set => SetProperty(ref prefId, value); }
        public Color FavoriteColor { get => favoriteColor; set => SetProperty(ref favoriteColor, value); }
        public string FavoriteIcon { get => favoriteIcon; set => SetProperty(ref favoriteIcon, value); }

        /// <summary>
        /// Shell sets this from the ItemId query parameter. The setter stores the field without
        /// raising PropertyChanged and starts LoadItemId. That call returns at its first await, so
        /// the other properties fill in later.
        /// </summary>
        public string ItemId
        {
            get => itemId;
            set
            {
                itemId = value;
                LoadItemId(value);
            }
        }

        public Command StorePreferredLocation
        {
            get; private set;
        }


        public Command MenuClicked
        {
            get; private set;
        }

        public Command OrderClicked
        {
            get;
            private set;
        }

        public Command<string> PhoneDialer { get; }

        public Command<string> EmailLauncher { get; }

        public Command<string> NavigateTo { get; }

        public Command<string> WebsiteLauncher { get; }

        public Command CatchAllTapped { get; }

        public Command<string> SocialLauncher { get; }

        public List<HoursOf> ListHours = new List<HoursOf>();

        /// <summary>
        /// Declared async void, so callers cannot await it or see its failures. Any exception,
        /// including one from a null record, is swallowed, and properties assigned before the
        /// failing step keep their new values.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                RemoteJson remoteJson = await RemoteDataStore.GetAsync(itemId);
                Id = remoteJson.Id;
                Name = remoteJson.LocationName;
                // Builds a two-line address: the street on the first line, then "City, State Zip".
                Address = remoteJson.Address + "\n" + remoteJson.City + ", " + remoteJson.State + " " + remoteJson.Zip;
                Location = remoteJson.Location;
                Phone = remoteJson.Phone;
                Email = remoteJson.Email;
                HOO = remoteJson.Hours;
                Website = remoteJson.WebsiteURL;
                PreferredLocation = remoteJson.PreferredLocation;
                // The menu and order addresses are fixed site bases plus this record's ShortUrl.
                // SetPreferredLocation copies them into Settings when this location becomes the
                // favorite.
                MUrl = "https://menu.foodsite.example/" + remoteJson.ShortUrl;
                OUrl = "https://my.foodsite.example/" + remoteJson.ShortUrl;

                // PrefId is inverted: false means this location already is the stored favorite,
                // and true means it is not. SetFavorite reads it the same way.
                if (Settings.PreferredLocation == itemId)
                {
                    PrefId = false;
                    OnPropertyChanged(nameof(PrefId));
                }
                else
                {
                    PrefId = true;
                    OnPropertyChanged(nameof(PrefId));
                }

                SocialLinks = remoteJson.SocialURL;

                if (!string.IsNullOrEmpty(SocialLinks))
                {
                    // Sorts the comma-separated social URLs by substring, checked in the order
                    // twitter, facebook, instagram, youtube. An item naming none of these is
                    // dropped, and a later item for the same network overwrites an earlier one.
                    var items = sociallinks.Split(',');
                    foreach (var item in items)
                    {
                        if (item.Contains("twitter"))
                            Twitter = item;
                        else if (item.Contains("facebook"))
                            Facebook = item;
                        else if (item.Contains("instagram"))
                            Instagram = item;
                        else if (item.Contains("youtube"))
                            Youtube = item;
                    }
                }

                Directions = remoteJson.Directions;
                // SetFavorite runs after PrefId is decided, so the icon and color match it.
                // GetHours needs HOO, which is assigned above.
                SetFavorite();
                GetHours();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Wires each command to its handler and starts with the same color and glyph that
        /// SetFavorite gives when PrefId is true.
        /// </summary>
        public AboutDetailViewModel()
        {
            PhoneDialer = new Command<string>(OpenDialer);
            EmailLauncher = new Command<string>(OpenEmail);
            NavigateTo = new Command<string>(OpenMaps);
            WebsiteLauncher = new Command<string>(OpenWebsite);
            CatchAllTapped = new Command(LocalCatchAll);
            HoursOfOpp = new ObservableCollection<HoursOf>();
            SocialLauncher = new Command<string>(OpenSocial);
            StorePreferredLocation = new Command(SetPreferredLocation);
            OrderClicked = new Command(LocalOrderClicked);
            MenuClicked = new Command(LocalMenuClicked);
            FavoriteColor = Color.Accent;
            FavoriteIcon = "\uF7A9";
        }

        /// <summary>
        /// Sends MUrl under "ChangeMenuUrl" to any subscribed menu page, then navigates by absolute
        /// route, passing the same value as the SentUrl query parameter.
        /// </summary>
        public async void LocalMenuClicked()
        {
            //send url message to the menu page to load menu
            MessagingCenter.Send(MUrl, "ChangeMenuUrl");

            await Shell.Current.GoToAsync($"//AccountPage/MenuPage?SentUrl={MUrl}");
        }

        /// <summary>
        /// Same pattern as LocalMenuClicked, using OUrl, the "ChangeOrderUrl" message and the order
        /// route.
        /// </summary>
        public async void LocalOrderClicked()
        {
            //send url message to the order page to load order screen
            MessagingCenter.Send(OUrl, "ChangeOrderUrl");

            await Shell.Current.GoToAsync($"//OrderPage?SentUrl={OUrl}");
        }

        /// <summary>
        /// Branches on the chosen button text, so each label must match its comparison exactly.
        /// Cancel, or dismissing the sheet, matches no branch and does nothing. Directions use
        /// Location, not Address.
        /// </summary>
        public async void LocalCatchAll()
        {
            var action = await Shell.Current.DisplayActionSheet("Would you like to..?", "Cancel", null, "Set as a favorite", "Get directions", "View the menu", "Place an order");

            if (action == "Set as a favorite")
            {
                SetPreferredLocation();
            }
            else if (action == "Get directions")
            {
                OpenMaps(Location);
            }
            else if (action == "View the menu")
            {
                LocalMenuClicked();
            }
            else if (action == "Place an order")
            {
                LocalOrderClicked();
            }
        }

        /// <summary>
        /// With no Location yet, this blocks on ExecuteLocationLoadCommand(false) and returns
        /// bounds that fit every entry of LocationInfo with zero padding. With a Location, it
        /// centers there at zoom 13.
        /// </summary>
        public CameraUpdate FirstCameraUpdate
        {
            get
            {
                if (Location == null)
                {
                    ExecuteLocationLoadCommand(false).Wait();

                    var positions = new List<Position>();

                    foreach (var ri in LocationInfo)
                    {
                        positions.Add(new Position(Convert.ToDouble(ri.Lat, CultureInfo.InvariantCulture), Convert.ToDouble(ri.Lon, CultureInfo.InvariantCulture)));
                    }

                    return CameraUpdateFactory.NewBounds(Bounds.FromPositions(positions), 0);


                }
                else
                {
                    var coords = Location.Split(',');

                    var cameraPosition = new CameraPosition(new Position(Convert.ToDouble(coords[0], CultureInfo.InvariantCulture), Convert.ToDouble(coords[1], CultureInfo.InvariantCulture)), 13);

                    return CameraUpdateFactory.NewCameraPosition(cameraPosition);
                }
            }

        }

        /// <summary>
        /// Takes "lat,lon" text such as Location and opens the platform maps app in driving mode,
        /// labeled with Address. A malformed value throws in the parse, and the catch leaves
        /// nothing opened.
        /// </summary>
        public async void OpenMaps(string locGpsCords)
        {
            try
            {
                var coords = locGpsCords.Split(',');
                var location = new Xamarin.Essentials.Location(Convert.ToDouble(coords[0], CultureInfo.InvariantCulture), Convert.ToDouble(coords[1], CultureInfo.InvariantCulture));
                var options = new MapLaunchOptions { Name = Address, NavigationMode = NavigationMode.Driving };

                await Xamarin.Essentials.Map.OpenAsync(location, options);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds a tel: URI from the raw argument. If TryCreate fails, telPhone stays null and is
        /// still passed to Launcher.OpenAsync; any exception is swallowed.
        /// </summary>
        public async void OpenDialer(string phoneNumber)
        {
            try
            {
                Uri telPhone = null;
                Uri.TryCreate(String.Format("tel:{0}", phoneNumber), UriKind.Absolute, out telPhone);
                await Launcher.OpenAsync(telPhone);
            }
            catch (Exception ex)
            {

            }
        }

        public async void OpenWebsite(string webSite)
        {
            // A null or non-absolute address throws in the Uri constructor; the catch keeps it from
            // leaving this async void method, so nothing opens.
            try
            {
                await Browser.OpenAsync(new Uri(webSite), BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same handling as OpenWebsite, applied to one of the social URLs split out in LoadItemId.
        /// </summary>
        public async void OpenSocial(string social)
        {
            try
            {
                await Browser.OpenAsync(new Uri(social), BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens a compose screen addressed only to emailAddress, with the location name as the
        /// subject and an empty body. FeatureNotSupportedException is thrown when the device has no
        /// mail support; that and every other failure are swallowed.
        /// </summary>
        public async void OpenEmail(string emailAddress)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = Name,
                    Body = string.Empty
                };
                //comma seperate further addresses here
                var emailHardCoded = new List<string>();

                emailHardCoded.Add(emailAddress);

                message.To = emailHardCoded;

                await Xamarin.Essentials.Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Toggles the favorite. After the flip, PrefId is true when this location was the favorite
        /// and is being cleared, and false when it is being made the favorite. Either way, pages
        /// listening for ChangeMenuUrl and ChangeOrderUrl get the new addresses.
        /// </summary>
        public async void SetPreferredLocation()
        {
            PrefId = !PrefId;
            SetFavorite();
            if (PrefId)
            {
                // Clearing drops the push topic named by the stored location id, then falls back
                // to the organisation-wide menu and order addresses built from Settings.OrgUrl.
                CrossFirebasePushNotification.Current.Unsubscribe(Settings.PreferredLocation);
                Settings.SubscribedToLocation = false;
                Settings.PreferredLocation = string.Empty;

                Settings.MenuUrl = MenuUrl = "https://menu.foodsite.example/" + Settings.OrgUrl;
                Settings.OrderUrl = "https://my.foodsite.example/" + Settings.OrgUrl;

                MessagingCenter.Send("https://menu.foodsite.example/" + Settings.OrgUrl, "ChangeMenuUrl");
                MessagingCenter.Send("https://my.foodsite.example/" + Settings.OrgUrl, "ChangeOrderUrl");
            }
            else
            {
                // Setting unsubscribes the previous favorite's topic before
                // Settings.PreferredLocation is overwritten, because the old id is gone
                // afterwards. The new topic is named by ItemId itself.
                CrossFirebasePushNotification.Current.Unsubscribe(Settings.PreferredLocation);
                Settings.PreferredLocation = ItemId;
                Settings.MenuUrl = MenuUrl = MUrl;
                Settings.OrderUrl = OrderUrl = OUrl;
                CrossFirebasePushNotification.Current.Subscribe(Settings.PreferredLocation);
                Settings.SubscribedToLocation = true;
                MessagingCenter.Send(MenuUrl, "ChangeMenuUrl");
                MessagingCenter.Send(OrderUrl, "ChangeOrderUrl");
            }

        }

        /// <summary>
        /// PrefId true gives the accent color and the first glyph; false gives red and the second
        /// glyph.
        /// </summary>
        private void SetFavorite()
        {
            if (PrefId)
            {
                FavoriteColor = Color.Accent;
                FavoriteIcon = "\uF7A9";
                return;
            }
            FavoriteColor = Color.Red;
            FavoriteIcon = "\uF004";
        }
    }
}
