// Part of the Android stand-in: the phone itself. It installs an app assembly, runs its activities'
// lifecycle, delivers intents to activities, services and receivers, keeps what the app shows a user
// (pages, alerts, notifications, toasts, dialled numbers, opened addresses) and takes a user's
// actions, typed or through the same C# methods.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;
using Activity = Android.App.Activity;
using Log = Android.Util.Log;
using Switch = Xamarin.Forms.Switch;

namespace Android.StandIn
{
    /// <summary>
    /// A headless Android phone for a Xamarin.Forms app.
    ///
    ///   var phone = new Phone();                  // becomes Phone.Current
    ///   phone.Install(typeof(MainActivity).Assembly);
    ///   phone.Launch();                           // taps the launcher icon
    ///   phone.RunConsole(Console.In, Console.Out); // typed commands, one per line ("help" lists them)
    ///
    /// Tests use the same steps as methods: Tap("Login"), Type("E-mail", "a@b.c"), Done, Toggle, Pick, Slide,
    /// SetDate, SetTime, Answer, Back, Swipe, Submit, OpenLink, Push, NewToken, TapNotification,
    /// PressNotificationButton, Sleep, Resume, Wait, Idle; or Do("tap Login"). Each step then runs the
    /// main looper until the app is idle: no queued work, no animation, no HTTP request in flight, no
    /// async void handler of this step still running, nothing posted for QuietTime (at most MaxWait).
    /// Screen is the page shown plus what the step brought (toasts, notifications, opened addresses,
    /// dialled numbers, crashes); an app exception crashes the app (Crashes, Logcat). Between steps
    /// nothing runs; WaitUntil(condition) pumps until the condition holds. Use a phone from one thread
    /// at a time, one phone at a time (Phone.Current, Application.Current and Device are static).
    /// Special views: register Phone.Describers[typeof(MyMap)] = v => "map ...", or give the view a
    /// public string DescribeOnScreen() method (and bool TapOnScreen(string text) to take taps).
    /// </summary>
    public sealed class Phone
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        const string InstanceIdEvent = "com.google.firebase.INSTANCE_ID_EVENT";

        public static Phone Current { get; private set; }
        /// <summary>Text for views of a type (and its subtypes) that the screen cannot describe itself.</summary>
        public static readonly Dictionary<Type, Func<Xamarin.Forms.View, string>> Describers = new Dictionary<Type, Func<Xamarin.Forms.View, string>>();
        static readonly object subscriber = new object();
        static bool subscribed;

        readonly Dictionary<Type, ActivityAttribute> activities = new Dictionary<Type, ActivityAttribute>();
        readonly List<Type> services = new List<Type>(), receivers = new List<Type>();
        readonly List<Activity> task = new List<Activity>();
        readonly List<string> events = new List<string>();
        readonly List<PostedNotification> shade = new List<PostedNotification>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly Configuration configuration = new Configuration();
        Assembly installed;
        PlatformServices forms;
        Application app;
        Activity formsHost;
        List<Page> shown = new List<Page>();
        /// <summary>The picker whose dialog is open: Android's picker renderers open it when the picker is focused, shown or hidden.</summary>
        View pickerDialog;
        bool foreground, looked;
        int mark, stepOperations, depth, numbers, systemIds;
        SynchronizationContext saved;

        public Phone()
        {
            Current = this;
            HttpWatch.Start();
            Java.Util.Locale.Default = new Java.Util.Locale("en", "US");
            configuration.Locale = Java.Util.Locale.Default;
        }

        public Looper Looper { get; } = new Looper();
        /// <summary>The longest a step waits for the app to become idle.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>How long nothing may be posted to the main looper before the app counts as idle.</summary>
        public TimeSpan QuietTime { get; set; } = TimeSpan.FromMilliseconds(250);
        public string PackageName { get; private set; }
        /// <summary>The app's FCM registration token (changed by NewToken).</summary>
        public string Token { get; private set; } = "fcm-token-1";
        public Android.App.Application App { get; private set; }
        public List<string> Logcat { get; } = new List<string>();
        public List<string> Toasts { get; } = new List<string>();
        public List<string> Opened { get; } = new List<string>();
        public List<string> Dialled { get; } = new List<string>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        public IReadOnlyList<PostedNotification> Notifications { get { lock (events) return shade.ToList(); } }
        /// <summary>True while an app activity is on the screen.</summary>
        public bool IsForeground => foreground && task.Count > 0;

        internal NotificationManager NotificationManager { get; } = new NotificationManager();
        internal Dictionary<string, PendingIntent> PendingIntents { get; } = new Dictionary<string, PendingIntent>();
        internal Activity CurrentActivity { get; set; }
        internal bool TracksActivity { get; set; }
        Activity Top => task.Count > 0 ? task[task.Count - 1] : null;

        /// <summary>Installs the app: its [Activity], [Service] and [BroadcastReceiver] classes with their intent filters.</summary>
        public void Install(Assembly assembly)
        {
            installed = assembly;
            PackageName = assembly.GetName().Name.ToLowerInvariant();
            foreach (var t in assembly.GetTypes().Where(t => !t.IsAbstract))
            {
                if (typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a)
                    activities[t] = a;
                else if (typeof(Service).IsAssignableFrom(t) && t.GetCustomAttribute<ServiceAttribute>()?.Enabled == true)
                    services.Add(t);
                else if (typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true)
                    receivers.Add(t);
            }
            App = new Android.App.Application(new DeviceContext(this, configuration));
        }

        // ---- steps -------------------------------------------------------------------------------

        /// <summary>Taps the launcher icon: starts the app, or brings its task back to the front.</summary>
        public void Launch() => Act(() =>
        {
            var launcher = activities.FirstOrDefault(p => p.Value.MainLauncher).Key ?? throw new InvalidOperationException("No app with a MainLauncher activity is installed");
            return () =>
            {
                if (task.Count > 0)
                    ToForeground();
                else
                    Start(new Intent(Intent.ActionMain) { Component = launcher }.AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask), true);
            };
        });

        /// <summary>Taps a button, toolbar item, tab, tappable label/span/frame/layout or list row, found by its text.</summary>
        public void Tap(string text) => Act(() =>
        {
            var screen = Look();
            var nodes = screen.Nodes.Where(n => n.Tap != null);
            if (!nodes.Any(n => Matches(n, text, false)) && screen.Nodes.Any(n => n.TryTap != null && n.TryTap(text)))
                return null;
            var node = Find(nodes, text, "tappable element");
            if (node.Element is VisualElement v && !v.IsEnabled || node.Element is MenuItem m && !m.IsEnabled || node.Element is Cell c && !c.IsEnabled)
                throw new InvalidOperationException($"\"{text}\" is disabled");
            return node.Tap;
        });

        /// <summary>Types into an entry, editor or search bar found by placeholder, x:Name, AutomationId or the label before it.</summary>
        public void Type(string field, string text) => Act(() =>
        {
            var input = Field<InputView>(field, "text field");
            if (!input.IsEnabled || input.IsReadOnly)
                throw new InvalidOperationException($"\"{field}\" cannot be edited");
            text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            return () => input.Text = text;
        });

        /// <summary>Presses the keyboard's done/search key in a field (Completed).</summary>
        public void Done(string field) => Act(() =>
        {
            var input = Field<InputView>(field, "text field");
            return () =>
            {
                if (input is Entry e) e.SendCompleted();
                else if (input is Editor d) d.SendCompleted();
                else if (input is SearchBar s) s.OnSearchButtonPressed();
            };
        });

        public void Toggle(string name) => Act(() =>
        {
            var s = Field<Switch>(name, "switch");
            return () => s.IsToggled = !s.IsToggled;
        });

        public void Pick(string picker, string item) => Act(() =>
        {
            var p = Field<Picker>(picker, "picker");
            var items = p.Items.ToList();
            int i = items.FindIndex(x => string.Equals(x?.Trim(), item.Trim(), StringComparison.OrdinalIgnoreCase));
            i = i >= 0 ? i : items.FindIndex(x => x?.IndexOf(item.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (i < 0)
                throw new InvalidOperationException($"\"{picker}\" has no item \"{item}\"");
            return () => { p.SelectedIndex = i; CloseDialog(p); };
        });

        public void SetDate(string name, DateTime date) => Act(() =>
        {
            var d = Field<DatePicker>(name, "date picker");
            return () => { d.Date = date.Date; CloseDialog(d); };
        });

        public void SetTime(string name, TimeSpan time) => Act(() =>
        {
            var t = Field<TimePicker>(name, "time picker");
            return () => { t.Time = time; CloseDialog(t); };
        });

        /// <summary>Moves a slider's thumb to a value (within its range).</summary>
        public void Slide(string name, double value) => Act(() =>
        {
            var s = Field<Slider>(name, "slider");
            return () => s.Value = value;
        });

        /// <summary>Presses a button of the open alert or action sheet.</summary>
        public void Answer(string button) => Act(() =>
        {
            var d = dialogs.LastOrDefault() ?? throw new InvalidOperationException("No alert is open");
            var b = d.Buttons.FirstOrDefault(x => string.Equals(x.Trim(), button.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? d.Buttons.FirstOrDefault(x => x.IndexOf(button.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new InvalidOperationException($"The alert has no button \"{button}\"");
            return () =>
            {
                dialogs.Remove(d);
                d.Answer(b);
            };
        });

        /// <summary>The hardware back button: closes an alert, else goes to the activity (and so to the pages).</summary>
        public void Back() => Act(() =>
        {
            var d = dialogs.LastOrDefault();
            if (d != null)
                return () =>
                {
                    dialogs.Remove(d);
                    d.Answer(null);
                };
            var top = IsForeground ? Top : throw new InvalidOperationException("The app is not on the screen");
            if (PickerDialog is View picker)
                return () => CloseDialog(picker);
            return top.OnBackPressed;
        });

        /// <summary>Swipes the carousel on the screen to its next (or previous) item.</summary>
        public void Swipe(bool next = true) => Act(() =>
        {
            var c = Look().Nodes.Select(n => n.Element).OfType<CarouselView>().FirstOrDefault() ?? throw new InvalidOperationException("No carousel on the screen");
            var count = c.ItemsSource?.Cast<object>().Count() ?? 0;
            return () => c.Position = Math.Max(0, Math.Min(count - 1, c.Position + (next ? 1 : -1)));
        });

        /// <summary>Fills in and submits the form of the web page on the screen.</summary>
        public void Submit(IDictionary<string, string> fields) => Act(() =>
        {
            var web = Look().WebViews.Select(w => (View: w, State: Web(w))).FirstOrDefault(w => w.State.Html != null && WebPage.Form(w.State.Html) != null);
            if (web.View == null)
                throw new InvalidOperationException("No web form on the screen");
            var form = WebPage.Form(web.State.Html).Value;
            var values = form.Fields.ToDictionary(f => f.Name, f => f.Value);
            foreach (var f in fields)
                values[values.ContainsKey(f.Key) ? f.Key : throw new InvalidOperationException($"The form has no field \"{f.Key}\"")] = f.Value;
            var target = new Uri(new Uri(web.State.Address), form.Action ?? "");
            var post = string.Equals(form.Method, "post", StringComparison.OrdinalIgnoreCase);
            var body = new System.Net.Http.FormUrlEncodedContent(values);
            if (!post)
                target = new UriBuilder(target) { Query = body.ReadAsStringAsync().Result }.Uri;
            return () => Load(web.View, target.ToString(), post ? body : null);
        });

        /// <summary>Opens a link from outside the app (browser, mail): an ACTION_VIEW intent to the activity whose filter matches.</summary>
        public void OpenLink(string uri) => Act(() => () =>
            Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask), true));

        /// <summary>
        /// An FCM message: "title" and "body" make its notification part, the rest its data. As FCM does,
        /// a message with a notification part is shown by the system while the app is not in the
        /// foreground; otherwise the app's messaging service gets it, on a background thread.
        /// </summary>
        public void Push(IDictionary<string, string> fields) => Act(() =>
        {
            fields.TryGetValue("title", out var title);
            fields.TryGetValue("body", out var body);
            var data = fields.Where(p => p.Key != "title" && p.Key != "body").ToDictionary(p => p.Key, p => p.Value);
            var message = new RemoteMessage(data, title != null || body != null ? new RemoteMessage.Notification(title, body) : null);
            if (message.GetNotification() != null && !(IsForeground && Top.State == Activity.Stage.Resumed))
                return () => SystemNotification(message);
            return () => Service<FirebaseMessagingService>(MessagingEvent, s => s.OnMessageReceived(message));
        });

        /// <summary>FCM hands the app a new registration token.</summary>
        public void NewToken(string token) => Act(() => () =>
        {
            Token = token;
            Service<FirebaseMessagingService>(MessagingEvent, s => s.OnNewToken(token));
            Service<FirebaseInstanceIdService>(InstanceIdEvent, s => s.OnTokenRefresh());
        });

        /// <summary>Taps notification number n (0: the newest), which sends its content intent.</summary>
        public void TapNotification(int number = 0) => Act(() =>
        {
            var n = Notification(number);
            return () =>
            {
                if (n.AutoCancel)
                    Cancel(n.Id);
                Fire(n.Tap);
            };
        });

        /// <summary>Presses an action button of notification number n (0: the newest).</summary>
        public void PressNotificationButton(int number, string button) => Act(() =>
        {
            var n = Notification(number);
            var i = n.Buttons.ToList().FindIndex(b => string.Equals(b, button.Trim(), StringComparison.OrdinalIgnoreCase));
            i = i >= 0 ? i : n.Buttons.ToList().FindIndex(b => b.IndexOf(button.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (i < 0)
                throw new InvalidOperationException($"Notification {n.Number} has no button \"{button}\"");
            return () => Fire(n.ButtonIntents[i]);
        });

        /// <summary>The home button: the app goes to the background.</summary>
        public void Sleep() => Act(() => ToBackground);

        /// <summary>Back to the app from the recent apps.</summary>
        public void Resume() => Act(() => ToForeground);

        /// <summary>Lets time pass (timers fire) for the given span, then until idle.</summary>
        public void Wait(TimeSpan time) => Act(() => () => Pump(time, () => false));

        /// <summary>Runs the main looper until the condition holds; false if it did not within the timeout (default MaxWait).</summary>
        public bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            Enter();
            try { return Pump(timeout ?? MaxWait, condition); }
            finally { Leave(); }
        }

        /// <summary>Runs the main looper until the app is idle.</summary>
        public void Idle() => Act(() => null);

        /// <summary>The page shown with any open alert, then what the last step brought.</summary>
        public string Screen => Render(false);

        // ---- typed commands ------------------------------------------------------------------------

        public const string Help = @"tap <text> [#n: the n-th with that text] | type <field> = <text> | done <field> | toggle <switch> | pick <picker> = <item>
date <picker> = yyyy-MM-dd | time <picker> = HH:mm | slide <slider> = <value> | answer <button> | back | swipe [back]
submit [name=value ...] | link <uri> | push [title=..] [body=..] [key=value ...] | token <token>
notification [n] | press <n> <button> | launch | sleep | resume | wait <seconds> | screen | quit";

        /// <summary>Runs one typed command and returns what the screen shows after it.</summary>
        public string Do(string line)
        {
            var m = Regex.Match(line.Trim(), @"^(\S+)\s*(.*)$");
            var verb = m.Groups[1].Value.ToLowerInvariant();
            var rest = m.Groups[2].Value.Trim();
            string Left() => rest.Contains('=') ? rest.Substring(0, rest.IndexOf('=')).Trim() : throw new FormatException($"Use: {verb} <name> = <value>");
            string Right() => rest.Substring(rest.IndexOf('=') + 1).Trim();
            switch (verb)
            {
                case "tap": Tap(rest); break;
                case "type": Type(Left(), Right()); break;
                case "done": Done(rest); break;
                case "toggle": Toggle(rest); break;
                case "pick": Pick(Left(), Right()); break;
                case "date": SetDate(Left(), DateTime.ParseExact(Right(), "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case "slide": Slide(Left(), double.Parse(Right(), CultureInfo.InvariantCulture)); break;
                case "time": SetTime(Left(), TimeSpan.ParseExact(Right(), @"h\:mm", CultureInfo.InvariantCulture)); break;
                case "answer": Answer(rest); break;
                case "back": Back(); break;
                case "swipe": Swipe(rest != "back"); break;
                case "submit": Submit(Pairs(rest)); break;
                case "link": OpenLink(rest); break;
                case "push": Push(Pairs(rest)); break;
                case "token": NewToken(rest); break;
                case "notification": TapNotification(rest.Length == 0 ? 0 : int.Parse(rest)); break;
                case "press": PressNotificationButton(int.Parse(rest.Split(' ')[0]), rest.Substring(rest.IndexOf(' ') + 1)); break;
                case "launch": Launch(); break;
                case "sleep": Sleep(); break;
                case "resume": Resume(); break;
                case "wait": Wait(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                case "screen": return Render(true);
                case "help": return Help;
                default: throw new FormatException($"Unknown command \"{verb}\"; {Help}");
            }
            return Screen;
        }

        /// <summary>Reads commands line by line (blank lines and # comments skipped) until "quit", printing the screen after each.</summary>
        public void RunConsole(TextReader input, TextWriter output)
        {
            output.WriteLine(Screen);
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                output.WriteLine("> " + line.Trim());
                try { output.WriteLine(Do(line)); }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException)
                {
                    output.WriteLine("! " + e.Message);
                }
            }
        }

        static Dictionary<string, string> Pairs(string text) =>
            Regex.Matches(text, @"([^\s=]+)=(?:""([^""]*)""|(\S*))").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);

        // ---- pumping -------------------------------------------------------------------------------

        void Enter()
        {
            if (depth++ > 0)
                return;
            saved = SynchronizationContext.Current;
            Looper.ThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Looper);
        }

        void Leave()
        {
            if (--depth == 0)
                SynchronizationContext.SetSynchronizationContext(saved);
        }

        /// <summary>One step: run what is already queued, find what the step acts on (errors go to the caller), act, then wait until idle.</summary>
        void Act(Func<Action> find)
        {
            Enter();
            try
            {
                mark = events.Count;
                for (int i = 0; i < 1000 && Looper.Next(TimeSpan.Zero) is Action work; i++)
                    Run(work);
                stepOperations = Looper.Operations;
                Run(find());
                Looper.Touch();
                Pump(MaxWait, null);
            }
            finally { Leave(); }
        }

        /// <summary>Runs app code on the main thread; an exception it throws crashes the app, as on Android.</summary>
        void Run(Action action)
        {
            looked = false;
            try
            {
                action?.Invoke();
                Sync();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException t && t.InnerException != null)
                    e = t.InnerException;
                var at = new StackTrace(e).GetFrames().Select(f => f.GetMethod()).FirstOrDefault(f => f?.DeclaringType != null);
                var (type, method) = (at?.DeclaringType, at?.Name);
                if (type?.Name.StartsWith("<") == true)
                    (type, method) = (type.DeclaringType, type.Name.Substring(1, type.Name.IndexOf('>') - 1));
                Log.Error("AndroidRuntime", "FATAL EXCEPTION: main " + e);
                Crashes.Add(e);
                Event($"crash: {e.GetType().Name}: {e.Message}" + (type == null ? "" : $" (at {type.FullName}.{method})"));
                Kill();
            }
        }

        bool Pump(TimeSpan max, Func<bool> until)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var idle = IsIdle();
                if (until != null ? until() : idle)
                    return true;
                if (watch.Elapsed >= max)
                    return false;
                var work = Looper.Next(Looper.Ticker.Running ? TimeSpan.Zero : TimeSpan.FromMilliseconds(10));
                if (work != null)
                    Run(work);
                if (Looper.Ticker.Running)
                    Run(Looper.Ticker.Frame);
            }
        }

        bool IsIdle()
        {
            stepOperations = Math.Min(stepOperations, Looper.Operations);
            if (Looper.HasWork || Looper.Ticker.Running || Looper.Quiet < QuietTime || HttpWatch.InFlight > 0)
                return false;
            if (Looper.Operations > stepOperations && dialogs.Count == 0)
                return false;
            if (looked)
                return true;
            looked = true;
            return !LoadWebViews();
        }

        internal void Event(string text, List<string> list = null, string item = null)
        {
            lock (events)
            {
                events.Add(text);
                list?.Add(item);
            }
        }

        // ---- activities ----------------------------------------------------------------------------

        internal void StartActivity(Intent intent, Activity from)
        {
            if (from == null && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            var copy = new Intent(intent);
            Looper.Post(_ => Start(copy, false), null);
        }

        internal void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Looper.Post(_ => { if (task.Contains(activity)) Destroy(activity, true); }, null);
        }

        internal void FinishAll() => Looper.Post(_ =>
        {
            if (task.Count == 0)
                return;
            Clear();
            Event("app closed");
        }, null);

        void Clear()
        {
            while (task.Count > 0)
                Destroy(Top, false);
        }

        /// <summary>The process is gone: no lifecycle calls, nothing left queued.</summary>
        internal void Kill()
        {
            foreach (var a in task)
                a.State = Activity.Stage.Destroyed;
            task.Clear();
            Looper.Clear();
            dialogs.Clear();
            foreground = false;
            CurrentActivity = null;
            Detach(formsHost);
            Event("app closed");
        }

        internal void DefaultBack(Activity activity)
        {
            if (activity == task.FirstOrDefault() && activities[activity.GetType()].MainLauncher && Build.VERSION.SdkInt >= BuildVersionCodes.S)
                ToBackground();
            else
                Finish(activity);
        }

        internal void ToBackground()
        {
            if (!IsForeground)
                return;
            Hide(Top);
            foreground = false;
        }

        void ToForeground()
        {
            if (IsForeground || task.Count == 0)
                return;
            foreground = true;
            Show(Top);
        }

        /// <summary>Android's launch rules: explicit or resolved target, ClearTask, ClearTop, SingleTop and the launch modes.</summary>
        void Start(Intent intent, bool outside)
        {
            var type = intent.Component;
            if (type != null && !activities.ContainsKey(type))
                throw new ActivityNotFoundException($"Unable to find explicit activity class {type.FullName}; have you declared this activity in your AndroidManifest.xml?");
            type = type ?? activities.Keys.FirstOrDefault(t => (!outside || activities[t].exported != false) && Filters(t).Any(f => f.Matches(intent, true)));
            if (type == null)
            {
                Elsewhere(intent);
                return;
            }
            var mode = activities[type].LaunchMode;
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || mode == Android.Content.PM.LaunchMode.SingleTop;
            var single = mode >= Android.Content.PM.LaunchMode.SingleTask;
            if (intent.Flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask))
                Clear();
            var old = task.LastOrDefault(a => a.GetType() == type);
            if (old != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || single))
            {
                while (Top != old)
                    Destroy(Top, false);
                if (!singleTop && !single)
                    Destroy(old, false);
            }
            if (old != null && old == Top && (singleTop || single))
            {
                if (old.State == Activity.Stage.Resumed)
                    old.Go(Activity.Stage.Paused);
                old.OnNewIntent(intent);
                foreground = true;
                Show(old);
                return;
            }
            var previous = IsForeground ? Top : null;
            if (previous?.State == Activity.Stage.Resumed)
                previous.Go(Activity.Stage.Paused);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.AttachBaseContext(new DeviceContext(this, configuration));
            activity.Intent = intent;
            task.Add(activity);
            foreground = true;
            if (TracksActivity)
                CurrentActivity = activity;
            activity.OnCreate(null);
            activity.State = Activity.Stage.Created;
            if (activity.IsFinishing)
                return;
            Show(activity);
            if (previous != null && task.Contains(previous))
            {
                Hide(previous);
                if (activities[previous.GetType()].NoHistory)
                    Destroy(previous, false);
            }
        }

        void Show(Activity a)
        {
            if (a.State == Activity.Stage.Stopped)
                a.OnRestart();
            if (a.State == Activity.Stage.Stopped || a.State == Activity.Stage.Created)
                a.Go(Activity.Stage.Started);
            if (a.State != Activity.Stage.Resumed)
                a.Go(Activity.Stage.Resumed);
            if (TracksActivity)
                CurrentActivity = a;
        }

        void Hide(Activity a)
        {
            if (a.State == Activity.Stage.Resumed)
                a.Go(Activity.Stage.Paused);
            if (a.State == Activity.Stage.Paused || a.State == Activity.Stage.Started)
                a.Go(Activity.Stage.Stopped);
        }

        void Destroy(Activity a, bool showNext)
        {
            var wasTop = a == Top && IsForeground;
            if (a.State == Activity.Stage.Resumed)
                a.Go(Activity.Stage.Paused);
            task.Remove(a);
            if (wasTop && showNext && Top != null)
                Show(Top);
            Hide(a);
            a.IsFinishing = true;
            a.Go(Activity.Stage.Destroyed);
            if (CurrentActivity == a)
                CurrentActivity = null;
            if (task.Count == 0)
                foreground = false;
            if (task.Count == 0 && showNext)
                Event("app closed");
        }

        IEnumerable<IntentFilterAttribute> Filters(Type t) => t.GetCustomAttributes<IntentFilterAttribute>();

        /// <summary>Intents no app activity takes go to the phone's own apps: the dialler, the browser, mail, maps.</summary>
        void Elsewhere(Intent intent)
        {
            var data = intent.Data ?? throw new ActivityNotFoundException("No Activity found to handle " + intent);
            if (intent.Action == Intent.ActionDial || intent.Action == Intent.ActionCall || data.Scheme == "tel")
                Event("dialled: " + data.SchemeSpecificPart, Dialled, data.SchemeSpecificPart);
            else
                Event("opened: " + data, Opened, data.ToString());
        }

        // ---- broadcasts, services, notifications ----------------------------------------------------

        /// <summary>From Android 8 implicit broadcasts no longer reach receivers declared in the manifest: only explicit ones do.</summary>
        internal void SendBroadcast(Intent intent)
        {
            var copy = new Intent(intent);
            Looper.Post(_ =>
            {
                if (copy.Component == null)
                    Log.Warn("BroadcastQueue", "Background execution not allowed: receiving " + copy);
                foreach (var r in receivers.Where(r => r == copy.Component))
                    ((BroadcastReceiver)Activator.CreateInstance(r)).OnReceive(App, new Intent(copy));
            }, null);
        }

        /// <summary>Sends a pending intent's intents as its app.</summary>
        internal void Send(PendingIntent pending)
        {
            foreach (var i in pending.Intents.Select(i => new Intent(i)))
                Looper.Post(_ =>
                {
                    if (pending.Broadcast)
                        SendBroadcast(i);
                    else
                        Start(i.AddFlags(ActivityFlags.NewTask), false);
                }, null);
        }

        void Fire(PendingIntent pending)
        {
            try { pending?.Send(); }
            catch (PendingIntent.CanceledException) { Log.Warn("NotificationService", "Sending PendingIntent failed: canceled"); }
        }

        /// <summary>Runs a service callback on a background thread, as FCM does, while the main looper keeps running.</summary>
        void Service<T>(string action, Action<T> call) where T : Service
        {
            foreach (var type in services.Where(t => typeof(T).IsAssignableFrom(t) && Filters(t).Any(f => f.Actions.Contains(action))))
            {
                var service = (T)Activator.CreateInstance(type);
                service.AttachBaseContext(App.BaseContext);
                Exception error = null;
                var worker = new Thread(() => { try { call(service); } catch (Exception e) { error = e; } }) { IsBackground = true };
                worker.Start();
                Pump(MaxWait, () => !worker.IsAlive);
                if (error != null)
                    throw error;
            }
        }

        /// <summary>What FCM does with a notification message while the app is in the background.</summary>
        void SystemNotification(RemoteMessage message)
        {
            var launcher = activities.First(p => p.Value.MainLauncher);
            var intent = new Intent(Intent.ActionMain) { Component = launcher.Key }.AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.ClearTop);
            foreach (var p in message.Data)
                intent.PutExtra(p.Key, p.Value);
            var channel = installed.GetCustomAttributes<MetaDataAttribute>().FirstOrDefault(m => m.Name == "com.google.firebase.messaging.default_notification_channel_id")?.Value;
            if (channel == null || NotificationManager.GetNotificationChannel(channel) == null)
                NotificationManager.CreateNotificationChannel(new NotificationChannel(channel = "fcm_fallback_notification_channel", "Miscellaneous", NotificationImportance.Default));
            var n = new Notification { Title = message.GetNotification().Title ?? launcher.Value.Label, Text = message.GetNotification().Body, Channel = channel, Flags = NotificationFlags.AutoCancel };
            n.ContentIntent = PendingIntent.Get(false, ++systemIds, new[] { intent }, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
            NotificationManager.Notify(-systemIds, n);
        }

        internal void Post(int id, Notification n)
        {
            lock (events)
            {
                var old = shade.FindIndex(p => p.Id == id);
                var posted = new PostedNotification(old >= 0 ? shade[old].Number : ++numbers, id, n);
                if (old >= 0)
                    shade[old] = posted;
                else
                    shade.Add(posted);
                Event("notification " + posted);
            }
        }

        internal void Cancel(int? id)
        {
            lock (events)
                shade.RemoveAll(p => id == null || p.Id == id);
        }

        PostedNotification Notification(int number)
        {
            lock (events)
                return (number == 0 ? shade.LastOrDefault() : shade.FirstOrDefault(p => p.Number == number))
                    ?? throw new InvalidOperationException(number == 0 ? "No notification is shown" : $"No notification {number}");
        }

        // ---- Xamarin.Forms ---------------------------------------------------------------------------

        internal void InitForms()
        {
            if (forms != null)
                return;
            Device.PlatformServices = forms = new PlatformServices(this);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(Looper.Ticker);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            if (subscribed)
                return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) => Current.dialogs.Add(new Dialog
            {
                Text = $"alert \"{a.Title}\": {a.Message}",
                Buttons = new[] { a.Cancel, a.Accept }.Where(b => b != null).ToArray(),
                Answer = b => a.SetResult(b != null && b == a.Accept),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) => Current.dialogs.Add(new Dialog
            {
                Text = $"actions \"{a.Title}\":",
                Buttons = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(),
                Answer = b => a.SetResult(b),
            }));
        }

        internal void Attach(Application application, Activity host)
        {
            app = application;
            formsHost = host;
            shown = new List<Page>();
        }

        internal void Detach(Activity host)
        {
            if (host == null || host != formsHost)
                return;
            app = null;
            formsHost = null;
            shown = new List<Page>();
            dialogs.Clear();
        }

        Page Root => app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;

        /// <summary>
        /// Does the renderers' part after each piece of work: marks pages platform-enabled (so alerts
        /// reach the phone) and raises Disappearing/Appearing for pages that left or joined the screen.
        /// </summary>
        void Sync()
        {
            if (app == null)
                return;
            Collect(app.MainPage, null);
            foreach (var p in app.MainPage?.Navigation.ModalStack ?? new Page[0])
                Collect(p, null);
            var live = new List<Page>();
            Collect(Root, live);
            var gone = shown.Where(p => !live.Contains(p)).Reverse().ToList();
            var added = live.Where(p => !shown.Contains(p)).ToList();
            shown = live;
            foreach (var p in gone)
                ((IPageController)p).SendDisappearing();
            foreach (var p in added)
            {
                foreach (var picker in p.Descendants().OfType<View>().Where(v => v is Picker || v is DatePicker || v is TimePicker))
                {
                    picker.FocusChangeRequested -= OnPickerFocus;
                    picker.FocusChangeRequested += OnPickerFocus;
                }
                ((IPageController)p).SendAppearing();
            }
            // A page that appears may push or pop another (a modal from Appearing): that one appears too.
            if (gone.Count + added.Count > 0)
                Sync();
        }

        /// <summary>A picker's Focus opens its dialog and Unfocus closes it, as the renderers do.</summary>
        void OnPickerFocus(object sender, VisualElement.FocusRequestArgs e)
        {
            var picker = (View)sender;
            pickerDialog = e.Focus ? picker : pickerDialog == picker ? null : pickerDialog;
            ((IVisualElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        /// <summary>The open picker dialog, if it belongs to the page shown.</summary>
        View PickerDialog => pickerDialog != null && Showing && Chain().Last().Descendants().Contains(pickerDialog) ? pickerDialog : null;

        /// <summary>The dialog's OK or Cancel: the picker loses its focus.</summary>
        static void CloseDialog(View picker)
        {
            if (picker.IsFocused)
                picker.Unfocus();
        }

        static void Collect(Page p, List<Page> live)
        {
            if (p == null)
                return;
            if (!p.IsPlatformEnabled)
                p.IsPlatformEnabled = true;
            live?.Add(p);
            IEnumerable<Page> children = p is FlyoutPage f ? new[] { f.Flyout, f.Detail }
                : p is NavigationPage n ? n.Navigation.NavigationStack
                : p is TabbedPage t ? t.Children : new Page[0];
            foreach (var c in children)
                Collect(c, live != null && (p is FlyoutPage || c == (p as NavigationPage)?.CurrentPage || c == (p as TabbedPage)?.CurrentPage) ? live : null);
        }

        /// <summary>The pages from the root to the one shown (a presented flyout shows its menu page).</summary>
        internal List<Page> Chain()
        {
            var chain = new List<Page>();
            for (var p = Root; p != null; )
            {
                chain.Add(p);
                p = p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail)
                    : p is NavigationPage n ? n.CurrentPage
                    : (p as TabbedPage)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>Android closes a presented flyout (MasterDetailPage too) first; otherwise the top page chain handles back.</summary>
        internal bool SendBackButtonPressed()
        {
            if (Chain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented) is FlyoutPage flyout)
                return !(flyout.IsPresented = false);
            return Root?.SendBackButtonPressed() ?? false;
        }

        // ---- the screen ------------------------------------------------------------------------------

        bool Showing => app != null && IsForeground && Top == formsHost;

        TextScreen Look() => Showing ? new TextScreen(Chain()) : throw new InvalidOperationException("No page is on the screen");

        T Field<T>(string name, string what) where T : Element
        {
            if (dialogs.Count > 0)
                throw new InvalidOperationException("An alert is open: answer it first");
            if (PickerDialog is T open && new[] { open.StyleId, open.AutomationId, (open as Picker)?.Title }.Any(k => string.Equals(k?.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase)))
                return open;
            return (T)Find(Look().Nodes.Where(n => n.Element is T), name, what).Element;
        }

        static bool Matches(TextScreen.Node n, string text, bool partly) => n.Keys.Any(k => k != null && partly
            ? k.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0
            : k != null && string.Equals(k.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The element whose text matches exactly (else partly), the innermost first, then in screen order;
        /// "text #n" is the n-th of the elements whose text is exactly that, in screen order.
        /// </summary>
        TextScreen.Node Find(IEnumerable<TextScreen.Node> nodes, string text, string what)
        {
            if (dialogs.Count > 0)
                throw new InvalidOperationException("An alert is open: answer it first");
            var list = nodes.ToList();
            var nth = Regex.Match(text, @"^(.*\S)\s+#(\d+)$");
            if (nth.Success)
                return list.Where(n => Matches(n, nth.Groups[1].Value, false)).Skip(int.Parse(nth.Groups[2].Value) - 1).FirstOrDefault()
                    ?? throw new InvalidOperationException($"No {what} \"{text}\" on the screen");
            return list.Where(n => Matches(n, text, false)).OrderByDescending(n => n.Depth).FirstOrDefault()
                ?? list.Where(n => Matches(n, text, true)).OrderByDescending(n => n.Depth).FirstOrDefault()
                ?? throw new InvalidOperationException($"No {what} \"{text}\" on the screen");
        }

        string Render(bool full)
        {
            Enter();
            try
            {
                var text = new StringBuilder();
                if (Showing)
                    text.Append(new TextScreen(Chain()).Text);
                else
                    text.AppendLine(task.Count == 0 ? "== home screen (app not running)" : !IsForeground ? "== home screen (app in background)" : "== " + Top.GetType().Name);
                foreach (var d in dialogs)
                    text.AppendLine(d.Text + string.Concat(d.Buttons.Select(b => $" [{b}]")));
                if (PickerDialog is View picker)
                    text.AppendLine($"dialog {picker.StyleId ?? picker.AutomationId ?? (picker as Picker)?.Title}: "
                        + (picker is DatePicker d ? $"date {d.Date:yyyy-MM-dd}" : picker is TimePicker t ? $"time {t.Time:hh\\:mm}" : "pick one of " + string.Join(" | ", ((Picker)picker).Items)));
                lock (events)
                {
                    if (full)
                        foreach (var n in shade)
                            text.AppendLine("shade: notification " + n);
                    foreach (var e in events.Skip(mark))
                        text.AppendLine(e);
                }
                return text.ToString().TrimEnd();
            }
            finally { Leave(); }
        }

        // ---- web views -------------------------------------------------------------------------------

        internal sealed class WebState
        {
            public string Source, Address, Html;
        }

        static readonly System.Net.Http.HttpClient browser = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebState> webs = new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebState>();

        internal WebState Web(WebView w) => webs.GetOrCreateValue(w);

        /// <summary>Starts loading web views on the screen whose Source changed; true if one did.</summary>
        bool LoadWebViews()
        {
            var started = false;
            foreach (var w in Showing ? Look().WebViews : new List<WebView>())
            {
                var st = Web(w);
                var source = w.Source is UrlWebViewSource u ? u.Url : (w.Source as HtmlWebViewSource)?.Html;
                if (source == st.Source)
                    continue;
                st.Source = source;
                started = true;
                if (w.Source is HtmlWebViewSource h)
                    (st.Address, st.Html) = (h.BaseUrl ?? "about:blank", h.Html);
                else if (!string.IsNullOrEmpty(source))
                    Load(w, source, null);
            }
            return started;
        }

        /// <summary>
        /// Loads a page as Android's WebView would (Navigating for each address, redirects included, then
        /// Navigated). Only pages on this machine (loopback) are fetched; others are shown by address only.
        /// </summary>
        async void Load(WebView w, string url, System.Net.Http.HttpContent form)
        {
            var st = Web(w);
            var source = new UrlWebViewSource { Url = url };
            var result = WebNavigationResult.Failure;
            for (int hops = 0; hops < 10; hops++)
            {
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                w.SendNavigating(args);
                if (args.Cancel)
                    return;
                (st.Address, st.Html) = (url, null);
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsLoopback || !uri.Scheme.StartsWith("http"))
                    break;
                try
                {
                    var request = new System.Net.Http.HttpRequestMessage(form == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post, uri) { Content = form };
                    var response = await browser.SendAsync(request);
                    if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                    {
                        (url, form) = (new Uri(uri, response.Headers.Location).ToString(), null);
                        continue;
                    }
                    st.Html = await response.Content.ReadAsStringAsync();
                    result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                }
                catch (System.Net.Http.HttpRequestException) { }
                break;
            }
            w.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }

        sealed class Dialog
        {
            public string Text;
            public string[] Buttons;
            public Action<string> Answer;
        }
    }

    /// <summary>A notification in the phone's shade, numbered by the phone in posting order.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int number, int id, Notification n)
        {
            Number = number; Id = id; Title = n.Title; Text = n.Text; Channel = n.Channel; Group = n.Group;
            Buttons = n.Actions.Select(a => a.Title).ToList();
            ButtonIntents = n.Actions.Select(a => a.Intent).ToList();
            Tap = n.ContentIntent;
            AutoCancel = n.Flags.HasFlag(NotificationFlags.AutoCancel);
        }

        public int Number { get; }
        public int Id { get; }
        public string Title { get; }
        public string Text { get; }
        public string Channel { get; }
        public string Group { get; }
        public IReadOnlyList<string> Buttons { get; }
        internal IReadOnlyList<PendingIntent> ButtonIntents { get; }
        internal PendingIntent Tap { get; }
        internal bool AutoCancel { get; }

        public override string ToString() => $"{Number}: {Title}: {Text}" + string.Concat(Buttons.Select(b => $" [{b}]"));
    }

    /// <summary>The phone's own context (ContextImpl): resources, system services, starting activities and broadcasts.</summary>
    sealed class DeviceContext : Context
    {
        readonly Phone phone;
        readonly Resources resources;

        public DeviceContext(Phone phone, Configuration configuration)
        {
            this.phone = phone;
            resources = new Resources(new Configuration(configuration));
        }

        public override Resources Resources => resources;
        public override Context ApplicationContext => phone.App;
        public override string PackageName => phone.PackageName;

        public override Java.Lang.Object GetSystemService(string name) => name == NotificationService ? phone.NotificationManager : null;
        public override void StartActivity(Intent intent) => phone.StartActivity(intent, null);
        public override void SendBroadcast(Intent intent) => phone.SendBroadcast(intent);
        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => new DeviceContext(phone, overrideConfiguration);
    }
}
