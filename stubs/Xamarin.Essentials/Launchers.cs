// Stand-in for the Xamarin.Essentials package: the calls that open another app (maps, dialer,
// browser, e-mail) or use the clipboard. Each writes one line saying what it was asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Thrown when the device cannot do what was asked.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    /// <summary>
    /// How the maps app should route to a place.
    /// </summary>
    public enum NavigationMode
    {
        None,
        Driving
    }

    /// <summary>
    /// What the maps app is told besides the position.
    /// </summary>
    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    /// <summary>
    /// Opens the maps app.
    /// </summary>
    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Map] open {0},{1} Name={2} {3}",
                location.Latitude, location.Longitude, options.Name, options.NavigationMode));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Opens an address in the app that handles it (e.g. tel: in the dialer).
    /// </summary>
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Console.Out.WriteLine($"[Launcher] open {uri.OriginalString}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Where the browser opens.
    /// </summary>
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    /// <summary>
    /// Opens the browser.
    /// </summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            Console.Out.WriteLine($"[Browser] open {uri} ({launchMode})");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(uri.OriginalString, launchMode);
        }
    }

    /// <summary>
    /// An e-mail for the mail app to compose.
    /// </summary>
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    /// <summary>
    /// Opens the mail app.
    /// </summary>
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message.To == null ? string.Empty : string.Join(",", message.To);
            Console.Out.WriteLine($"[Email] compose to {to} subject {message.Subject}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The device clipboard.
    /// </summary>
    public static class Clipboard
    {
        /// <summary>
        /// What SetTextAsync last stored.
        /// </summary>
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            Console.Out.WriteLine($"[Clipboard] {text}");
            return Task.CompletedTask;
        }
    }
}
