// Stand-in for the phone platform's services to Xamarin.Forms (what Forms.Init sets up on a phone):
// Device.PlatformServices, a ticker, timers on the main thread, named sizes, system resources and
// the device's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ElneTro.Platform
{
    /// <summary>
    /// The platform's services to Xamarin.Forms, running everything for the UI on one main thread.
    /// </summary>
    public sealed class PlatformServices : IPlatformServices
    {
        private static readonly string[] AppAssemblies = { "ElneTro", "ElneTro.Android" };

        private readonly MainLoop loop;
        private readonly HashSet<Timer> timers = new HashSet<Timer>();

        /// <summary>
        /// Creates the services on the given main loop.
        /// </summary>
        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Every call gives Light in this stub, unlike Android, where Xamarin.Forms reports the
        /// theme the system has set.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            foreach (var name in AppAssemblies)
            {
                try
                {
                    Assembly.Load(new AssemblyName(name));
                }
                catch (Exception)
                {
                }
            }

            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Fixed sizes that ignore the target element type and useOldSizes, unlike the Android
        /// platform, which takes those arguments into account.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Medium:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Header:
                    return 14;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                var bytes = await response.Content.ReadAsByteArrayAsync();
                return new MemoryStream(bytes);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(Path.GetTempPath(), "ElneTro-store"));
        }

        /// <summary>
        /// Only writes the address to the console, unlike Android, which hands the address to the
        /// system to open.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("[Launcher] open " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                lock (timers)
                {
                    if (!timers.Contains(timer))
                    {
                        return;
                    }
                }

                var again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        lock (timers)
                        {
                            timers.Remove(timer);
                        }

                        timer.Dispose();
                    }
                }
            }, null));
            lock (timers)
            {
                timers.Add(timer);
            }

            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Ends every timer, as the app's process ending does.
        /// </summary>
        public void StopTimers()
        {
            lock (timers)
            {
                foreach (var timer in timers)
                {
                    timer.Dispose();
                }

                timers.Clear();
            }
        }

        public void QuitApplication()
        {
            Console.WriteLine("[App] quit asked");
        }

        /// <summary>
        /// Every view measures 100 by 20 whatever the constraints, unlike Android, which measures
        /// the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 20));
        }

        /// <summary>
        /// The animation ticker, signalling about 60 times a second on the main thread while enabled
        /// (Forms keeps one for the process, so it follows the main thread of each start).
        /// </summary>
        private sealed class LoopTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Phone.Main?.Post(__ => SendSignals(), null), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// The app's private storage, kept in a folder.
        /// </summary>
        private sealed class FolderStorage : IIsolatedStorageFile
        {
            private readonly string root;

            public FolderStorage(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
            }
        }
    }

    /// <summary>
    /// The platform's system resources (Application asks for them through DependencyService).
    /// </summary>
    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Gives an empty dictionary, unlike Android, which fills the system resources with its
        /// styles.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// The device's screen: a phone of 1080x1920 pixels at 3x.
    /// </summary>
    public sealed class PhoneScreen : DeviceInfo
    {
        /// <summary>
        /// A fixed screen, unlike Android, which reports the real device's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }
}
