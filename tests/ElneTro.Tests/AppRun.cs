using System;
using System.Collections.Generic;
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
        static readonly StandInServer server = StartServer();
        readonly int requestsBefore;
        readonly int reportsBefore;
        readonly int outputBefore;

        /// <summary>
        /// Prepares a run; seed sets the stored settings and the device before the app starts.
        /// </summary>
        public AppRun(string group = "96DUR", Location fix = null, Action seed = null, bool start = true)
        {
            Phone.Stop();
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
            outputBefore = output.GetStringBuilder().Length;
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
                lock (output)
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
        /// Waits for the first load to end: the favourite chosen and its notice shown, which is closed.
        /// </summary>
        public void Settle()
        {
            Assert.True(Phone.WaitFor(() => Settings.HasRun && Phone.ModalStack.Any()), "the first load did not end");
            Close();
            Phone.WaitFor(() => !Phone.ModalStack.Any());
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
            Assert.True(Phone.WaitFor(() => Phone.CurrentPage is T), $"{typeof(T).Name} is not shown but {Phone.OnMain(() => Phone.CurrentPage)?.GetType().Name}");
            return (T)Phone.OnMain(() => Phone.CurrentPage);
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

        public bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            return Phone.WaitFor(condition, timeoutMs);
        }

        public void Dispose()
        {
            Phone.Stop();
            Phone.WaitIdle(100, 2000);
        }

        static StandInServer StartServer()
        {
            Console.SetOut(TextWriter.Synchronized(output));
            var s = new StandInServer();
            s.Start();
            return s;
        }
    }
}
