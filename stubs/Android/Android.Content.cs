// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: contexts,
// intents with extras and receivers, routed through the stand-in phone (Android.StandIn.Phone).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public abstract Resources Resources { get; }
        public abstract Context ApplicationContext { get; }
        public abstract string PackageName { get; }

        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract void StartActivity(Intent intent);
        public abstract void SendBroadcast(Intent intent);
        public abstract Context CreateConfigurationContext(Configuration overrideConfiguration);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base) { BaseContext = @base; }

        protected ContextWrapper() { }

        public Context BaseContext { get; private set; }

        /// <summary>
        /// Replaces any base context already set, whereas Android's ContextWrapper throws
        /// IllegalStateException when a base context is attached a second time.
        /// </summary>
        protected internal virtual void AttachBaseContext(Context @base) => BaseContext = @base;

        public override Resources Resources => BaseContext.Resources;
        public override Context ApplicationContext => BaseContext.ApplicationContext;
        public override string PackageName => BaseContext.PackageName;

        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
        public override void StartActivity(Intent intent) => BaseContext.StartActivity(intent);
        public override void SendBroadcast(Intent intent) => BaseContext.SendBroadcast(intent);
        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => BaseContext.CreateConfigurationContext(overrideConfiguration);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        TaskOnHome = 0x4000,
        ReorderToFront = 0x20000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        internal Dictionary<string, object> Map = new Dictionary<string, object>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>
        /// The context is ignored and only the target type is kept, whereas Android also records
        /// the context's package in the component.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        public Intent(Context packageContext, Java.Lang.Class type) { Component = type.Type; }

        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Flags = o.Flags; Component = o.Component;
            Categories = new List<string>(o.Categories);
            Map = new Dictionary<string, object>(o.Map);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public ActivityFlags Flags { get; set; }
        /// <summary>
        /// An intent with no category gives an empty collection here, where Android's getCategories
        /// gives null.
        /// </summary>
        public ICollection<string> Categories { get; private set; } = new List<string>();
        /// <summary>The explicit target (ComponentName on Android): an activity, service or receiver type.</summary>
        internal Type Component { get; set; }

        /// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
        public Bundle Extras => Map.Count == 0 ? null : new Bundle(Map);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetClass(Context packageContext, Java.Lang.Class cls) { Component = cls.Type; return this; }

        public Intent PutExtra(string name, string value) { Map[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Map[name] = value; return this; }
        public Intent PutExtra(string name, long value) { Map[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Map[name] = value; return this; }

        public Intent PutExtras(Bundle extras)
        {
            foreach (var p in extras.Map)
                Map[p.Key] = p.Value;
            return this;
        }

        public bool HasExtra(string name) => Map.ContainsKey(name);
        public string GetStringExtra(string name) => Map.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => Map.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Map.TryGetValue(name, out var v) && v is long i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Map.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        /// <summary>What Intent.filterEquals compares: action, data, component and categories, not extras.</summary>
        internal string FilterKey => $"{Action}|{Data}|{Component?.FullName}|{string.Join(",", Categories.OrderBy(c => c))}";

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={Component?.Name} }}";
    }

    public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        Density = 4096, LayoutDirection = 8192, FontScale = 1073741824,
    }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }

        public Configuration(Configuration o) { Locale = o?.Locale; }

        public Java.Util.Locale Locale { get; set; }

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    /// <summary>Resources of a context: its configuration. Resource values (R.color ...) are not loaded.</summary>
    public class Resources : Java.Lang.Object
    {
        public Resources(Configuration configuration) { Configuration = configuration; }

        public Configuration Configuration { get; private set; }
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>
        /// The metrics argument is ignored and DisplayMetrics keeps its defaults; Android applies
        /// given metrics as well as the configuration.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) => Configuration = new Configuration(config);
    }
}
