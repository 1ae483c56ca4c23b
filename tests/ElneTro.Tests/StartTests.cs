/*
 * Tests cover the app's start and later loads of the location data, using the Atlanta fixture
 * unless a group or seed changes it. A seed takes effect before the first load, as the offline
 * test's zero load count shows, so tests use it to go offline, preset a favourite, refuse
 * permission or alter a service address. They check the favourite chosen from position, the
 * subscribed topics, the validity check and its fatal alert, and the disabled group's notice. They
 * also check the retry prompt after bad or failed loads and the reloads on reconnect and resume.
 */
using System.Linq;
using ElneTro.Platform;
using ElneTro.Views;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The start from App to the first load, the disabled group and the retry prompts,
    /// the reloads on reconnect and resume; and the rules of the load.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheGroupAndMakesTheClosestLocationTheFavourite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Shows<HomePage>();
                // The start counts as done once HasRun is set and a NotificationPage is in the
                // modal stack.
                Assert.True(run.WaitFor(() => Settings.HasRun && Phone.ModalStack.OfType<NotificationPage>().Any()));
                Assert.Equal(1, run.Loads);
                Assert.Equal(1, Settings.LaunchNumTimes);
                // FirstRunDate must have been set to something other than the date compared here.
                Assert.NotEqual(new System.DateTime(1983, 7, 4), Settings.FirstRunDate);
                // The saved data is kept as a JSON array.
                Assert.StartsWith("[", Settings.SavedJson);
                Assert.Equal("96DUR-ATL", Settings.PreferredLocation);
                Assert.Equal(App.MenuBaseUrl + "duro-midtown", Settings.MenuUrl);
                // The welcome notice names the favourite location.
                Assert.Contains("Duro Grill Midtown", AppRun.Text(Phone.ModalStack.Last(), "nTitle"));
                Assert.Contains("96DUR-ATL", CrossFirebasePushNotification.Current.SubscribedTopics);
                // Both the favourite's topic and the group's topic 96DUR are subscribed.
                Assert.Contains("96DUR", CrossFirebasePushNotification.Current.SubscribedTopics);
                // In this fixture the validity check refuses, so the fatal alert appears.
                Assert.True(run.WaitFor(() => Phone.Shown.Any(s => s.Title == "A fatal error has occured")));
                Assert.True(run.WaitFor(() => run.TokenReports.Any()));
                Assert.Contains("GET /app/isValid", run.Requests);
            }
        }

        [Fact]
        public void DisabledGroupShowsOneNoticeWhoseCloseEndsTheApp()
        {
            using (var run = new AppRun(group: "00OFF"))
            {
                run.Shows<NotificationPage>();
                run.WaitLoads();
                // A disabled group leaves exactly one modal notice, never marks the app as run,
                // and never starts the validity check.
                var notice = Assert.Single(Phone.ModalStack);
                Assert.StartsWith("Oh no!", AppRun.Text(notice, "nTitle"));
                Assert.False(Settings.HasRun);
                Assert.Equal(0, run.Started("/app/isValid"));
                // Closing the notice ends the app and kills the process.
                run.Close();
                Assert.Null(Phone.App);
                Assert.Contains("[Process] kill", run.Output);
            }
        }

        [Fact]
        public void InvalidDataOrAFailedLoadAsksToRetryAndRetryLoadsAgain()
        {
            // Each pair gives a group whose load fails and the start of the prompt that failure
            // should cause.
            foreach (var (group, message) in new[] { ("BADXX", "Invalid data was returned"), ("NOPE", "LoadData: FirstRunCheck") })
            {
                // The seed takes the device offline, so no load starts before the responder below
                // is set.
                using (var run = new AppRun(group: group, fix: AppRun.Atlanta, seed: () => CrossConnectivity.Current.IsConnected = false))
                {
                    // The good address is App.OIDUrl with the bad group replaced by 96DUR.
                    var good = App.OIDUrl.Replace(group, "96DUR");
                    // Only the expected prompt is answered: the responder points App.OIDUrl at the
                    // good group and picks "Retry", and any other prompt gets null.
                    run.Answer = (text, buttons) =>
                    {
                        if (!text.Contains(message))
                        {
                            return null;
                        }

                        App.OIDUrl = good;
                        return "Retry";
                    };
                    // Going online starts the first load, now with the responder in place.
                    Phone.RunOnMain(() => CrossConnectivity.Current.IsConnected = true);
                    run.Settle();
                    // Exactly one retry prompt was shown and answered.
                    Assert.Single(Phone.Shown, s => s.Message.StartsWith(message) && s.Answer == "Retry");
                    // The bad group's locations were requested only once, so the retry used the
                    // swapped address.
                    Assert.Single(run.Requests, r => r == "GET /locations/" + group);
                    // The retried load then picks the Atlanta favourite.
                    Assert.Equal("96DUR-ATL", Settings.PreferredLocation);
                }
            }
        }

        [Fact]
        public void DataIsLoadedWhenTheNetworkComesBackAndOnResume()
        {
            using (var run = new AppRun(seed: () => CrossConnectivity.Current.IsConnected = false))
            {
                // While offline at start, no load has happened.
                Assert.Equal(0, run.Loads);
                Phone.RunOnMain(() => CrossConnectivity.Current.IsConnected = true);
                run.Settle();
                var loads = run.Loads;
                Phone.Resume();
                // Resuming must load again, beyond the count reached after reconnecting.
                Assert.True(run.Loads > loads, "no reload on resume");
            }
        }

        [Fact]
        public void AFavouriteMissingFromTheDataIsUnsubscribedAndReplaced()
        {
            // The seed sets up an earlier run: HasRun is set, and the favourite is absent from the
            // data but its topic is subscribed.
            var seed = (System.Action)(() =>
            {
                Settings.PreferredLocation = "96DUR-OLD";
                Settings.HasRun = true;
                CrossFirebasePushNotification.Current.Subscribe("96DUR-OLD");
            });
            using (var run = new AppRun(fix: AppRun.Atlanta, seed: seed))
            {
                run.Settle();
                Assert.Equal("96DUR-ATL", Settings.PreferredLocation);
                // The old topic must be dropped and the new favourite's topic added.
                Assert.DoesNotContain("96DUR-OLD", CrossFirebasePushNotification.Current.SubscribedTopics);
                Assert.Contains("96DUR-ATL", CrossFirebasePushNotification.Current.SubscribedTopics);
            }
        }

        [Fact]
        public void PositionFallsBackToTheGeoIpOneThenToTheMockCitySheet()
        {
            // A decimal comma in the device's locale reads the geo-IP and saved positions the same.
            using (var run = new AppRun(fix: AppRun.Atlanta, seed: () => Permissions.Refuse = true, culture: "de-DE"))
            {
                // With permission refused, the geo-IP position picks 96DUR-AUS and no city sheet
                // is shown.
                run.Settle();
                Assert.Equal("96DUR-AUS", Settings.PreferredLocation);
                Assert.DoesNotContain(Phone.Shown, s => s.Kind == "ActionSheet");
            }

            // start: false lets the responder be set before Start, and the altered GeoIpUrl leaves
            // no geo-IP position.
            using (var run = new AppRun(seed: () => App.GeoIpUrl += "none/", start: false))
            {
                // The "GPS Timeout" sheet is answered with a city, and that city then decides the
                // favourite.
                run.Answer = (text, buttons) => text.StartsWith("GPS Timeout") ? "Houston" : null;
                run.Start();
                run.Settle();
                Assert.Equal("96DUR-HOU", Settings.PreferredLocation);
                // No position was saved, so GeoLocation stays empty.
                Assert.Equal("", Settings.GeoLocation);
            }
        }

        [Fact]
        public void ALaterLoadKeepsTheGroupAddressAndTheFavouritesAddresses()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                // After the first load the group address is stored as "duro".
                Assert.Equal("duro", Settings.OrgUrl);
                // The count of validity checks marks the first load, and resume must add one more.
                var loads = Checks(run);
                Phone.Resume();
                Assert.True(run.WaitFor(() => Checks(run) > loads));
                // After the reload, both addresses still point at the favourite's duro-midtown
                // sites.
                Assert.Equal(App.MenuBaseUrl + "duro-midtown", Settings.MenuUrl);
                Assert.Equal(App.OrderBaseUrl + "duro-midtown", Settings.OrderUrl);
            }
        }

        [Fact]
        public void TheKillSwitchAlertsOnlyWhenTheValidityCheckRefuses()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                Assert.True(run.WaitFor(() => Phone.Shown.Any(s => s.Title == "A fatal error has occured")));
                // The first fatal alert's message must carry the support contact.
                Assert.Contains("support@backend.example", Phone.Shown.First(s => s.Title.StartsWith("A fatal")).Message);
            }

            // With "/none" appended, the check goes to another path, where the test expects it not
            // to refuse.
            using (var run = new AppRun(fix: AppRun.Atlanta, seed: () => App.BackendUrl += "/none"))
            {
                run.Settle();
                Assert.True(run.WaitFor(() => run.Requests.Contains("GET /none/app/isValid")));
                Phone.WaitIdle();
                // After idle, no fatal alert may have been shown.
                Assert.DoesNotContain(Phone.Shown, s => s.Title.StartsWith("A fatal"));
            }
        }

        /// <summary>
        /// Only exact "GET /app/isValid" entries are counted, so checks sent under another path,
        /// such as /none, are left out.
        /// </summary>
        static int Checks(AppRun run)
        {
            return run.Requests.Count(r => r == "GET /app/isValid");
        }
    }
}
