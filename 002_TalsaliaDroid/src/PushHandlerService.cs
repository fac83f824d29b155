/*
 * Receives Firebase Cloud Messaging events. A new token is sent to the notification hub when a
 * user is signed in. Each message with a non-empty notification body becomes a local notification
 * that opens MainActivity. The message's data fields travel along as intent extras, choose extra
 * action buttons by category and set the notification group from an id. They can also send a
 * RefreshCurrentProcesses message through Xamarin.Forms MessagingCenter. Action buttons are
 * broadcasts that carry the notification id and any streetParkingId. On Android 8 and later the
 * single channel is created on first use, before anything is posted.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Resource;
using System;
using System.Collections.Generic;
using Java.Util.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Talsalia.Droid.PlatformSpecificServices;

namespace Talsalia.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushHandlerService : FirebaseMessagingService
    {
        public const string TAG = "PushHandlerService";
        public static string RegistrationID { get; private set; }

        // This is the one channel every notification here is built for, and the one
        // RegisterNotificationChannel creates. Both read this field, so they stay in step.
        public static string NOTIFICATION_CHANNEL_ID = "talsalia_notification_channel";
                        
        // Same rule as TalsaliaFirebaseIIdService: the token is pushed to the hub only when
        // Settings.UserId is set, on a background task that nothing awaits.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
 
            if (!string.IsNullOrWhiteSpace(Settings.UserId))
            {
                Task.Run(() =>
                {
                    NotificationHubService.RegisterSync(Settings.UserId, token);
                });
            }
            else
            {
                Log.Info(TAG, string.Format("Couldn't upload updated token to Notification Hub. User is not signed in."));
            }
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Info(TAG, "FCM Message Received!");
                        
            // A message with no notification or no body is dropped. Its data fields (category,
            // ids, async) go on to CreateNotification as its parameters.
            if (message.GetNotification() != null && message.GetNotification().Body != null)
            {
                // message.Data is passed on as it is. The code downstream checks it for null
                // before reading keys.
                HandleNotification(message.GetNotification().Body, message.Data);
            }
        }


        private void HandleNotification(string messageText, IDictionary<string, string> parameters)
        {
            // An empty body posts nothing. The title is always the fixed push header text. The
            // category is the event code that may refresh the open screen.
            if (!string.IsNullOrEmpty(messageText))
            {
                CreateNotification(this, TalsaliaResources.TalsaliaPushMessageHeaderText, messageText, parameters);

                // The refresh check runs only after the notification has been posted, and only
                // when the data has a category entry.
                if (parameters != null && parameters.TryGetValue(PushNotificationParameters.ACTION_PARAM_CATEGORY, out var eventCode))
                {
                    // If the async key is absent, isAsync stays null and bool.TryParse fails, so
                    // the flag is false. For example, "True" or "true" gives true, while "1" or
                    // "yes" gives false.
                    parameters.TryGetValue(PushNotificationParameters.ACTION_PARAM_ASYNC, out var isAsync);
                    UpdateUIBasedOnNotification(eventCode, bool.TryParse(isAsync, out var async) && async);
                }
            }
        }
        

        // Sends RefreshCurrentProcessesMessage for event codes that start or stop a process. The
        // two open-ended parking codes send it only when the start or stop was asynchronous. The
        // other listed codes always send it. Any other code does nothing, including the reminder
        // and will-stop categories that CreateNotification handles.
        private void UpdateUIBasedOnNotification(string eventCode, bool isAsyncStartOrStop)
        {
            switch (eventCode)
            {
                case "open_ended_parking_started":
                case "open_ended_parking_stopped":
                    if (isAsyncStartOrStop)
                    {
                        Xamarin.Forms.MessagingCenter.Send(new RefreshCurrentProcessesMessage(), "RefreshCurrentProcesses");
                    }
                    break;
                case "charging_started":
                case "charging_stopped":
                case "pass_parking_started":
                case "pass_parking_stopped":
                case "instant_parking_started":
                case "instant_parking_stopped":
                case "street_parking_stopped_automatically":
                case "street_parking_started_renew":
                case "street_parking_started_later":
                case "street_parking_charging_stopped":
                    Xamarin.Forms.MessagingCenter.Send(new RefreshCurrentProcessesMessage(), "RefreshCurrentProcesses");
                    break;
            }
        }
        
        // Posts one notification. A tap reopens MainActivity, category-specific buttons are added,
        // and an id field sets the group. The id from Settings.GetNextPushNotificationId is both
        // the notification id and the request code of every PendingIntent made for this
        // notification.
        private void CreateNotification(Context context, string title, string desc, IDictionary<string, string> parameters = null)
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            if (parameters != null)
            {
                // Every data entry becomes a string extra, including category and the ids, so
                // MainActivity receives the same keys and values the push carried.
                foreach(var p in parameters)
                {
                    notificationIntent.PutExtra(p.Key, p.Value);
                }
            }

            var stackBuilder = Android.App.TaskStackBuilder.Create(context); 
            // AddParentStack puts the parent activities declared for MainActivity in the manifest
            // ahead of the intent, so Back from the opened screen follows that declared hierarchy.
            stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
            stackBuilder.AddNextIntent(notificationIntent);

            int notificationId = Settings.GetNextPushNotificationId();

            // Android 12 requires an explicit mutability flag, so Immutable is used there. Older
            // versions use OneShot, which lets the tap intent fire only once.
            PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : PendingIntentFlags.OneShot;
            // The notification id is the request code, so each notification's tap gets its own
            // PendingIntent with its own extras, and firing one leaves the others usable.
            PendingIntent pendingIntent = stackBuilder.GetPendingIntent(notificationId, flags);
                        
            // Channels exist only from Android 8. The channel is checked and created if needed
            // before each post, so on those versions the builder's channel id always refers to an
            // existing channel.
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                Android.Util.Log.Info(TAG, "Creating notification channel!");
                RegisterNotificationChannel(context);
            }

            // using var disposes the builder only at the end of the method, after Build has run
            // below.
            using var builder = CreateBuilder(context, title, desc, pendingIntent);


            if (parameters != null)
            {
                // The category is read here by the literal key "category". A category not listed
                // below gets no buttons, but the notification is still posted.
                if (parameters.ContainsKey("category"))
                {
                    switch (parameters["category"])
                    {
                        // This category also triggers a refresh in UpdateUIBasedOnNotification, so
                        // one message both adds the restart button and reloads current processes.
                        case "street_parking_stopped_automatically":
                            AddRenewStreetParkingCommand(context, builder, parameters, notificationId);
                            break;
                        case "street_parking_will_stop_automatically":
                            AddTurnOnInDayRenewalStreetParkingCommand(context, builder, parameters, notificationId);
                            break;
                        case "street_parking_will_stop_automatically_zone_operation_end":
                            AddTurnOnOvernightRenewalStreetParkingCommand(context, builder, parameters, notificationId);
                            break;
                        case "street_parking_to_stop_reminder":
                            // Adds four buttons to postpone by 15, 30, 45 and 60 minutes. Each has
                            // its own action string, so their PendingIntents stay distinct within
                            // the notification, whose id is their request code.
                            AddPostponeReminderStreetParkingCommand(context, builder, parameters, notificationId, "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15", 15);
                            AddPostponeReminderStreetParkingCommand(context, builder, parameters, notificationId, "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_30", 30);
                            AddPostponeReminderStreetParkingCommand(context, builder, parameters, notificationId, "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_45", 45);
                            AddPostponeReminderStreetParkingCommand(context, builder, parameters, notificationId, "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_60", 60);
                            break;
                    }
                }

                // The three id kinds use different prefixes, so street parking, charging and
                // reservation notifications with the same id land in separate groups. For
                // streetParkingId "42" the key is net.talsalia.androidclient.STREET_42. If the
                // data holds more than one of these ids, each SetGroup call replaces the previous
                // key. reservationId therefore wins over chargingProcessId, which wins over
                // streetParkingId.
                if (parameters.ContainsKey("streetParkingId"))
                {
                    var streetParkingId = parameters["streetParkingId"];
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.SetGroup(string?)' is unsupported on: 'android' 21.0 and later
                    // Groups are only set from Android 7, where notifications with the same group
                    // key are bundled together.
                    if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
                    {
                        builder.SetGroup($"net.talsalia.androidclient.STREET_{streetParkingId}");
                    }
#pragma warning restore CA1416 
                }

                if (parameters.ContainsKey("chargingProcessId"))
                {
                    var chargingProcessId = parameters["chargingProcessId"];
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.SetGroup(string?)' is unsupported on: 'android' 21.0 and later
                    if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
                    {
                        builder.SetGroup($"net.talsalia.androidclient.CHARGING_{chargingProcessId}");
                    }
#pragma warning restore CA1416 
                }

                if (parameters.ContainsKey("reservationId"))
                {
                    var reservationId = parameters["reservationId"];
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.SetGroup(string?)' is unsupported on: 'android' 21.0 and later
                    if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
                    {
                        builder.SetGroup($"net.talsalia.androidclient.RESERVATION_{reservationId}");
                    }
#pragma warning restore CA1416 
                }
            }


            // The built notification is disposed once Notify has been called.
            using (var notification = builder.Build())
            {
                // Assigning instead of OR-ing replaces whatever flags Build set with AutoCancel
                // alone, so a tap dismisses the notification.
                notification.Flags = NotificationFlags.AutoCancel;

                var notificationManager = NotificationManagerCompat.From(context);

                // Posting with an id that is already shown replaces that notification instead of
                // adding a second one.
                notificationManager.Notify(notificationId, notification);
            }
        }

        // Builds the common part of every notification: the default notification sound, the tap
        // intent, title, text, lights, and BigTextStyle so long text shows in full when expanded.
        // The channel id only takes effect on Android 8 and later. Both version branches below set
        // the same small and large icons, the reminder category and the accent color, so the
        // result does not depend on the version.
        private static AndroidX.Core.App.NotificationCompat.Builder CreateBuilder(Context context, string title, string desc, PendingIntent pendingIntent)
        {
            AndroidX.Core.App.NotificationCompat.Builder builder = new AndroidX.Core.App.NotificationCompat.Builder(context, NOTIFICATION_CHANNEL_ID)
                        .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                        .SetContentIntent(pendingIntent)
#pragma warning disable CS0618 // Type or member is obsolete
                        .SetContentTitle(title)
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
                        .SetContentText(desc)
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
                        .SetLights(Android.Resource.Color.HoloPurple, 1, 1)
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
                        .SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(desc));

#pragma warning disable CS0618 // Type or member is obsolete
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                builder.SetSmallIcon(Resource.Drawable.talsalia_claim_icon);
                // The large icon bitmap is decoded again from the application context's resources
                // on every call.
                builder.SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.icon));
                builder.SetCategory("reminder");
                builder.SetColor(ContextCompat.GetColor(context, Resource.Color.mdtp_accent_color));
            }
            else
            {
                builder.SetSmallIcon(Resource.Drawable.talsalia_claim_icon);
                builder.SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.icon));
                builder.SetCategory("reminder");
                builder.SetColor(ContextCompat.GetColor(context, Resource.Color.mdtp_accent_color));
            }
#pragma warning restore CS0618 // Type or member is obsolete

            return builder;
        }

        // Adds a button that broadcasts Talsalia.RESTART_STREET_PARKING with the notification id
        // and any streetParkingId. Failures are logged and reported, and the notification still
        // posts without the button.
        private void AddRenewStreetParkingCommand(Context context, AndroidX.Core.App.NotificationCompat.Builder builder, IDictionary<string, string> parameters, int notificationId)
        {
            try
            {
                var intent = new Intent();
                // NOTIFICATION_ID is an int extra equal to the id later passed to Notify for this
                // notification.
                intent.PutExtra("NOTIFICATION_ID", notificationId);
                intent.SetAction("Talsalia.RESTART_STREET_PARKING");
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Intent.SetClass(Context!, Class!)' is unsupported on: 'android' 26.0 and later
                // From Android 8, manifest-declared receivers no longer get implicit broadcasts,
                // so the intent is addressed to the receiver class. Below that it is delivered by
                // its action alone.
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                {
                    intent.SetClass(context, Java.Lang.Class.FromType(typeof(PushNotificationButtonBroadcastReceiver)));
                }
#pragma warning restore CA1416 

                // Catch "NullPointerException" here
                if (parameters != null && parameters.Keys.Contains("streetParkingId"))
                {
                    intent.PutExtra("streetParkingId", parameters["streetParkingId"]);
                }

                // Before Android 12, CancelCurrent drops any existing pending broadcast matching
                // this action and request code and makes a new one with these extras. From Android
                // 12, Immutable keeps the extras from being altered by whoever fires it.
                PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : PendingIntentFlags.CancelCurrent;
                // The notification id is the request code, so each notification's button gets
                // its own PendingIntent: on Android 12 and above, without CancelCurrent, an
                // earlier one with the same action and code would be reused with its old extras.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, notificationId, intent, flags);

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.AddAction(int, string?, PendingIntent?)' is unsupported on: 'android' 23.0 and later
                builder.AddAction(Resource.Drawable.ic_refresh_black_24dp, TalsaliaResources.RestartStreetParkingCommandText, pendingIntent);
#pragma warning restore CA1416 
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"Failed to add renew street parking command! Ex: {ex}");
                Crashes.TrackError(ex);
            }
        }

        // Has the same shape as AddRenewStreetParkingCommand, but uses the
        // TURN_ON_AUTOMATIC_RESTART_STREET_PARKING action. Its button label is the same as the
        // overnight variant's, so the receiver tells the two apart only by action. Failures are
        // logged and reported, and the notification posts without the button.
        private void AddTurnOnInDayRenewalStreetParkingCommand(Context context, AndroidX.Core.App.NotificationCompat.Builder builder, IDictionary<string, string> parameters, int notificationId)
        {
            try
            {
                var intent = new Intent();
                intent.PutExtra("NOTIFICATION_ID", notificationId);
                intent.SetAction("Talsalia.TURN_ON_AUTOMATIC_RESTART_STREET_PARKING");
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Intent.SetClass(Context!, Class!)' is unsupported on: 'android' 26.0 and later
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                {
#pragma warning restore CA1416 
                    intent.SetClass(context, Java.Lang.Class.FromType(typeof(PushNotificationButtonBroadcastReceiver)));
                }

                // Catch "NullPointerException" here
                if (parameters != null && parameters.Keys.Contains("streetParkingId"))
                {
                    intent.PutExtra("streetParkingId", parameters["streetParkingId"]);
                }
                PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : PendingIntentFlags.CancelCurrent;
                // Only one of the three single-button commands is added per notification, chosen
                // by category, so this request code does not collide with another button on the
                // same notification.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, notificationId, intent, flags);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.AddAction(int, string?, PendingIntent?)' is unsupported on: 'android' 23.0 and later
                builder.AddAction(Resource.Drawable.ic_refresh_black_24dp, TalsaliaResources.TurnOnAutoRenewalStreetParkingCommandText, pendingIntent);
#pragma warning restore CA1416 
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"Failed to turn on street parking in-day automatic renewal command! Ex: {ex}");
                Crashes.TrackError(ex);
            }
        }

        // Differs from the in-day variant only in its action string and its log text. It uses the
        // same label, icon, extras and flags.
        private void AddTurnOnOvernightRenewalStreetParkingCommand(Context context, AndroidX.Core.App.NotificationCompat.Builder builder, IDictionary<string, string> parameters, int notificationId)
        {
            try
            {
                var intent = new Intent();
                intent.PutExtra("NOTIFICATION_ID", notificationId);
                intent.SetAction("Talsalia.ACTION_TURN_ON_AUTOMATIC_RESTART_OVERNIGHT_STREET_PARKING");
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Intent.SetClass(Context!, Class!)' is unsupported on: 'android' 26.0 and later
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                {
#pragma warning restore CA1416 
                    intent.SetClass(context, Java.Lang.Class.FromType(typeof(PushNotificationButtonBroadcastReceiver)));
                }

                // Catch "NullPointerException" here
                if (parameters != null && parameters.Keys.Contains("streetParkingId"))
                {
                    intent.PutExtra("streetParkingId", parameters["streetParkingId"]);
                }
                PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : PendingIntentFlags.CancelCurrent;
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, notificationId, intent, flags);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.AddAction(int, string?, PendingIntent?)' is unsupported on: 'android' 23.0 and later
                builder.AddAction(Resource.Drawable.ic_refresh_black_24dp, TalsaliaResources.TurnOnAutoRenewalStreetParkingCommandText, pendingIntent);
#pragma warning restore CA1416 
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"Failed to turn on street parking overnight automatic renewal command! Ex: {ex}");
                Crashes.TrackError(ex);
            }
        }

        // Adds one postpone button. postponeByMinutes is used only to format the label: for 30,
        // PostponeStreetParkingReminderCommandtext is formatted with 30. The minutes are not put
        // into the intent, so only the action tells the four buttons apart.
        private void AddPostponeReminderStreetParkingCommand(Context context, AndroidX.Core.App.NotificationCompat.Builder builder, IDictionary<string, string> parameters, int notificationId, string action, int postponeByMinutes)
        {
            try
            {
                var intent = new Intent();
                intent.PutExtra("NOTIFICATION_ID", notificationId);
                intent.SetAction(action);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Intent.SetClass(Context!, Class!)' is unsupported on: 'android' 26.0 and later
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                {
#pragma warning restore CA1416 
                    intent.SetClass(context, Java.Lang.Class.FromType(typeof(PushNotificationButtonBroadcastReceiver)));
                }

                // Catch "NullPointerException" here
                if (parameters != null && parameters.Keys.Contains("streetParkingId"))
                {
                    intent.PutExtra("streetParkingId", parameters["streetParkingId"]);
                }
                PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : PendingIntentFlags.CancelCurrent;
                // All four buttons share this request code. Before Android 12, making the
                // 30-minute button with CancelCurrent does not cancel the 15-minute one, because
                // their actions differ and PendingIntent matching compares actions.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, notificationId, intent, flags);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Notification.Builder.AddAction(int, string?, PendingIntent?)' is unsupported on: 'android' 23.0 and later
                builder.AddAction(Resource.Drawable.support_ic_notification_add_alarm_white_24dp, string.Format(TalsaliaResources.PostponeStreetParkingReminderCommandtext, postponeByMinutes), pendingIntent);
#pragma warning restore CA1416 
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"Failed to add postpone street parking reminder command! Ex: {ex}");
                Crashes.TrackError(ex);
            }
        }

        // Creates the app's single channel once. It is named with the push header text in the
        // current language, has default importance, and has vibration and lights enabled. If the
        // channel already exists nothing is changed, so its name and settings stay as they were at
        // first creation. It must only run on Android 8 or later, where NotificationChannel
        // exists.
        public static void RegisterNotificationChannel(Context context)
        {
            var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

            if (notificationManager.GetNotificationChannel(NOTIFICATION_CHANNEL_ID) == null)
            {
                // create channel
                var channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID,
                        TalsaliaResources.TalsaliaPushMessageHeaderText,
                        NotificationImportance.Default);

                channel.EnableVibration(true);
                channel.EnableLights(true);

                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
