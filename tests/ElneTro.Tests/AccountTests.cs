/*
 * Drives the Account page inside an AppRun and checks what shows in its element tree and what the
 * run writes to its output. Each test opens the page through the //AccountPage route, taps the
 * version by invoking DevSecrets, and asserts on the resulting text. UiTree reads the tree and
 * must be called on the main thread, so reads go through Phone.OnMain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTro.Platform;
using ElneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The Account tab (AccountPage): tiles, "Join Our Team" where a location hires, the
    /// version and the five taps; and the five-tap window.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Assert.Equal compares against this array in order, so it must follow the tiles' order in
        /// the page tree.
        /// </summary>
        static readonly string[] Tiles = { "Menu", "Join Our Team", "Personal Settings", "Privacy", "Push Notifications" };

        static AccountPage OpenAccount(AppRun run)
        {
            Phone.GoTo("//AccountPage");
            return run.Shows<AccountPage>();
        }

        static void TapVersion(AccountPage page, int times)
        {
            for (var i = 0; i < times; i++)
            {
                // Each tap calls the page's DevSecrets handler by name on the main thread.
                Phone.RunOnMain(() => AppRun.Invoke(page, "DevSecrets"));
            }
        }

        [Fact]
        public void AccountShowsItsTilesAndVersionAndFiveTapsShowTheSecret()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                var page = OpenAccount(run);
                // Shown labels are kept only if their text is one of Tiles, so hidden tiles or
                // extra labels would break the match.
                Assert.Equal(Tiles, Phone.OnMain(() => UiTree.All<Label>(page).Where(UiTree.IsShown).Select(l => l.Text).Where(Tiles.Contains).ToArray()));
                Assert.StartsWith("Version: ", AppRun.Find<Label>(page, "lblVersion").Text);
                TapVersion(page, 4);
                Assert.DoesNotContain("[Alert] Super secret information", run.Output);
                // The fifth tap inside the window is the one that shows the alert.
                TapVersion(page, 1);
                Assert.Contains("[Alert] Super secret information :): Jane Doe", run.Output);
                Assert.Contains("Subscribed to: 96DUR-ATL", run.Output);

                // The version is stamped at the build: "Built On" gives its day and minute.
                var builtOn = DateTime.Parse(System.Text.RegularExpressions.Regex.Match(run.Output, @"Built On :(.*?)\\n").Groups[1].Value);
                var built = System.IO.File.GetLastWriteTime(typeof(App).Assembly.Location);
                // The stamp must fall within the 30 minutes before the assembly's last write time;
                // for a build written at 12:40, any stamp from 12:10 to 12:40 passes.
                Assert.InRange(builtOn, built.AddMinutes(-30), built);
            }
        }

        [Fact]
        public void JoinOurTeamIsHiddenWhenNoLocationHires()
        {
            var json = "[{\"Id\":\"X-1\",\"LocationName\":\"Only\",\"Location\":\"33.78,-84.38\",\"ShortUrl\":\"x\",\"IsHiringEnabled\":false}]";
            using (var run = new AppRun(seed: () =>
            {
                Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;
                Settings.SavedJson = json;
            }))
            {
                var page = OpenAccount(run);
                // Single throws unless exactly one label reads "Join Our Team", so the label must
                // exist while hidden.
                Assert.False(Phone.OnMain(() => UiTree.IsShown(UiTree.All<Label>(page).Single(l => l.Text == "Join Our Team"))));
            }
        }

        [Fact]
        public void TapsMoreThanFiveSecondsApartStartOver()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                var page = OpenAccount(run);
                TapVersion(page, 4);
                var lastTap = typeof(AccountPage).GetField("LastTap", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Moving the last tap six seconds back makes the earlier four taps stop counting,
                // so the next four give no alert.
                Phone.RunOnMain(() => lastTap.SetValue(page, DateTime.Now.AddSeconds(-6)));
                TapVersion(page, 4);
                Assert.DoesNotContain("[Alert] Super secret information", run.Output);
                TapVersion(page, 1);
                Assert.Contains("[Alert] Super secret information", run.Output);
            }
        }
    }

    /// <summary>
    /// Reads a page's element tree (call on the main thread).
    /// </summary>
    static class UiTree
    {
        /// <summary>
        /// Depth-first and pre-order: each child is yielded before its own descendants.
        /// </summary>
        public static IEnumerable<T> All<T>(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T match)
                {
                    yield return match;
                }

                foreach (var below in All<T>(child))
                {
                    yield return below;
                }
            }
        }

        public static bool IsShown(Element element)
        {
            // The walk stops at the first Page without checking the page's own visibility; an
            // element with no Page above it is shown unless some ancestor is invisible.
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
