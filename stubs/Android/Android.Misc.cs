// Stand-in for the rest of Mono.Android the head uses (Android.OS, Util, Net, Graphics, Media,
// Widget, Runtime, Resource), for AndroidX.Core and for Xamarin.Firebase.Messaging/Iid: what the
// app logs, toasts and posts goes to the stand-in phone (Android.StandIn.Phone).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBeanMr1 = 17, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31 }

    public static class Build
    {
        /// <summary>The phone runs Android 12 (API 31).</summary>
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map;

        public Bundle() { Map = new Dictionary<string, object>(); }

        internal Bundle(Dictionary<string, object> map) { Map = new Dictionary<string, object>(map); }

        public bool IsEmpty => Map.Count == 0;
        public ICollection<string> KeySet() => Map.Keys;
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public void PutString(string key, string value) => Map[key] = value;
        public string GetString(string key) => Map.TryGetValue(key, out var v) ? v as string : null;
        public void PutInt(string key, int value) => Map[key] = value;
        public int GetInt(string key, int defaultValue = 0) => Map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    }

    public static class Process
    {
        /// <summary>
        /// Always 4242 in this stub, whereas Android returns the calling process's real id.
        /// </summary>
        public static int MyPid() => 4242;

        /// <summary>Killing the app's own process closes the app at once, without lifecycle calls.</summary>
        public static void KillProcess(int pid) => Phone.Current.Kill();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values here; on Android they describe the actual screen.
        /// </summary>
        public float Density { get; set; } = 3;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }

    /// <summary>Logcat: lines are kept in Phone.Logcat.</summary>
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            lock (Phone.Current.Logcat)
                Phone.Current.Logcat.Add($"{level}/{tag}: {msg}");
            // Returns the message's character count, while Android's Log methods return the number
            // of bytes written.
            return msg?.Length ?? 0;
        }

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;
        readonly System.Uri uri;

        Uri(string s)
        {
            text = s;
            System.Uri.TryCreate(s, UriKind.Absolute, out uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string SchemeSpecificPart => System.Uri.UnescapeDataString(text.Substring(text.IndexOf(':') + 1));
        public string Host => uri?.Host is string h && h.Length > 0 ? h : null;
        public string Path => uri == null || uri.Host.Length == 0 ? null : uri.AbsolutePath;

        public string GetQueryParameter(string key) => uri?.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
            .Where(p => System.Uri.UnescapeDataString(p[0]) == key).Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "").FirstOrDefault();

        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId) { ResourceId = resourceId; }

        internal int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(id);
    }

    public struct Color
    {
        public Color(int argb) { Argb = argb; }

        int Argb { get; }

        public int ToArgb() => Argb;

        /// <summary>
        /// Only hex is read, padded on the left with F so a six-digit value comes out opaque, and
        /// any length is taken; colour names such as red throw FormatException here, while Android
        /// accepts them.
        /// </summary>
        public static Color ParseColor(string colorString) => new Color(unchecked((int)Convert.ToUInt32(colorString.TrimStart('#').PadLeft(8, 'F'), 16)));
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>As on Android, a toast can only be made on the main (looper) thread.</summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            if (Phone.Current.Looper.IsInvokeRequired)
                throw new Java.Lang.RuntimeException("Can't toast on a thread that has not called Looper.prepare()");
            return new Toast(text);
        }

        public void Show() => Phone.Current.Event("toast: " + text, Phone.Current.Toasts, text);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Renumbers library resource ids into the app's; the app has no library resources.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    /// <summary>Android's own resource ids (android.R).</summary>
    public partial class Resource
    {
        public static class Color
        {
            public const int HoloPurple = 17170458;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const string CategoryReminder = "reminder";

        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text;

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context, string channelId) { n.Channel = channelId; }

            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.Flags = autoCancel ? n.Flags | NotificationFlags.AutoCancel : n.Flags & ~NotificationFlags.AutoCancel; return this; }
            public Builder SetGroup(string groupKey) { n.Group = groupKey; return this; }
            public Builder AddAction(int icon, string title, PendingIntent intent) { n.Actions.Add((title, intent)); return this; }
            /// <summary>
            /// Big text replaces the content text here, whereas AndroidX keeps the content text and
            /// shows the big text only when the notification is expanded.
            /// </summary>
            public Builder SetStyle(Style style) { if (style is BigTextStyle b && b.Text != null) n.Text = b.Text; return this; }
            /// <summary>
            /// This setter and the five below it record nothing, so sound, lights, icons, category
            /// and colour never reach the built notification, unlike AndroidX, which stores them.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetColor(int argb) => this;

            public Notification Build()
            {
                var built = new Notification { Title = n.Title, Text = n.Text, Channel = n.Channel, Group = n.Group, ContentIntent = n.ContentIntent, Flags = n.Flags };
                built.Actions.AddRange(n.Actions);
                return built;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager) { this.manager = manager; }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => manager.Notify(id, notification);

        public void Cancel(int id) => manager.Cancel(id);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Resource values are not loaded by the stand-in, so every colour reads as opaque black.</summary>
        public static int GetColor(Context context, int id) => unchecked((int)0xFF000000);
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data;
            this.notification = notification;
            MessageId = Guid.NewGuid().ToString("N");
        }

        public IDictionary<string, string> Data { get; }
        public string MessageId { get; }
        /// <summary>
        /// Every message reports this one sender, whatever it was sent to.
        /// </summary>
        public string From => "/topics/talsalia";

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }

            public string Title { get; }
            public string Body { get; }
        }
    }

    /// <summary>FCM calls these on a background thread; the phone does too.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        FirebaseInstanceId() { }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The phone's current FCM registration token.</summary>
        public string Token => Phone.Current.Token;
    }
}
