// Stand-in for the phone platform's part in running the app: what Forms.Init and the renderers do on
// a phone (main thread, platform services, IsPlatformEnabled, the current Shell page with its
// appearing and disappearing, modal pages, alerts and action sheets, web views), without drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ElneTro.Platform
{
    /// <summary>
    /// The phone: starts an Application on its main thread, shows its pages, alerts and action sheets,
    /// and takes the answers (from a callback, from the console, or dismissed).
    /// </summary>
    public static partial class Phone
    {
        private static readonly object Gate = new object();
        private static readonly object Subscriber = new object();
        private static readonly ConditionalWeakTable<WebView, WebStandIn> Webs = new ConditionalWeakTable<WebView, WebStandIn>();
        private static readonly Queue<(Shown Shown, Action<string> Complete)> Waiting = new Queue<(Shown, Action<string>)>();
        private static ModalNavigation modals;
        private static Page root;
        private static bool rootShown;

        /// <summary>
        /// The main thread.
        /// </summary>
        public static MainLoop Main { get; private set; }

        /// <summary>
        /// The running Application (null before Start).
        /// </summary>
        public static Application App { get; private set; }

        /// <summary>
        /// Answers each alert and action sheet: given its text ("title: message") and its buttons,
        /// returns the button pressed (null dismisses it). When null, answers come from the console
        /// if AnswerFromConsole is set, else every question is dismissed.
        /// </summary>
        public static Func<string, string[], string> Answer { get; set; }

        /// <summary>
        /// When true (and Answer is null), each question waits for a line given to ConsoleLine.
        /// </summary>
        public static bool AnswerFromConsole { get; set; }

        /// <summary>
        /// Every alert and action sheet shown, in order.
        /// </summary>
        public static List<Shown> Shown { get; } = new List<Shown>();

        /// <summary>
        /// Every navigation shown, in order: Shell locations ("//HomePage/...") and modal pages
        /// ("modal NotificationPage", "modal closed NotificationPage").
        /// </summary>
        public static List<string> Navigations { get; } = new List<string>();

        /// <summary>
        /// Exceptions no one caught on the main thread (on a phone, each would end the app).
        /// </summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>
        /// The web views made so far.
        /// </summary>
        public static List<WebStandIn> WebViews { get; } = new List<WebStandIn>();

        /// <summary>
        /// The page shown: the top modal page, else the Shell's current page, else the main page.
        /// </summary>
        public static Page CurrentPage => OnMain(() =>
            modals?.Top ?? (App?.MainPage as Shell)?.CurrentPage ?? App?.MainPage);

        /// <summary>
        /// The modal pages shown, bottom first.
        /// </summary>
        public static IReadOnlyList<Page> ModalStack => OnMain(() => modals?.ModalStack.ToList() ?? new List<Page>());

        /// <summary>
        /// Sets up the platform (again after Stop): main thread, Device.PlatformServices, system
        /// resources, alerts.
        /// </summary>
        public static void Init()
        {
            lock (Gate)
            {
                if (Main != null)
                {
                    return;
                }

                Main = new MainLoop();
                Main.Unhandled += ex =>
                {
                    lock (Errors)
                    {
                        Errors.Add(ex);
                    }
                };
                Device.PlatformServices = new PlatformServices(Main);
                Device.Info = new PhoneScreen();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) => ShowAlert(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) => ShowSheet(args));

                // The app's head ends the app by killing its process: the phone ends the app then.
                Android.OS.Process.Killed -= OnKilled;
                Android.OS.Process.Killed += OnKilled;
            }
        }

        private static void OnKilled(int pid)
        {
            Stop();
        }

        /// <summary>
        /// Creates the Application on the main thread, as the platform does, starts it and shows its
        /// main page.
        /// </summary>
        public static Application Start(Func<Application> create)
        {
            Init();
            return OnMain(() =>
            {
                var app = create();
                App = app;
                modals = new ModalNavigation();
                app.NavigationProxy.Inner = modals;
                app.DescendantAdded += (s, e) => Enable(e.Element);
                app.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage) && ReferenceEquals(App, app))
                    {
                        ShowRoot(app.MainPage);
                    }
                };
                Enable(app);
                app.SendStart();
                ShowRoot(app.MainPage);
                return app;
            });
        }

        /// <summary>
        /// Sends the app to the background (OnSleep).
        /// </summary>
        public static void Sleep()
        {
            RunOnMain(() => App?.SendSleep());
        }

        /// <summary>
        /// Brings the app back (OnResume).
        /// </summary>
        public static void Resume()
        {
            RunOnMain(() => App?.SendResume());
        }

        /// <summary>
        /// Closes the app's pages and ends it as its process ending would, so that nothing it still
        /// has to do reaches another app started later in the same process.
        /// </summary>
        public static void Stop()
        {
            if (Main == null)
            {
                return;
            }

            RunOnMain(() =>
            {
                if (root != null)
                {
                    root.SendDisappearing();
                }

                if (root is Shell shell)
                {
                    shell.Navigated -= OnShellNavigated;
                    shell.PropertyChanged -= OnShellPropertyChanged;
                }

                (Device.PlatformServices as PlatformServices)?.StopTimers();
                root = null;
                rootShown = false;
                modals = null;
                App = null;
                Application.ClearCurrent();
            });

            // The work its main thread still had or is handed later is dropped, and so are its
            // message subscribers; the next start gets a new main thread.
            lock (Gate)
            {
                Main.Quit();
                Main = null;
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
        }

        /// <summary>
        /// Runs an action on the main thread and waits for it.
        /// </summary>
        public static void RunOnMain(Action action)
        {
            Init();
            Main.Send(_ => action(), null);
        }

        /// <summary>
        /// Runs an asynchronous action on the main thread; the task ends when it does.
        /// </summary>
        public static Task RunOnMain(Func<Task> action)
        {
            return RunOnMain(async () =>
            {
                await action();
                return true;
            });
        }

        /// <summary>
        /// Runs an asynchronous function on the main thread; the task gives its result.
        /// </summary>
        public static Task<T> RunOnMain<T>(Func<Task<T>> action)
        {
            Init();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Main.Post(async _ =>
            {
                try
                {
                    done.SetResult(await action());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }

        /// <summary>
        /// Reads a value on the main thread.
        /// </summary>
        public static T OnMain<T>(Func<T> read)
        {
            Init();
            var result = default(T);
            Main.Send(_ => result = read(), null);
            return result;
        }

        /// <summary>
        /// Waits until the condition (checked on the main thread) holds; false after the timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                if (OnMain(condition))
                {
                    return true;
                }

                if (DateTime.UtcNow > end)
                {
                    return false;
                }

                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits until the main thread has had nothing to do for quietMs; false after the timeout.
        /// </summary>
        public static bool WaitIdle(int quietMs = 300, int timeoutMs = 10000)
        {
            Init();
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (!Main.IsIdle)
                {
                    quietSince = DateTime.UtcNow;
                }
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs)
                {
                    return true;
                }

                Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Navigates the Shell, as tapping a tab or a link in the app would.
        /// </summary>
        public static Task GoTo(string location)
        {
            return RunOnMain(() => Shell.Current.GoToAsync(location));
        }

        /// <summary>
        /// Presses the phone's back button.
        /// </summary>
        public static void Back()
        {
            RunOnMain(() =>
            {
                var top = modals?.Top;
                if (top != null)
                {
                    if (!top.SendBackButtonPressed())
                    {
                        _ = top.Navigation.PopModalAsync();
                    }
                }
                else
                {
                    App?.MainPage?.SendBackButtonPressed();
                }
            });
        }

        /// <summary>
        /// The web view behind a WebView (null when it was never shown).
        /// </summary>
        public static WebStandIn Web(WebView view)
        {
            return Webs.TryGetValue(view, out var web) ? web : null;
        }

        /// <summary>
        /// Gives a line typed on the console: when it names a button of the oldest waiting question
        /// (its number or text; an empty line dismisses) it answers it and returns true, else false.
        /// </summary>
        public static bool ConsoleLine(string line)
        {
            (Shown Shown, Action<string> Complete) item;
            string answer;
            lock (Waiting)
            {
                if (Waiting.Count == 0)
                {
                    return false;
                }

                // A line that names no button is not an answer (it may be a command); an empty
                // line dismisses.
                answer = Pick(Waiting.Peek().Shown.Buttons, line);
                if (answer == null && !string.IsNullOrWhiteSpace(line))
                {
                    return false;
                }

                item = Waiting.Dequeue();
            }

            Finish(item.Shown, answer, item.Complete);
            return true;
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
            }

            if (element is WebView view && !Webs.TryGetValue(view, out _))
            {
                var web = new WebStandIn(view);
                Webs.Add(view, web);
                lock (WebViews)
                {
                    WebViews.Add(web);
                }
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        private static void ShowRoot(Page page)
        {
            if (ReferenceEquals(page, root) || page == null)
            {
                return;
            }

            if (root != null)
            {
                root.SendDisappearing();
                if (root is Shell old)
                {
                    old.Navigated -= OnShellNavigated;
                    old.PropertyChanged -= OnShellPropertyChanged;
                }
            }

            root = page;
            Enable(page);
            if (page is Shell shell)
            {
                shell.Navigated += OnShellNavigated;
                shell.PropertyChanged += OnShellPropertyChanged;
                MakeCurrentContent(shell);
                Report(shell.CurrentState?.Location?.ToString());
            }
            else
            {
                Report("root " + page.GetType().Name);
            }

            rootShown = true;
            if (modals?.Top == null)
            {
                page.SendAppearing();
                (page as Shell)?.CurrentPage?.SendAppearing();
            }
        }

        private static void OnShellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Shell.CurrentState))
            {
                return;
            }

            // The renderer shows the new tab's page in a later turn of the main thread; the Shell
            // reports Navigated once that page has appeared.
            var shell = (Shell)sender;
            Main.Post(_ =>
            {
                if (ReferenceEquals(shell, root))
                {
                    MakeCurrentContent(shell);
                }
            }, null);
        }

        private static void OnShellNavigated(object sender, ShellNavigatedEventArgs e)
        {
            var shell = (Shell)sender;
            Report(e.Current?.Location?.ToString());
            // A later turn, after Forms' own appearing: a page already shown is not sent it twice.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (rootShown && modals?.Top == null && ReferenceEquals(shell, root))
                {
                    shell.CurrentPage?.SendAppearing();
                }
            });
        }

        private static void MakeCurrentContent(Shell shell)
        {
            // As the Shell renderer does: the current ShellContent's page is made when shown.
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
            {
                var page = ((IShellContentController)content).GetOrCreateContent();
                Enable(page);
            }
        }

        private static void Report(string navigation)
        {
            lock (Navigations)
            {
                if (Navigations.Count > 0 && Navigations[Navigations.Count - 1] == navigation)
                {
                    return;
                }

                Navigations.Add(navigation);
            }

            Console.WriteLine("[Nav] " + navigation);
        }

        private static void ShowAlert(AlertArguments args)
        {
            var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray();
            Ask("Alert", args.Title, args.Message, buttons, answer => args.SetResult(answer != null && answer == args.Accept));
        }

        private static void ShowSheet(ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? Enumerable.Empty<string>())
                .Concat(new[] { args.Destruction, args.Cancel })
                .Where(b => b != null)
                .ToArray();
            Ask("ActionSheet", args.Title, null, buttons, answer => args.SetResult(answer));
        }

        private static void Ask(string kind, string title, string message, string[] buttons, Action<string> complete)
        {
            var shown = new Shown(kind, title, message, buttons);
            lock (Shown)
            {
                Shown.Add(shown);
            }

            Console.WriteLine(shown);
            var answer = Answer;
            if (answer != null)
            {
                Finish(shown, answer(shown.Text, buttons), complete);
            }
            else if (AnswerFromConsole)
            {
                lock (Waiting)
                {
                    Waiting.Enqueue((shown, complete));
                }

                Console.WriteLine("  answer with a number (1-" + buttons.Length + ") or a button's text; empty dismisses");
            }
            else
            {
                Finish(shown, null, complete);
            }
        }

        private static string Pick(string[] buttons, string line)
        {
            line = (line ?? string.Empty).Trim();
            if (int.TryParse(line, out var number) && number >= 1 && number <= buttons.Length)
            {
                return buttons[number - 1];
            }

            return buttons.FirstOrDefault(b => string.Equals(b, line, StringComparison.OrdinalIgnoreCase));
        }

        private static void Finish(Shown shown, string answer, Action<string> complete)
        {
            shown.Answer = answer;
            Console.WriteLine("  -> " + (answer ?? "(dismissed)"));

            // The dialog closes after the tap, so the caller goes on in a later main-thread turn.
            Main.Post(_ => complete(answer), null);
        }

        /// <summary>
        /// The platform's modal navigation (the Application's navigation ends here, as on the phone).
        /// </summary>
        private sealed class ModalNavigation : INavigation
        {
            private readonly List<Page> stack = new List<Page>();

            public Page Top => stack.LastOrDefault();

            public IReadOnlyList<Page> ModalStack => stack;

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page)
            {
                return PushModalAsync(page, true);
            }

            public Task PushModalAsync(Page page, bool animated)
            {
                var below = Top ?? root;
                below?.SendDisappearing();
                page.DescendantAdded += (s, e) => Enable(e.Element);
                Enable(page);
                stack.Add(page);
                Report("modal " + page.GetType().Name);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                return PopModalAsync(true);
            }

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = Top;
                if (page == null)
                {
                    return Task.FromResult<Page>(null);
                }

                stack.Remove(page);
                page.SendDisappearing();
                Report("modal closed " + page.GetType().Name);
                var shown = Top ?? root;
                shown?.SendAppearing();
                if (Top == null)
                {
                    (root as Shell)?.CurrentPage?.SendAppearing();
                }

                return Task.FromResult(page);
            }

            public void InsertPageBefore(Page page, Page before)
            {
                throw new NotSupportedException("The phone stand-in has no navigation page at its root.");
            }

            public Task<Page> PopAsync()
            {
                return PopAsync(true);
            }

            public Task<Page> PopAsync(bool animated)
            {
                throw new NotSupportedException("The phone stand-in has no navigation page at its root.");
            }

            public Task PopToRootAsync()
            {
                return PopToRootAsync(true);
            }

            public Task PopToRootAsync(bool animated)
            {
                throw new NotSupportedException("The phone stand-in has no navigation page at its root.");
            }

            public Task PushAsync(Page page)
            {
                return PushAsync(page, true);
            }

            public Task PushAsync(Page page, bool animated)
            {
                throw new NotSupportedException("The phone stand-in has no navigation page at its root.");
            }

            public void RemovePage(Page page)
            {
                throw new NotSupportedException("The phone stand-in has no navigation page at its root.");
            }
        }
    }

    /// <summary>
    /// An alert or action sheet the phone showed, and the answer it got.
    /// </summary>
    public sealed class Shown
    {
        internal Shown(string kind, string title, string message, string[] buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
        }

        /// <summary>"Alert" or "ActionSheet".</summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public string[] Buttons { get; }

        /// <summary>The button pressed (null: dismissed, or not answered yet).</summary>
        public string Answer { get; internal set; }

        /// <summary>"title: message", or the title alone.</summary>
        public string Text => Message == null ? Title : Title + ": " + Message;

        public override string ToString()
        {
            var text = (Text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " ");
            return "[" + Kind + "] " + text + " " + string.Join(" ", Buttons.Select((b, i) => "[" + (i + 1) + ":" + b + "]"));
        }
    }
}
