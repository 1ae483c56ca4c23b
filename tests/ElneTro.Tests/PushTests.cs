/*
 * Tests raise push events through CrossFirebasePushNotification and check what the app shows and
 * what it reports. A received push opens NotificationPage from its title and body and reloads
 * data, while an opened push does so only when its data holds more than one entry. The token
 * reports are parsed as JSON: the start's report carries the default notification time, and a push
 * or a refreshed token leads to another report. The last test checks the social link shown for
 * socialurl and socialtext, and that closing the notice returns to HomePage.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTro.Platform;
using ElneTro.Views;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// Push notifications received or opened, the token reports, and the NotificationPage.
    /// </summary>
    public class PushTests
    {
        /// <summary>
        /// This holds the shared data for a received push; tests that add keys copy it first, so
        /// this dictionary stays unchanged.
        /// </summary>
        static readonly Dictionary<string, object> Deal = new Dictionary<string, object>
        {
            { "title", "Two for one" },
            { "body", "Tacos, today only" },
        };

        /// <summary>
        /// This is the JSON fragment of a report sent before any notification, the value the start
        /// test finds in the first report.
        /// </summary>
        const string NoTime = "\"LastNotificationTime\":\"0001-01-01 00:00:00\"";

        [Fact]
        public void AReceivedPushIsReportedReloadsAndShowsThePage()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                // The load count is saved so the push's reload shows as a larger count.
                var loads = run.Loads;
                CrossFirebasePushNotification.Current.ReceiveNotification(Deal);
                var page = run.Shows<NotificationPage>();
                Assert.Equal("Two for one", AppRun.Text(page, "nTitle"));
                // Without social data the page's main title is the general heading.
                Assert.Equal("An important message", AppRun.Text(page, "MainTitle"));
                Assert.True(run.Loads > loads);
                // The start's report carries no notification time; the push's report does.
                Assert.True(run.WaitFor(() => run.TokenReports.Any(r => !r.Contains(NoTime))));
                // Exactly one report may lack the default time, and it must carry the current
                // token and the favourite.
                var report = JObject.Parse(run.TokenReports.Single(r => !r.Contains(NoTime)));
                Assert.Equal(CrossFirebasePushNotification.Current.Token, (string)report["TokenID"]);
                Assert.Equal("96DUR-ATL", (string)report["PreferredLocation"]);
            }
        }

        [Fact]
        public void APushReceivedOnThePrivacyPageLeavesItsNoticeOpen()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                _ = Phone.GoTo("//AccountPage");
                var account = run.Shows<AccountPage>();
                // The tile's handler is invoked by name to open the privacy notice before the push
                // arrives.
                Phone.RunOnMain(() => AppRun.Invoke(account, "PrivacyClicked"));
                run.Shows<PrivacyPage>();
                CrossFirebasePushNotification.Current.ReceiveNotification(Deal);
                run.Shows<NotificationPage>();
                // After the app goes idle, the notice must still be the current page, with the
                // privacy page still under it.
                Phone.WaitIdle();
                Assert.IsType<NotificationPage>(Phone.CurrentPage);
            }
        }

        [Fact]
        public void AnOpenedPushShowsThePageOnlyWhenItCarriesMoreThanOneEntry()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                // A single entry is not enough, so after idle the modal stack must stay empty.
                CrossFirebasePushNotification.Current.OpenNotification(new Dictionary<string, object> { { "title", "Hi" } });
                Phone.WaitIdle();
                Assert.Empty(Phone.ModalStack);
                // The two "aps.alert" keys supply the title and the body.
                CrossFirebasePushNotification.Current.OpenNotification(new Dictionary<string, object>
                {
                    { "aps.alert.title", "Two for one" },
                    { "aps.alert.body", "Tacos, today only" },
                });
                var page = run.Shows<NotificationPage>();
                Assert.Equal("Two for one", AppRun.Text(page, "nTitle"));
                Assert.Equal("Tacos, today only", AppRun.Text(page, "nBody"));
                // With no socialurl, SocialStack stays hidden.
                Assert.False(Phone.OnMain(() => AppRun.Find<StackLayout>(page, "SocialStack").IsVisible));
                Phone.WaitIdle();
                // Only the one notice is pushed modally.
                Assert.Single(Phone.ModalStack);
            }
        }

        [Fact]
        public void TheStartAndARefreshedTokenAreReportedAndAccepted()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                // The first report is awaited without Settle, since the start itself sends it.
                Assert.True(run.WaitFor(() => run.TokenReports.Any()));
                var first = JObject.Parse(run.TokenReports[0]);
                Assert.Equal(CrossFirebasePushNotification.Current.Token, (string)first["TokenID"]);
                Assert.Equal("0001-01-01 00:00:00", (string)first["LastNotificationTime"]);
                // The first report has the default time and a launch count of 1.
                Assert.Equal(1, (int)first["LaunchTimes"]);
                run.Settle();
                // After settling, no report yet carries a notification time.
                Assert.All(run.TokenReports, r => Assert.Contains(NoTime, r));
                CrossFirebasePushNotification.Current.RefreshToken();
                var token = CrossFirebasePushNotification.Current.Token;
                // Refreshing the token must send a report with the new token, and "refused" must
                // not appear in the output.
                Assert.True(run.WaitFor(() => run.TokenReports.Any(r => r.Contains(token))));
                Assert.DoesNotContain("refused", run.Output);
            }
        }

        [Fact]
        public void NotificationPageShowsTheSocialLinkAndClosesBackToHome()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                _ = Phone.GoTo("//AccountPage");
                run.Shows<AccountPage>();
                // The Dictionary copy constructor adds the social keys without changing the shared
                // Deal.
                CrossFirebasePushNotification.Current.ReceiveNotification(new Dictionary<string, object>(Deal)
                {
                    { "socialurl", "https://www.facebook.com/durogrill.example" },
                    { "socialtext", "Follow us" },
                });
                var page = run.Shows<NotificationPage>();
                // With social data the main title becomes the deal heading, unlike the general
                // heading shown for Deal alone.
                Assert.Equal("A new deal has just arrived!", AppRun.Text(page, "MainTitle"));
                Assert.Equal("Tacos, today only", AppRun.Text(page, "nBody"));
                // Because socialurl is present, SocialStack is shown, and the icon span must hold
                // the expected glyph.
                Assert.True(Phone.OnMain(() => AppRun.Find<StackLayout>(page, "SocialStack").IsVisible));
                Assert.Equal("\uF082", Phone.OnMain(() => AppRun.Find<Span>(page, "nIcon").Text));
                Phone.RunOnMain(() => AppRun.Invoke(page, "Social_Tapped"));
                // Tapping the link must open it in the browser, as the output log records.
                Assert.True(run.WaitFor(() => run.Output.Contains("[Browser] open https://www.facebook.com/durogrill.example")));
                // Closing the notice must show HomePage with an empty modal stack, even though the
                // push arrived while AccountPage was shown.
                run.Close();
                run.Shows<HomePage>();
                Assert.Empty(Phone.ModalStack);
            }
        }
    }
}
