using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using ElneTro.Platform;
using ElneTro.Server;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElneTro.Tests
{
    /// <summary>
    /// One start of the app on the platform stand-in, against the server stand-in, with its own
    /// settings file. Alerts and sheets go to Answer (null dismisses); the console output is kept.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public static readonly Location Atlanta = new Location(33.7841379, -84.375303);

        static readonly StringWriter output = new StringWriter();
        static readonly TextWriter console = TextWriter.Synchronized(output);
        static readonly StandInServer server = StartServer();
        static readonly RequestStarts started = new RequestStarts();
        readonly int requestsBefore;
        readonly int startedBefore;
        readonly int reportsBefore;
        readonly int outputBefore;

        /// <summary>
        /// Prepares a run; seed sets the stored settings and the device before the app starts, and
        /// culture the device's locale (such as "de-DE", with a decimal comma).
        /// </summary>
        public AppRun(string group = "96DUR", Location fix = null, Action seed = null, bool start = true, string culture = null)
        {
            Phone.Stop();
            CultureInfo.DefaultThreadCurrentCulture = culture == null ? null : new CultureInfo(culture);
            Phone.Shown.Clear();
            Phone.Navigations.Clear();
            Phone.Errors.Clear();
            CrossFirebasePushNotification.Reset();
            CrossConnectivity.Reset();
            CrossSettings.FilePath = Path.Combine(Path.GetTempPath(), "elnetro-tests", Guid.NewGuid() + ".json");
            Geolocation.Fix = fix;
            Permissions.Refuse = false;
            Phone.Answer = (text, buttons) => Answer?.Invoke(text, buttons);
            Phone.UseServer(server.BaseUrl, group);
            seed?.Invoke();
            lock (server.Requests)
            {
                requestsBefore = server.Requests.Count;
            }
            lock (server.TokenReports)
            {
                reportsBefore = server.TokenReports.Count;
            }

            lock (started.Paths)
            {
                startedBefore = started.Paths.Count;
            }

            lock (console)
            {
                outputBefore = output.GetStringBuilder().Length;
            }

            if (start)
            {
                Start();
            }
        }

        /// <summary>
        /// Answers alerts and sheets: the text ("title: message") and the buttons give the button.
        /// </summary>
        public Func<string, string[], string> Answer { get; set; }

        public App App { get; private set; }

        public AppShell Shell => (AppShell)App.MainPage;

        /// <summary>
        /// The requests the server had during this run ("GET /locations/96DUR").
        /// </summary>
        public List<string> Requests
        {
            get
            {
                lock (server.Requests)
                {
                    return server.Requests.Skip(requestsBefore).ToList();
                }
            }
        }

        /// <summary>
        /// The loads the app started during this run: its requests for the locations, counted as it
        /// makes them, on its main thread.
        /// </summary>
        public int Loads => Started("/locations/");

        public List<string> TokenReports
        {
            get
            {
                lock (server.TokenReports)
                {
                    return server.TokenReports.Skip(reportsBefore).ToList();
                }
            }
        }

        /// <summary>
        /// What the stand-ins printed during this run.
        /// </summary>
        public string Output
        {
            get
            {
                lock (console)
                {
                    return output.ToString().Substring(outputBefore);
                }
            }
        }

        public App Start()
        {
            App = Phone.Start();
            return App;
        }

        /// <summary>
        /// Waits for the first load to end: the favourite chosen and its notice shown, which is
        /// closed; then for every load (closing it starts one more) to end.
        /// </summary>
        public void Settle()
        {
            Assert.True(WaitFor(() => Settings.HasRun && Phone.ModalStack.Any()), "the first load did not end");
            Close();
            Assert.True(WaitFor(() => !Phone.ModalStack.Any()), "the notice did not close");
            WaitLoads();
        }

        /// <summary>
        /// Waits until each load the app started has ended, that is reached the validity check,
        /// asked to retry or showed the disabled notice, and nothing is left queued on the main
        /// thread (where a Retry starts the next load), and the shell runs no load (while one
        /// runs, the app starts no other).
        /// </summary>
        public void WaitLoads()
        {
            var loading = typeof(AppShell).GetField("isLoading", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.True(WaitFor(() => Phone.Main.Queued == 0 && !(bool)loading.GetValue(Shell) && Loads == Started("/app/isValid")
                + Phone.Shown.Count(s => s.Title == "Error")
                + Phone.ModalStack.Count(p => p is Views.NotificationPage && Text(p, "nTitle").StartsWith("Oh no!"))), "a load did not end");
        }

        /// <summary>
        /// Taps Close on the notice shown on top.
        /// </summary>
        public void Close()
        {
            Phone.RunOnMain(() => Invoke(Phone.ModalStack.Last(), "Close_Clicked"));
        }

        /// <summary>
        /// Waits until the page shown is a T and gives it.
        /// </summary>
        public T Shows<T>() where T : Page
        {
            T page = null;
            Assert.True(WaitFor(() => (page = Phone.CurrentPage as T) != null), $"{typeof(T).Name} is not shown but {Phone.OnMain(() => Phone.CurrentPage)?.GetType().Name}");
            return page;
        }

        /// <summary>
        /// Calls a page's event handler as its view's event would (on the main thread).
        /// </summary>
        public static void Invoke(object page, string handler, object args = null)
        {
            var method = page.GetType().GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            method.Invoke(page, new[] { page, args ?? EventArgs.Empty });
        }

        /// <summary>
        /// Runs a command of a view model on the main thread.
        /// </summary>
        public static void Run(Command command, object parameter = null)
        {
            Phone.RunOnMain(() => command.Execute(parameter));
        }

        /// <summary>
        /// A named element of a page.
        /// </summary>
        public static T Find<T>(Element page, string name) where T : Element
        {
            return Phone.OnMain(() => page.FindByName<T>(name));
        }

        /// <summary>
        /// The text of a named label of a page.
        /// </summary>
        public static string Text(Element page, string label)
        {
            return Find<Label>(page, label).Text;
        }

        /// <summary>
        /// Waits until the condition (checked on the main thread) holds; false after the timeout,
        /// long enough for a busy machine.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            return Phone.WaitFor(condition, timeoutMs);
        }

        /// <summary>
        /// Ends the app: nothing it still has to do reaches the next run.
        /// </summary>
        public void Dispose()
        {
            Phone.Stop();
            CultureInfo.DefaultThreadCurrentCulture = null;
        }

        /// <summary>
        /// The requests for a path the app started during this run (a request an earlier run's app
        /// started may reach the server later).
        /// </summary>
        public int Started(string path)
        {
            lock (started.Paths)
            {
                return started.Paths.Skip(startedBefore).Count(p => p.Contains(path));
            }
        }

        static StandInServer StartServer()
        {
            Console.SetOut(console);
            var s = new StandInServer();
            s.Start();
            return s;
        }

        /// <summary>
        /// Records the path of each request the process starts, as HttpClient starts it: on the
        /// caller's thread, the app's main thread.
        /// </summary>
        sealed class RequestStarts : EventListener
        {
            public List<string> Paths { get; } = new List<string>();

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                {
                    EnableEvents(source, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart")
                {
                    lock (Paths)
                    {
                        Paths.Add((string)e.Payload[e.PayloadNames.IndexOf("pathAndQuery")]);
                    }
                }
            }
        }
    }
}
