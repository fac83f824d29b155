// Stand-in for Mono.Android's Android.App: activities, services, the manifest attributes the phone
// reads when it installs an app, notifications with channels and action buttons, and pending intents
// (matched and reused the way Android's activity manager does).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        internal bool? exported;

        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get => exported ?? false; set => exported = value; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPath { get; set; }
        public string[] DataPaths { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public bool AutoVerify { get; set; }

        static IEnumerable<string> Both(string one, string[] many) => (many ?? new string[0]).Concat(one == null ? new string[0] : new[] { one });

        /// <summary>Android's intent resolution: action, every category, then scheme, host and path.</summary>
        internal bool Matches(Intent intent, bool activity)
        {
            if (!Actions.Contains(intent.Action))
                return false;
            var categories = intent.Categories.Concat(activity ? new[] { Intent.CategoryDefault } : new string[0]);
            if (categories.Any(c => !(Categories ?? new string[0]).Contains(c)))
                return false;
            var schemes = Both(DataScheme, DataSchemes).ToList();
            if (intent.Data == null || schemes.Count == 0)
                return intent.Data == null && schemes.Count == 0;
            var uri = intent.Data;
            var hosts = Both(DataHost, DataHosts).ToList();
            var paths = Both(DataPath, DataPaths).ToList();
            var prefixes = Both(DataPathPrefix, DataPathPrefixes).ToList();
            // Hosts must match exactly here, whereas Android also accepts a filter host that
            // starts with a * wildcard.
            return schemes.Contains(uri.Scheme)
                && (hosts.Count == 0 || hosts.Contains(uri.Host))
                && (paths.Count + prefixes.Count == 0 || paths.Contains(uri.Path) || prefixes.Any(p => (uri.Path ?? "").StartsWith(p)));
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }

        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application(Context @base) : base(@base) { }

        /// <summary>The application context of the installed app.</summary>
        public static Context Context => Phone.Current.App;
    }

    public abstract class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        internal enum Stage { Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal Stage State;

        /// <summary>Moves to a lifecycle stage, calling its callback.</summary>
        internal void Go(Stage stage)
        {
            switch (stage)
            {
                case Stage.Started: OnStart(); break;
                case Stage.Resumed: OnResume(); break;
                case Stage.Paused: OnPause(); break;
                case Stage.Stopped: OnStop(); break;
                case Stage.Destroyed: OnDestroy(); break;
            }
            State = stage;
        }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public Application Application => Phone.Current.App;

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>Android 12 and later move a launcher's root activity to the background; others finish.</summary>
        public virtual void OnBackPressed() => Phone.Current.DefaultBack(this);

        public override void StartActivity(Intent intent) => Phone.Current.StartActivity(intent, this);

        public virtual void Finish() => Phone.Current.Finish(this);

        public virtual void FinishAffinity() => Phone.Current.FinishAll();

        /// <summary>
        /// The nonRoot argument is ignored and true is always returned; on Android, with nonRoot
        /// false, an activity that is not the root of its task stays where it is and false is
        /// returned.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Phone.Current.ToBackground();
            return true;
        }

        public void RunOnUiThread(Action action)
        {
            if (Phone.Current.Looper.IsInvokeRequired)
                Phone.Current.Looper.Post(_ => action(), null);
            else
                action();
        }
    }

    [Flags]
    public enum NotificationFlags { OngoingEvent = 2, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32 }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text, Channel, Group;
        internal PendingIntent ContentIntent;
        internal List<(string Title, PendingIntent Intent)> Actions = new List<(string, PendingIntent)>();

        public NotificationFlags Flags { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id; Name = name; Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; }
        public bool ShouldVibrate { get; private set; }
        public bool ShouldShowLights { get; private set; }

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
        public void EnableLights(bool lights) => ShouldShowLights = lights;
    }

    /// <summary>The phone's notification shade and channels.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        internal NotificationManager() { }

        public NotificationChannel GetNotificationChannel(string channelId) => channels.TryGetValue(channelId, out var c) ? c : null;

        /// <summary>
        /// A second channel with an id already registered is ignored entirely here, whereas Android
        /// keeps the channel but updates its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (!channels.ContainsKey(channel.Id))
                channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && GetNotificationChannel(notification.Channel ?? "") == null)
            {
                Android.Util.Log.Error("NotificationService", $"No Channel found for pkg={Phone.Current.PackageName}, channelId={notification.Channel}, id={id}");
                return;
            }
            Phone.Current.Post(id, notification);
        }

        public void Cancel(int id) => Phone.Current.Cancel(id);

        public void CancelAll() => Phone.Current.Cancel(null);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x2000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000,
        NoCreate = 0x20000000, OneShot = 0x40000000,
    }

    /// <summary>
    /// A token for an intent the app hands to the system. As on Android, asking again for an equal
    /// intent (same kind, request code, flags and filterEquals, extras not compared) returns the
    /// existing one with its old extras unless UpdateCurrent or CancelCurrent is given.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        internal bool Broadcast, Canceled;
        internal Intent[] Intents;
        PendingIntentFlags flags;

        PendingIntent() { }

        /// <summary>
        /// The context argument is ignored and every pending intent lives in the phone's single
        /// table, whereas Android also keys them by the package that creates them.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(false, requestCode, new[] { intent }, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(true, requestCode, new[] { intent }, flags);

        internal static PendingIntent Get(bool broadcast, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            var all = Phone.Current.PendingIntents;
            var identity = flags & ~(PendingIntentFlags.NoCreate | PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent);
            var key = $"{broadcast}|{requestCode}|{identity}|{intents.Last().FilterKey}";
            all.TryGetValue(key, out var old);
            if (old != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
            {
                old.Cancel();
                old = null;
            }
            if (old != null || (flags & PendingIntentFlags.NoCreate) != 0)
            {
                if (old != null && (flags & PendingIntentFlags.UpdateCurrent) != 0)
                    old.Intents = intents.Select(i => new Intent(i)).ToArray();
                return old;
            }
            return all[key] = new PendingIntent { Broadcast = broadcast, Intents = intents.Select(i => new Intent(i)).ToArray(), flags = flags };
        }

        /// <summary>Sends the intent as the app that made it.</summary>
        public void Send()
        {
            if (Canceled)
                throw new CanceledException();
            if ((flags & PendingIntentFlags.OneShot) != 0)
                Cancel();
            Phone.Current.Send(this);
        }

        public void Cancel()
        {
            Canceled = true;
            var all = Phone.Current.PendingIntents;
            foreach (var k in all.Where(p => p.Value == this).Select(p => p.Key).ToList())
                all.Remove(k);
        }

        public class CanceledException : Exception
        {
            public CanceledException() : base("PendingIntent was canceled") { }
        }
    }

    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> intents = new List<Intent>();

        TaskStackBuilder() { }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        /// <summary>Adds the declared parents of the activity; the stand-in manifest declares none.</summary>
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>As on Android the root intent starts a new, cleared task.</summary>
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags)
        {
            // With no intent added, copy[0] throws IndexOutOfRangeException here; Android throws
            // IllegalStateException instead.
            var copy = intents.Select(i => new Intent(i)).ToArray();
            copy[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.TaskOnHome);
            return PendingIntent.Get(false, requestCode, copy, flags);
        }
    }
}
