// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): Forms.Init readies Xamarin.Forms on
// the stand-in phone as on Android. The calling thread becomes the main thread (its Looper and a
// SynchronizationContext posting to it); Device gets the Android platform services (main-thread queue,
// timers, animation ticker, named sizes, the app's assemblies, "Android", phone idiom); the renderers
// exported with [assembly: ExportRenderer] and the [assembly: Dependency] types of the app's assemblies
// are registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(Context activity, Bundle bundle)
        {
            var app = Assembly.GetCallingAssembly();
            global::Android.App.Application.AppAssembly ??= app;
            LoadReferences(app, new HashSet<string>());

            var looper = Looper.PrepareMainLooper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            Device.PlatformServices = new AndroidPlatformServices(looper);
            Device.Info = new AndroidDeviceInfo(activity.Resources.Density);
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new AndroidTicker(looper));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        // Android loads all of an app's assemblies at its start; so the scan for attributes sees them.
        static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(name.Name) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard" || name.Name == "mscorlib")
                    continue;
                try
                {
                    LoadReferences(Assembly.Load(name), seen);
                }
                catch (FileNotFoundException)
                {
                }
            }
        }
    }

    class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == looper.Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                looper.Post(() =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    class AndroidDeviceInfo : Internals.DeviceInfo
    {
        readonly double density;

        public AndroidDeviceInfo(double density)
        {
            this.density = density;
            // Orientation stays Portrait in this stub; on Android, Xamarin.Forms updates it when
            // the device turns.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// Screen sizes are fixed at 1080 by 2340 pixels here, where Xamarin.Forms reads them from
        /// the display; with the density of 2.75 from this stub's Resources, the scaled size is
        /// about 392.7 by 850.9.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(1080 / density, 2340 / density);
        public override double ScalingFactor => density;
    }

    // Animation frames about 60 times a second on the main looper while animations run.
    class AndroidTicker : Ticker
    {
        readonly Looper looper;
        int generation;

        public AndroidTicker(Looper looper)
        {
            this.looper = looper;
        }

        protected override void EnableTimer()
        {
            int mine = ++generation;
            void Frame()
            {
                if (mine != generation)
                    return;
                SendSignals();
                if (mine == generation)
                    looper.PostFrame(Frame, TimeSpan.FromMilliseconds(16));
            }
            looper.PostFrame(Frame, TimeSpan.FromMilliseconds(16));
        }

        protected override void DisableTimer() => generation++;
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Looper looper;

        public AndroidPlatformServices(Looper looper)
        {
            this.looper = looper;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != looper.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, while Xamarin.Forms on Android reads the dark or light mode from the
        /// system.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => looper.Post(action);

        public Ticker CreateTicker() => new AndroidTicker(looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's text sizes in dp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppFilesStorage();

        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString));
            intent.SetFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    looper.PostDelayed(Tick, interval);
            }
            looper.PostDelayed(Tick, interval);
        }

        public void QuitApplication() => global::Android.App.Activity.Current?.Finish();

        // The stand-in's native views are not measured.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    // The app's private files folder, <phone dir>/files.
    class AppFilesStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(global::Android.Phone.Dir, "files", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
