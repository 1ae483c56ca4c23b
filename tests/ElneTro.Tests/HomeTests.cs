/*
 * Checks the home page and the rate-the-app prompt through AppRun. The carousel test reads the
 * group's image URLs, waits for the carousel to advance one position with wraparound, taps the
 * logo, and exits through the back button. The rate tests seed settings with Due before the app
 * starts, which makes the prompt due, and then undo one condition at a time to show that each one
 * alone keeps the prompt away. Answer chooses "Rate Now" or "No, Thanks", and the stored ask count
 * and next review date are checked.
 */
using System;
using System.IO;
using System.Linq;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The home page: the carousel, the logo link and the rate-the-app prompt.
    /// </summary>
    public class HomeTests
    {
        const string RateTitle = "Rate this app";

        [Fact]
        public void TheCarouselShowsTheGroupImagesAndTurnsAndTheLogoOpensItsSite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                var home = run.Shows<HomePage>();
                var images = Phone.OnMain(() => ((HomeViewModel)home.BindingContext).ScrollImageUrl.Select(i => i.Url.ToString()).ToList());
                Assert.Equal(new[] { 1, 2, 3 }.Select(n => $"https://img.duro.example.com/app/slide{n}.jpg"), images);
                var carousel = AppRun.Find<CarouselView>(home, "ImageCaro");
                // The expected position wraps with the modulo: with three images at position 2,
                // the next is 0.
                var next = (Phone.OnMain(() => carousel.Position) + 1) % images.Count;
                Assert.True(run.WaitFor(() => carousel.Position == next), "the carousel did not turn");
                Phone.RunOnMain(() => AppRun.Invoke(home, "JalrozaLogo_Tapped"));
                Assert.Contains("[Browser] open https://obnovel.com", run.Output);
                run.Answer = (text, buttons) => text == "Alert!: Do you really want to exit?" ? "Yes" : null;
                Phone.Back();
                Assert.True(run.WaitFor(() => Phone.App == null), "the app did not end");
            }
        }

        [Fact]
        public void RateNowAsksTheStoreAndWaits180Days()
        {
            // The app is not started yet, so Answer is in place before any prompt shown at launch.
            using (var run = new AppRun(start: false, seed: Due))
            {
                run.Answer = (text, buttons) => text.StartsWith(RateTitle) ? "Rate Now" : null;
                run.Start();
                Assert.True(run.WaitFor(() => run.Output.Contains("[StoreReview] request review")));
                Assert.Equal(1, Settings.ReviewAsked);
                // The lower bound is computed before the upper one, so a date set 180 days ahead
                // just before the assert falls inside the range.
                Assert.InRange(Settings.NextReviewDate, DateTime.Now.AddDays(179.9), DateTime.Now.AddDays(180));
            }
        }

        [Fact]
        public void TheRatePromptWaitsForEveryConditionAndNoThanksPutsItOff()
        {
            // Each case undoes one condition of Due: four launches instead of five, a review date
            // not yet reached, a first run only four days ago, three asks already made, or the
            // store id removed from the saved locations.
            var blockers = new (string, Action)[]
            {
                ("five launches", () => Settings.LaunchNumTimes = 4),
                ("next review date", () => Settings.NextReviewDate = DateTime.Now.AddDays(1)),
                ("first run date", () => Settings.FirstRunDate = DateTime.Now.AddDays(-4)),
                ("asked three times", () => Settings.ReviewAsked = 3),
                ("no store id", () => Settings.SavedJson = Settings.SavedJson.Replace("1234567890", "")),
            };
            foreach (var (name, block) in blockers)
            {
                using (var run = new AppRun(seed: () => { Due(); block(); }))
                {
                    // WaitIdle lets the startup finish before the assert. The case name tells
                    // which condition failed.
                    Phone.WaitIdle();
                    Assert.False(Phone.Shown.Any(s => s.Title == RateTitle), name);
                }
            }

            using (var run = new AppRun(start: false, seed: Due))
            {
                run.Answer = (text, buttons) => text.StartsWith(RateTitle) ? "No, Thanks" : null;
                run.Start();
                Assert.True(run.WaitFor(() => Settings.ReviewAsked == 1));
                // "No, Thanks" still counts as an ask and sets a later review date, between about
                // 30 and 180 days ahead, without any store review request.
                Assert.InRange(Settings.NextReviewDate, DateTime.Now.AddDays(29.9), DateTime.Now.AddDays(180));
                Assert.DoesNotContain("[StoreReview]", run.Output);
            }
        }

        /// <summary>
        /// Makes the prompt due: the connection is off, there are five launches, the first run was
        /// six days ago, and the saved locations come from the group's data file.
        /// </summary>
        static void Due()
        {
            CrossConnectivity.Current.IsConnected = false;
            Settings.LaunchNumTimes = 5;
            Settings.FirstRunDate = DateTime.Now.AddDays(-6);
            Settings.SavedJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "locations", "96DUR.json"));
        }
    }
}
