/*
 * Opens a location's detail page by route after the first load, then checks what the page and its
 * view model show: address, phone, hours, map pin and region, the social and email rows, the
 * favourite toggle with its push topics and URLs, and the launchers and action sheet. Launcher
 * effects are read from lines printed to the run's output ("[Map]", "[Browser]", "[Email]",
 * "[Launcher]"). Push topics are read from CrossFirebasePushNotification and stored values from
 * the static Settings. OpenDetail does the navigation and waits until the page's view model holds
 * the requested id.
 */
using System;
using System.Linq;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;
using Map = Xamarin.Forms.GoogleMaps.Map;

namespace ElneTro.Tests
{
    /// <summary>
    /// A location's detail page (AboutDetailPage), its launchers, favourite, menu and order.
    /// </summary>
    public class DetailTests
    {
        [Fact]
        public void DetailShowsTheLocationWithItsPinAndHidesRowsWithoutALink()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var page = OpenDetail(run, "96DUR-HOU");
                var vm = (AboutDetailViewModel)page.BindingContext;
                Assert.Equal("Duro Grill Heights", Phone.OnMain(() => page.Title));
                Assert.Equal("2200 Sample Avenue\nHouston, TX 77008", vm.Address);
                Assert.Equal("(713) 555-0102", vm.Phone);
                Assert.Equal(7, vm.HoursOfOpp.Count);
                // Index 6 is the seventh entry, which is Sunday in the Monday-first order the
                // hours test checks.
                Assert.Equal("11:00 AM - 8:00 PM", vm.HoursOfOpp[6].Hours);

                var map = AppRun.Find<Map>(page, "mapView");
                Assert.Equal("Duro Grill Heights", Phone.OnMain(() => map.Pins.Single().Label));
                // The pin is selected and the map centred only after the page appears, so both are
                // polled until the region's centre has the location's latitude.
                Assert.True(run.WaitFor(() => map.SelectedPin != null && map.VisibleRegion.Center.Latitude == 29.79));

                // A row is visible only when its link is set. Here Facebook, Instagram and Email
                // are set, and Twitter and Youtube are not.
                Assert.Equal(new[] { true, false, true, false, true }, new[] { "GridFacebook", "GridTwitter", "GridInstagram", "GridYoutube", "GridEmail" }.Select(n => AppRun.Find<Grid>(page, n).IsVisible));
                // BZN has no email, so its email row is hidden. Settling is skipped because this
                // run's first load has already ended.
                Assert.False(AppRun.Find<Grid>(OpenDetail(run, "96DUR-BZN", false), "GridEmail").IsVisible);
            }
        }

        [Fact]
        public void DetailDialsMailsGuidesAndOpensTheLinks()
        {
            // The de-DE culture formats decimals with a comma, yet the map lines asserted below
            // must keep points, as in "33.7812,-84.383".
            using (var run = new AppRun(fix: AppRun.Atlanta, culture: "de-DE"))
            {
                var page = OpenDetail(run, "96DUR-ATL");
                var vm = (AboutDetailViewModel)page.BindingContext;
                Assert.Equal(33.7812, Phone.OnMain(() => AppRun.Find<Map>(page, "mapView").Pins.Single().Position.Latitude));
                // A null website and a link without a scheme are launched here too. Phone.Errors
                // must still be empty at the end.
                AppRun.Run(vm.WebsiteLauncher, null);
                AppRun.Run(vm.SocialLauncher, "www.youtube.com/c/durogrillexample");
                AppRun.Run(vm.PhoneDialer, vm.Phone);
                AppRun.Run(vm.EmailLauncher, vm.Email);
                // NavigateTo and the car icon both open the map, which is why two "[Map] open"
                // lines are expected.
                AppRun.Run(vm.NavigateTo, vm.Location);
                Phone.RunOnMain(() => AppRun.Invoke(page, "CarIconTapped"));
                AppRun.Run(vm.WebsiteLauncher, vm.Website);
                AppRun.Run(vm.SocialLauncher, vm.Youtube);
                // The last launch's browser line is awaited before the output is read once for
                // every other assert.
                Assert.True(run.WaitFor(() => run.Output.Contains("[Browser] open https://www.youtube.com/c/durogrillexample")));
                var output = run.Output;
                Assert.Contains("[Launcher] open tel:(404) 555-0101", output);
                Assert.Contains("[Email] compose to midtown@duro.example.com subject Duro Grill Midtown", output);
                Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[Map] open 33.7812,-84.383")));
                Assert.Contains("[Browser] open https://www.duro.example.com/midtown", output);
                Assert.Empty(Phone.Errors);
            }
        }

        [Fact]
        public void DetailFavouriteOnAndOffSwitchesTopicsAddressesAndMessages()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = (AboutDetailViewModel)OpenDetail(run, "96DUR-HOU").BindingContext;
                var sent = new System.Collections.Generic.List<string>();
                var subscriber = new object();
                // Both URL messages are recorded into sent. They are unsubscribed in finally so
                // that a failing assert leaves no subscriber to later tests.
                MessagingCenter.Subscribe<string>(subscriber, "ChangeMenuUrl", sent.Add);
                MessagingCenter.Subscribe<string>(subscriber, "ChangeOrderUrl", sent.Add);
                try
                {
                    // Color.Accent is the colour shown while the location is not the favourite.
                    Assert.Equal(Color.Accent, vm.FavoriteColor);
                    // The first toggle makes HOU the favourite. The heart turns red, HOU's topic
                    // is subscribed and 96DUR-ATL's is not, and the stored menu and order URLs
                    // become the view model's.
                    AppRun.Run(vm.StorePreferredLocation);
                    Assert.Equal(("96DUR-HOU", Color.Red, "\uF004"), (Settings.PreferredLocation, vm.FavoriteColor, vm.FavoriteIcon));
                    Assert.Contains("96DUR-HOU", CrossFirebasePushNotification.Current.SubscribedTopics);
                    Assert.DoesNotContain("96DUR-ATL", CrossFirebasePushNotification.Current.SubscribedTopics);
                    Assert.Equal(new[] { vm.MUrl, vm.OUrl }, new[] { Settings.MenuUrl, Settings.OrderUrl });
                    Assert.EndsWith("/duro-heights", vm.MUrl);

                    // The second toggle clears the favourite and its topic. The stored org path
                    // falls back to "duro", and the menu and order URLs end with it.
                    AppRun.Run(vm.StorePreferredLocation);
                    Assert.Equal(("", false, Color.Accent), (Settings.PreferredLocation, Settings.SubscribedToLocation, vm.FavoriteColor));
                    Assert.DoesNotContain("96DUR-HOU", CrossFirebasePushNotification.Current.SubscribedTopics);
                    Assert.Equal("duro", Settings.OrgUrl);
                    Assert.EndsWith("/duro", Settings.MenuUrl);
                    Assert.EndsWith("/duro", Settings.OrderUrl);
                    // The four messages arrive in order: the location's menu and order URLs when
                    // switched on, then the fallback ones when switched off.
                    Assert.Equal(new[] { vm.MUrl, vm.OUrl, Settings.MenuUrl, Settings.OrderUrl }, sent);
                }
                finally
                {
                    MessagingCenter.Unsubscribe<string>(subscriber, "ChangeMenuUrl");
                    MessagingCenter.Unsubscribe<string>(subscriber, "ChangeOrderUrl");
                }
            }
        }

        [Fact]
        public void DetailOpensMenuOrderAndTheSheetsChoices()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = (AboutDetailViewModel)OpenDetail(run, "96DUR-AUS").BindingContext;
                AppRun.Run(vm.MenuClicked);
                var menu = run.Shows<MenuPage>();
                // The menu page loads the location's menu URL with "?fromApp" appended.
                Assert.True(run.WaitFor(() => (AppRun.Find<WebView>(menu, "menuWebView").Source as UrlWebViewSource)?.Url == vm.MUrl + "?fromApp"));
                AppRun.Run(vm.OrderClicked);
                run.Shows<OrderPage>();

                var choice = "Get directions";
                // The lambda captures choice, so reassigning it before each tap makes the sheet
                // return a different button and take a different branch.
                run.Answer = (text, buttons) => text == "Would you like to..?" ? choice : null;
                AppRun.Run(vm.CatchAllTapped);
                Assert.True(run.WaitFor(() => run.Output.Contains("[Map] open 30.25,-97.749")));
                choice = "Set as a favorite";
                AppRun.Run(vm.CatchAllTapped);
                Assert.True(run.WaitFor(() => Settings.PreferredLocation == "96DUR-AUS"));
                choice = "View the menu";
                AppRun.Run(vm.CatchAllTapped);
                run.Shows<MenuPage>();
            }
        }

        [Fact]
        public void HoursMarkTodayAndShowBlankEntriesAsClosed()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = (AboutDetailViewModel)OpenDetail(run, "96DUR-AUS").BindingContext;
                Assert.Equal(new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" }, vm.HoursOfOpp.Select(h => h.Day));
                // IsToday is set only on the entry whose day matches DateTime.Now's day of week.
                Assert.Equal(DateTime.Now.DayOfWeek.ToString(), vm.HoursOfOpp.Single(h => h.IsToday).Day);
                // A blank entry in the location's hours is shown as "Closed".
                Assert.Equal("Closed", vm.HoursOfOpp[6].Hours);

                Phone.RunOnMain(() =>
                {
                    // HOO is split on commas. Per the asserts, '*' and quote characters are
                    // removed, a blank or empty entry becomes "Closed", and an eighth entry wraps
                    // back to Monday.
                    vm.HOO = "*9-5*, ,,'Noon',a,b,c,Late";
                    // GetHours rebuilds HoursOfOpp from HOO, so it runs on the main thread with
                    // the bound collection.
                    vm.GetHours();
                });
                Assert.Equal(new[] { "9-5", "Closed", "Closed", "Noon", "a", "b", "c", "Late" }, vm.HoursOfOpp.Select(h => h.Hours));
                Assert.Equal("Monday", vm.HoursOfOpp[7].Day);
            }
        }

        [Fact]
        public void PhoneIsFormattedOnlyWithTenDigits()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = (AboutDetailViewModel)OpenDetail(run, "96DUR-BZN").BindingContext;
                // A ten-digit number is shown as "(406) 555-0103".
                Assert.Equal("(406) 555-0103", vm.Phone);
                // A nine-digit value is not formatted into that form; the setter gives
                // "555-555-0100" instead.
                vm.Phone = "406555010";
                Assert.Equal("555-555-0100", vm.Phone);
            }
        }

        /// <summary>
        /// Opens a location's detail page after the first load, as a tap in the list does.
        /// </summary>
        static AboutDetailPage OpenDetail(AppRun run, string id, bool settle = true)
        {
            if (settle)
            {
                run.Settle();
            }

            // A route with ItemId is how a tap in the list reaches the page. The wait checks the
            // id because GoTo may return before the new view model is bound.
            Phone.GoTo("AboutDetailPage?ItemId=" + id).Wait();
            Assert.True(run.WaitFor(() => Phone.CurrentPage is AboutDetailPage page && ((AboutDetailViewModel)page.BindingContext).Id == id));
            return run.Shows<AboutDetailPage>();
        }
    }
}
