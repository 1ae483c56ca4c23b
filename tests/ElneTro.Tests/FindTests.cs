/*
 * Exercises the Find tab through AppRun: the location list's order by favourite and then by
 * distance from the Atlanta fix, the jump to the map page on the first visit, the hint toast, the
 * shortcut to the detail page when only one location exists, the taps to detail, menu, order and
 * the action sheet, and the back button's exit prompt. OpenFind settles the first load, sets a
 * favourite if one is given, visits the tab, waits for the map page it jumps to and goes back to
 * the list. Hints counts output lines starting "[Toast] Click the locations".
 */
using System.Linq;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The Find tab (AboutPage): the location list, its hint, its taps and the map button.
    /// </summary>
    public class FindTests
    {
        [Fact]
        public void FindListsTheFavouriteFirstThenByDistanceAfterOneJumpToTheMap()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                // With BZN as favourite the list starts with it, then ATL, HOU and AUS by distance
                // from the fix.
                var page = OpenFind(run, "96DUR-BZN");
                var vm = (AboutViewModel)page.BindingContext;
                Assert.True(run.WaitFor(() => !vm.IsBusy && vm.LocationInfo.Count == 4));
                Assert.Equal(new[] { "96DUR-BZN", "96DUR-ATL", "96DUR-HOU", "96DUR-AUS" }, Phone.OnMain(() => vm.LocationInfo.Select(l => l.Id).ToArray()));
                // Once everything is idle the list must still be shown, so the jump to the map
                // happens only once.
                Phone.WaitIdle();
                Assert.IsType<AboutPage>(Phone.CurrentPage);
                // With the favourite cleared and the list reloaded, BZN is ordered by its distance
                // alone and ends up last.
                Settings.PreferredLocation = "";
                AppRun.Run(vm.LocationLoadCommand);
                Assert.True(run.WaitFor(() => !vm.IsBusy && vm.LocationInfo.Count == 4));
                Assert.Equal(new[] { "96DUR-ATL", "96DUR-HOU", "96DUR-AUS", "96DUR-BZN" }, Phone.OnMain(() => vm.LocationInfo.Select(l => l.Id).ToArray()));
                Phone.RunOnMain(() => AppRun.Invoke(page, "OpenMapView"));
                run.Shows<GMapPage>();
                Phone.Back();
                run.Shows<AboutPage>();
                // Back on the list asks whether to exit. Answering "Yes" ends the app, which
                // leaves Phone.App null.
                run.Answer = (text, buttons) => text == "Alert!: Do you really want to exit?" ? "Yes" : null;
                Phone.Back();
                Assert.True(run.WaitFor(() => Phone.App == null), "the app did not end");
            }
        }

        [Fact]
        public void FindWithOnlyOneLocationOpensItsDetailWithoutTheHint()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                // Only the third saved location (index 2) is kept. With a single location, Find
                // opens its detail at once and shows no hint.
                Settings.SavedJson = new JArray(JArray.Parse(Settings.SavedJson)[2]).ToString();
                Phone.GoTo("//AboutPage").Wait();
                var detail = run.Shows<AboutDetailPage>();
                Assert.Equal("Duro Grill Main Street", Phone.OnMain(() => ((AboutDetailViewModel)detail.BindingContext).Name));
                Assert.DoesNotContain("[Toast] Click the locations", run.Output);
            }
        }

        [Fact]
        public void FindShowsTheHintUntilHideIsTapped()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                Phone.GoTo("//AboutPage").Wait();
                // The first visit jumps to the map, where the hint appears with "Hide" as its
                // action.
                run.Shows<GMapPage>();
                Assert.True(run.WaitFor(() => Hints(run) > 0));
                Assert.Equal("Hide", Acr.UserDialogs.UserDialogs.Instance.LastToast.Action.Text);
                var shown = Hints(run);
                // After Hide is tapped, going back to the list must not print the hint again.
                Acr.UserDialogs.UserDialogs.Instance.TapToastAction();
                Phone.GoTo("..").Wait();
                run.Shows<AboutPage>();
                Phone.WaitIdle();
                Assert.Equal(shown, Hints(run));
            }
        }

        [Fact]
        public void FindOpensTheDetailMenuOrderAndTheSheetsChoice()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = (AboutViewModel)OpenFind(run).BindingContext;
                // The item is read on the main thread, where LocationInfo is filled.
                var hou = Phone.OnMain(() => vm.LocationInfo.First(l => l.Id == "96DUR-HOU"));
                AppRun.Run(vm.LocationItemTapped, hou);
                var detail = run.Shows<AboutDetailPage>();
                Assert.Equal("Duro Grill Heights", Phone.OnMain(() => ((AboutDetailViewModel)detail.BindingContext).Name));

                AppRun.Run(vm.MenuItemTapped, hou);
                var menu = run.Shows<MenuPage>();
                // The menu URL is App.MenuBaseUrl, then the location's path, then "?fromApp".
                Assert.True(run.WaitFor(() => (AppRun.Find<WebView>(menu, "menuWebView").Source as UrlWebViewSource)?.Url == App.MenuBaseUrl + "duro-heights?fromApp"));

                Phone.GoTo("//AboutPage").Wait();
                AppRun.Run(vm.OrderItemTapped, hou);
                run.Shows<OrderPage>();

                Phone.GoTo("//AboutPage").Wait();
                run.Answer = (text, buttons) => text == "Would you like to..?" ? "View the menu" : null;
                AppRun.Run(vm.CatchAll, hou);
                run.Shows<MenuPage>();
                // Phone.Shown records the sheet: it offers menu and order with "Cancel" last.
                Assert.Contains(Phone.Shown, s => s.Title == "Would you like to..?" && s.Buttons.SequenceEqual(new[] { "View the menu", "Place an order", "Cancel" }));
            }
        }

        /// <summary>
        /// Opens Find after the first load (and its jump to the map) and comes back to the list.
        /// </summary>
        internal static AboutPage OpenFind(AppRun run, string favourite = null)
        {
            run.Settle();
            if (favourite != null)
            {
                Settings.PreferredLocation = favourite;
            }

            Phone.GoTo("//AboutPage").Wait();
            run.Shows<GMapPage>();
            Phone.GoTo("..").Wait();
            return run.Shows<AboutPage>();
        }

        static int Hints(AppRun run)
        {
            return run.Output.Split('\n').Count(l => l.StartsWith("[Toast] Click the locations"));
        }
    }
}
