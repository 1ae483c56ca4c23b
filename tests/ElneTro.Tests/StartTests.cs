using System.Linq;
using ElneTro.Platform;
using ElneTro.Views;
using Plugin.FirebasePushNotification;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// Job 1: the start, from App to the first load.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheGroupAndMakesTheClosestLocationTheFavourite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Shows<HomePage>();
                Assert.True(run.WaitFor(() => Settings.HasRun && Phone.ModalStack.OfType<NotificationPage>().Any()));
                Assert.Equal(1, Settings.LaunchNumTimes);
                Assert.NotEqual(new System.DateTime(1983, 7, 4), Settings.FirstRunDate);
                Assert.StartsWith("[", Settings.SavedJson);
                Assert.Equal("96DUR-ATL", Settings.PreferredLocation);
                Assert.Contains("96DUR-ATL", CrossFirebasePushNotification.Current.SubscribedTopics);
                Assert.Contains("96DUR", CrossFirebasePushNotification.Current.SubscribedTopics);
                Assert.True(run.WaitFor(() => Phone.Shown.Any(s => s.Title == "A fatal error has occured")));
                Assert.True(run.WaitFor(() => run.TokenReports.Any()));
                Assert.Contains("GET /app/isValid", run.Requests);
            }
        }
    }
}
