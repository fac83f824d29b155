// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity) and for the
// Android-only Xamarin.Essentials.Platform: a headless Xamarin.Forms platform on the stand-in phone's
// main looper, with no renderers; the phone shows the pages as text (Android.StandIn.TextScreen).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The context Forms was initialised with (obsolete on Android, still used by old code).</summary>
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        /// <summary>Sets Device.PlatformServices, Device.Info and the idiom, and registers the system resources.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Phone.Current.InitForms();
            IsInitialized = true;
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Phone phone;

        public PlatformServices(Phone phone) { this.phone = phone; }

        public bool IsInvokeRequired => phone.Looper.IsInvokeRequired;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => phone.Looper.Post(_ => action(), null);
        public Ticker CreateTicker() => phone.Looper.Ticker;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        /// <summary>The app's private files (UriImageSource keeps its image cache there).</summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppFiles(Path.Combine(Path.GetTempPath(), "android-standin", phone.PackageName ?? "app"));
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => phone.Looper.AddTimer(interval, callback);
        public void QuitApplication() => phone.FinishAll();

        /// <summary>As on Android: an ACTION_VIEW intent, which the app itself may handle.</summary>
        public void OpenUriAction(Uri uri) => phone.App.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString)).AddFlags(ActivityFlags.NewTask));

        /// <summary>Android's sizes in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 18,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };
    }

    /// <summary>A folder as the app's isolated storage.</summary>
    sealed class AppFiles : IIsolatedStorageFile
    {
        readonly string root;

        public AppFiles(string root) { this.root = root; Directory.CreateDirectory(root); }

        string In(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(In(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(In(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(In(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(In(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(In(path), mode, access, share));
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>Drives animations from the looper; each signal advances them by one 16 ms frame.</summary>
    sealed class LoopTicker : Ticker
    {
        public bool Running { get; private set; }

        protected override void EnableTimer() => Running = true;
        protected override void DisableTimer() => Running = false;

        public void Frame() => SendSignals(16);
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Xamarin.Forms application: LoadApplication shows it on the phone,
    /// and the activity lifecycle becomes Application.SendStart/SendSleep/SendResume.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started, restarting;

        /// <summary>Layout ids for the tab bar and toolbar; the headless platform draws neither.</summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Phone.Current.Attach(application, this);
        }

        protected internal override void OnRestart()
        {
            base.OnRestart();
            restarting = true;
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (application == null)
                return;
            if (restarting)
                application.SendResume();
            else if (!started)
                application.SendStart();
            started = true;
            restarting = false;
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        protected internal override void OnDestroy()
        {
            base.OnDestroy();
            Phone.Current.Detach(this);
        }

        /// <summary>The page chain gets the back button first, as Xamarin.Forms does on Android.</summary>
        public override void OnBackPressed()
        {
            if (!Phone.Current.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>The Android-only part of Xamarin.Essentials: the current activity, tracked once Init is called.</summary>
    public static class Platform
    {
        public static Activity CurrentActivity => Phone.Current.TracksActivity ? Phone.Current.CurrentActivity : null;

        public static void Init(Activity activity, Bundle bundle)
        {
            Phone.Current.TracksActivity = true;
            Phone.Current.CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
