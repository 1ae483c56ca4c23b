/*
 * Tests for the team page. Each test opens it through the account page's join handler with a
 * favourite location already saved, then waits for the view model's location list to load. The
 * first test checks that the saved favourite is listed first, that tapping a location opens the
 * jobs site for that location with the right URL and title, and that going back returns to the
 * team page. The second test checks that the spinner is running while the jobs site navigates and
 * has stopped once it finishes.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The Team page (TeamPage): hiring locations, favourite first, each opening its jobs
    /// site (TeamBrowserPage) with a spinner while it loads, and back.
    /// </summary>
    public class TeamTests
    {
        /// <summary>
        /// Sets the favourite location before the page opens, so the list can load with it first.
        /// Then it runs the account page's JoinClicked handler on the main thread and returns the
        /// team page that appears.
        /// </summary>
        static TeamPage OpenTeam(AppRun run)
        {
            run.Settle();
            Settings.PreferredLocation = "96DUR-BZN";
            Phone.GoTo("//AccountPage");
            var account = run.Shows<AccountPage>();
            Phone.RunOnMain(() => AppRun.Invoke(account, "JoinClicked"));
            return run.Shows<TeamPage>();
        }

        [Fact]
        public void TeamListsHiringLocationsFavouriteFirstAndOpensTheirJobsSite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var team = OpenTeam(run);
                var vm = Phone.OnMain(() => (TeamViewModel)team.BindingContext);
                // Waits for both a finished load and two entries, so the order check reads a
                // complete list.
                Assert.True(run.WaitFor(() => !vm.IsBusy && vm.HiringLocationInfo.Count == 2));
                Assert.Equal(new[] { "96DUR-BZN", "96DUR-ATL" }, Phone.OnMain(() => vm.HiringLocationInfo.Select(l => l.Id).ToArray()));
                // Index 1 is 96DUR-ATL in the asserted order, which is why the expected URL
                // carries guid=96DUR-ATL.
                AppRun.Run(vm.JoinTeamTapped, Phone.OnMain(() => vm.HiringLocationInfo[1]));
                var page = run.Shows<TeamBrowserPage>();
                var web = Phone.OnMain(() => Phone.Web(page.FindByName<WebView>("teamWebView")));
                Assert.True(run.WaitFor(() => web.Url == "https://jobs.example/apply/?guid=96DUR-ATL&fromApp"), web.Url);
                Assert.Equal("Duro Grill Midtown", Phone.OnMain(() => page.Title));
                Phone.RunOnMain(() => AppRun.Invoke(page, "GoBack"));
                run.Shows<TeamPage>();
            }
        }

        [Fact]
        public void SpinnerRunsWhileTheJobsSiteLoads()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var team = OpenTeam(run);
                var vm = Phone.OnMain(() => (TeamViewModel)team.BindingContext);
                Assert.True(run.WaitFor(() => vm.HiringLocationInfo.Count == 2));
                AppRun.Run(vm.JoinTeamTapped, Phone.OnMain(() => vm.HiringLocationInfo[0]));
                var page = run.Shows<TeamBrowserPage>();
                var view = AppRun.Find<WebView>(page, "teamWebView");
                var web = Phone.OnMain(() => Phone.Web(view));
                var spinner = Phone.OnMain(() => UiTree.All<ActivityIndicator>(page).Single());
                // Waits for the first load to set a URL before adding the handler, so only the
                // later Browse navigation is recorded.
                Assert.True(run.WaitFor(() => web.Url != null));
                var seen = new List<bool>();
                Phone.RunOnMain(() =>
                {
                    view.Navigating += (s, e) => seen.Add(spinner.IsRunning);
                    web.Browse("https://jobs.example/apply/form");
                });
                // A single true means exactly one Navigating event fired, and the spinner was
                // already running at that moment.
                Assert.Equal(new[] { true }, seen);
                // Once Browse has returned, the spinner must have stopped again.
                Assert.False(Phone.OnMain(() => spinner.IsRunning));
            }
        }
    }
}
