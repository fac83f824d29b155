/*
 * Handles the action buttons of street parking notifications. Each broadcast carries a parking id
 * and a notification id. The receiver makes sure MainActivity is running, then calls the street
 * parking service with the session ticket from Settings, to restart parking, turn on automatic
 * renewal or postpone the reminder. On success the notification is cancelled and the user sees a
 * toast, or the app gets a refresh message. Failures show a toast with the localized server error,
 * and exceptions are logged and reported to App Center Crashes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Service.Interface;
using Xamarin.Essentials;
using Xamarin.Forms;
using TalsaliaResources = Talsalia.Resource.TalsaliaResources;

namespace Talsalia.Droid
{
    /// <summary>
    /// Exported = false keeps other apps from delivering broadcasts here. Every action listed in
    /// this filter needs a matching case in the switch in OnReceive, or it is received and ignored.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] 
    { 
        "Talsalia.RESTART_STREET_PARKING", 
        "Talsalia.TURN_ON_AUTOMATIC_RESTART_STREET_PARKING", 
        "Talsalia.ACTION_TURN_ON_AUTOMATIC_RESTART_OVERNIGHT_STREET_PARKING",
        "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15",
        "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_30",
        "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_45",
        "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_60"
    })]
    public class PushNotificationButtonBroadcastReceiver : BroadcastReceiver
    {
        // Used as the log tag in every Log call below.
        public const string TAG = "PushNotificationButtonBroadcastReceiver";

        // Being async void, this returns to Android at the first await that does not complete at
        // once, and the rest of the work carries on afterwards. Each helper catches its own
        // exceptions around the service call.
        public override async void OnReceive(Context context, Intent intent)
        {
            // An intent with no action cannot be routed, so it is dropped before any extras are
            // read.
            if (intent.Action == null)
                return;

            var streetParkingIdString = intent.GetStringExtra("streetParkingId");

            // The id arrives as a string extra and must parse as a long. For example "1234" gives
            // 1234, while "", whitespace or "12a" return silently with no toast.
            if (string.IsNullOrWhiteSpace(streetParkingIdString) || !long.TryParse(streetParkingIdString, out var streetParkingId))
                return;

            // -1 marks a missing extra, so an intent whose NOTIFICATION_ID really is -1 is also
            // dropped.
            var notificationId = intent.GetIntExtra("NOTIFICATION_ID", -1);
            if (notificationId == -1)
                return;

            // Every case first brings up MainActivity, then awaits its action. An action with no
            // case does nothing.
            switch (intent.Action)
            {
                case "Talsalia.RESTART_STREET_PARKING":
                    StartMainApp(context);
                    await RestartParking(context, streetParkingId, notificationId);
                    break;
                case "Talsalia.TURN_ON_AUTOMATIC_RESTART_STREET_PARKING":
                    StartMainApp(context);
                    await TurnOnInDayAutomaticRenewal(context, streetParkingId, notificationId);
                    break;
                case "Talsalia.ACTION_TURN_ON_AUTOMATIC_RESTART_OVERNIGHT_STREET_PARKING":
                    StartMainApp(context);
                    await TurnOnOvernightAutomaticRenewal(context, streetParkingId, notificationId);
                    break;
                // The minutes come from the action name, so BY_15 passes 15 and BY_60 passes 60.
                case "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15":
                    StartMainApp(context);
                    await PostponeStreetParkingReminder(context, streetParkingId, notificationId, 15);
                    break;
                case "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_30":
                    StartMainApp(context);
                    await PostponeStreetParkingReminder(context, streetParkingId, notificationId, 30);
                    break;
                case "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_45":
                    StartMainApp(context);
                    await PostponeStreetParkingReminder(context, streetParkingId, notificationId, 45);
                    break;
                case "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_60":
                    StartMainApp(context);
                    await PostponeStreetParkingReminder(context, streetParkingId, notificationId, 60);
                    break;
            }
        }

        // Launches MainActivity only when the current activity is not a MainActivity, that is when
        // it is null or of another type. An already open MainActivity is left alone.
        private void StartMainApp(Context context)
        {
            try
            {
                var mainApp = Xamarin.Essentials.Platform.CurrentActivity as MainActivity;
                if (mainApp == null)
                {
                    var intent = new Intent(context, typeof(MainActivity));
                    // The context here is not an Activity, and Android requires NewTask to start
                    // an activity from such a context.
                    intent.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(intent);
                }
            }
            catch (Exception e)
            {
                // A failed launch is logged and reported, but OnReceive still goes on with the
                // requested action.
                Log.Error(TAG, $"Failed to start MainActivity! Ex: {e}");
                Crashes.TrackError(e);
            }
        }

        // Asks the server for automatic renewal during the day. The only difference from
        // TurnOnOvernightAutomaticRenewal is the false fourth argument to SaveRenewalAsync.
        private async Task TurnOnInDayAutomaticRenewal(Context context, long streetParkingId, int notificationId)
        {
            Log.Debug(TAG, $"Turn on in-day automatic renewal on street parking. streetParkingId: {streetParkingId}");

            // Services are looked up in the SimpleIoc default container on each call. They must be
            // registered before the broadcast arrives. These lookups sit outside the try, so a
            // failure here is not handled by the catch below.
            var service = SimpleIoc.Default.GetInstance<IStreetParkingService>();
            var toastService = SimpleIoc.Default.GetInstance<IToastService>();

            try
            {
                var result = await service.SaveRenewalAsync(Settings.SessionTicket, streetParkingId, true, false);
                if (result.IsSuccessful)
                {
                    Log.Debug(TAG, "Successfully saved street parking in-day automatic renewal.");

                    // The notification is cancelled only on success, so after a failure its
                    // buttons stay available to try again. If the system service is not a
                    // NotificationManager, the cancel is skipped.
                    if (context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
                        notificationManager.Cancel(notificationId);

                    toastService.Show(TalsaliaResources.SuccessfullySavedStreetParkingAutomaticRenewalInDay);
                }
                else
                {
                    Log.Error(TAG, $"Failed to save in-day automatic renewal for a street parking. ErrorCode: {result.ErrorCode}");
                    // The toast joins the generic failure text with the localized message for the
                    // server's ErrorCode.
                    toastService.Show($"{TalsaliaResources.FailedToSaveStreetParkingAutomaticRenewal} {ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)}");
                }
            }
            catch (Exception e)
            {
                // An exception carries no server error code, so only the generic failure text is
                // shown.
                toastService.Show(TalsaliaResources.FailedToSaveStreetParkingAutomaticRenewal);
                Log.Error(TAG, $"Failed to save in-day automatic renewal for a street parking! Ex: {e}");
                Crashes.TrackError(e);
            }
        }

        private async Task TurnOnOvernightAutomaticRenewal(Context context, long streetParkingId, int notificationId)
        {
            Log.Debug(TAG, $"Turn on overnight automatic renewal on street parking. streetParkingId: {streetParkingId}");

            var service = SimpleIoc.Default.GetInstance<IStreetParkingService>();
            var toastService = SimpleIoc.Default.GetInstance<IToastService>();

            try
            {
                // Same flow as the in-day method, but the fourth argument is true.
                var result = await service.SaveRenewalAsync(Settings.SessionTicket, streetParkingId, true, true);
                if (result.IsSuccessful)
                {
                    Log.Debug(TAG, "Successfully saved street parking overnight automatic renewal.");

                    if (context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
                        notificationManager.Cancel(notificationId);

                    toastService.Show(TalsaliaResources.SuccessfullySavedStreetParkingAutomaticRenewalOvernight);
                }
                else
                {
                    Log.Error(TAG, $"Failed to save overnight automatic renewal for a street parking. ErrorCode: {result.ErrorCode}");
                    toastService.Show($"{TalsaliaResources.FailedToSaveStreetParkingAutomaticRenewal} {ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)}");
                }
            }
            catch (Exception e)
            {
                toastService.Show(TalsaliaResources.FailedToSaveStreetParkingAutomaticRenewal);
                Log.Error(TAG, $"Failed to save overnight automatic renewal for a street parking! Ex: {e}");
                Crashes.TrackError(e);
            }
        }

        // Restarts the parking on the server. On success it refreshes the app's view of current
        // processes instead of showing a toast.
        private async Task RestartParking(Context context, long streetParkingId, int notificationId)
        {
            Log.Debug(TAG, $"Restarting street parking. streetParkingId: {streetParkingId}");
            var service = SimpleIoc.Default.GetInstance<IStreetParkingService>();
            var toastService = SimpleIoc.Default.GetInstance<IToastService>();

            try
            {
                var result = await service.RestartParkingAsync(Settings.SessionTicket, streetParkingId);
                if (result.IsSuccessful)
                {
                    Log.Debug(TAG, "Street parking was successfully restarted.");

                    if (context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
                        notificationManager.Cancel(notificationId);

                    // Subscribers registered in MessagingCenter for RefreshCurrentProcessesMessage
                    // under the "RefreshCurrentProcesses" key receive this. It is the only
                    // feedback on success.
                    MessagingCenter.Send(new RefreshCurrentProcessesMessage(), "RefreshCurrentProcesses");
                }
                else
                {
                    Log.Error(TAG, $"Street parking could not be restarted. ErrorCode: {result.ErrorCode}");
                    // The restart failure toast is built the same way as the renewal ones: generic
                    // text followed by the localized server error.
                    toastService.Show($"{TalsaliaResources.StreetParkingRestartFailedMessage} {ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)}");
                }
            }
            catch (Exception e)
            {
                toastService.Show(TalsaliaResources.StreetParkingRestartFailedMessage);
                Log.Error(TAG, $"Street parking could not be restarted! Ex: {e}");
                Crashes.TrackError(e);
            }
        }

        // The server works out the new reminder time from postponeByMinutes and returns it as
        // NewNotificationDate.
        private async Task PostponeStreetParkingReminder(Context context, long streetParkingId, int notificationId, int postponeByMinutes)
        {
            Log.Debug(TAG, $"Postpone street parking reminder. streetParkingId: {streetParkingId}, minutes: {postponeByMinutes}");
            var service = SimpleIoc.Default.GetInstance<IStreetParkingService>();
            var toastService = SimpleIoc.Default.GetInstance<IToastService>();

            try
            {
                var result = await service.PostponeNotificationAsync(Settings.SessionTicket, streetParkingId, postponeByMinutes);
                if (result.IsSuccessful)
                {
                    // Logs the new time as the culture's short date followed by 24-hour hours and
                    // minutes.
                    Log.Debug(TAG, $"New reminder successfully set for {result.NewNotificationDate:d} {result.NewNotificationDate:HH:mm}!");

                    if (context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
                        notificationManager.Cancel(notificationId);

                    // string.Format puts NewNotificationDate into the resource's format
                    // placeholder, so the toast shows the server's new time.
                    toastService.Show(string.Format(TalsaliaResources.SuccessfullyPostponedStreetParkingNotification, result.NewNotificationDate));
                }
                else
                {
                    Log.Error(TAG, $"Street parking reminder could not be postponed! ErrorCode: {result.ErrorCode}");
                    toastService.Show($"{TalsaliaResources.StreetParkingPostponeNotificationFailedMessage} {ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)}");
                }
            }
            catch (Exception e)
            {
                // As in the other helpers, an exception gives only the generic postpone failure
                // text, and the notification stays in place.
                toastService.Show(TalsaliaResources.StreetParkingPostponeNotificationFailedMessage);
                Log.Error(TAG, $"Street parking reminder could not be postponed! Ex: {e}");
                Crashes.TrackError(e);
            }
        }
    }
}
