/*
 * Sends the intents that a street-parking notification's buttons send straight to
 * PushNotificationButtonBroadcastReceiver, then checks the server and the phone. Driver signs in,
 * launches on the map and pushes one notification whose id the tests pass back. Send builds the
 * explicit intent from an action name and optional extras, broadcasts it and waits for the phone
 * to go idle. Start and StreetParkings come from StreetParkingJobsTests through the static using:
 * one starts a parking through the client, the other reads the driver's parkings back in id order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Talsalia.Droid;
using Talsalia.Resource;
using Talsalia.Service;
using Xunit;
using static Talsalia.Tests.StreetParking.StreetParkingJobsTests;

namespace Talsalia.Tests.StreetParking
{
    /// <summary>
    /// H5/L2: the intents of a street-parking notification's buttons reach
    /// PushNotificationButtonBroadcastReceiver on the phone, with the street parking's id and the
    /// notification's id, as the buttons send them; the app runs on the map with one notification.
    /// </summary>
    public class NotificationButtonsTests
    {
        /// <summary>
        /// The caller owns the returned AppSession; each test disposes it with a using declaration.
        /// </summary>
        static (AppSession App, string Ticket, int NotificationId) Driver()
        {
            var app = new AppSession();
            var ticket = app.SignInDriver();
            app.Launch();
            // One pushed message gives one notification, whose id Single reads. Any other count
            // throws.
            app.Phone.Push(new Dictionary<string, string> { ["body"] = "Your street parking" });
            return (app, ticket, app.Phone.Notifications.Single().Id);
        }

        static void Send(AppSession app, string action, object streetParkingId, int? notificationId)
        {
            // The action name gets the Talsalia. prefix, and SetClass names the receiver class, so
            // only that receiver gets the intent.
            var intent = new Intent("Talsalia." + action).SetClass(app.Phone.App, Java.Lang.Class.FromType(typeof(PushNotificationButtonBroadcastReceiver)));
            // Each extra is added only when given, so a test can leave either one out. The id is
            // put as a string, which lets a non-numeric value be sent.
            if (streetParkingId != null)
                intent.PutExtra("streetParkingId", streetParkingId.ToString());
            if (notificationId != null)
                intent.PutExtra("NOTIFICATION_ID", notificationId.Value);
            app.Phone.App.SendBroadcast(intent);
            // Waits for the receiver's work to finish before the test asserts.
            app.Phone.Idle();
        }

        [Fact]
        public void Restart_StartsTheEndedParkingAgainRefreshesTheMapAndClearsTheNotification()
        {
            var (app, ticket, notification) = Driver();
            using var _ = app;
            var id = Start(ticket);
            // Ends the parking through the client first, so the button has an ended parking to
            // restart.
            Task.Run(() => new StreetParkingService().EndParkingAsync(ticket, id)).Wait();

            Send(app, "RESTART_STREET_PARKING", id, notification);

            // Last is the newest parking by id, and it must be running again.
            Assert.True(StreetParkings(ticket).Last().IsRunning);
            Assert.Contains("[Tap here to see your street parking", app.Screen);
            // The notification is cleared after the restart succeeds.
            Assert.Empty(app.Phone.Notifications);
        }

        [Fact]
        public void Renewal_InDayAndOvernightAreSavedWithTheirToasts()
        {
            var (app, ticket, notification) = Driver();
            using var _ = app;
            var id = Start(ticket);

            Send(app, "TURN_ON_AUTOMATIC_RESTART_STREET_PARKING", id, notification);
            Assert.Contains("toast: " + TalsaliaResources.SuccessfullySavedStreetParkingAutomaticRenewalInDay, app.Screen);
            // The in-day action turns renewal on without the next-day flag.
            Assert.True(StreetParkings(ticket).Single().IsAutomaticRenewal && !StreetParkings(ticket).Single().IsAutomaticRenewalNextDay);
            Assert.Empty(app.Phone.Notifications);

            // The overnight action carries an ACTION_ prefix and reuses the same parking and
            // notification id. It adds the next-day flag.
            Send(app, "ACTION_TURN_ON_AUTOMATIC_RESTART_OVERNIGHT_STREET_PARKING", id, notification);
            Assert.Contains("toast: " + TalsaliaResources.SuccessfullySavedStreetParkingAutomaticRenewalOvernight, app.Screen);
            Assert.True(StreetParkings(ticket).Single().IsAutomaticRenewalNextDay);
        }

        [Theory]
        [InlineData(15)]
        [InlineData(30)]
        [InlineData(45)]
        [InlineData(60)]
        public void Postpone_MovesTheReminderByTheButtonsMinutes(int minutes)
        {
            var (app, ticket, notification) = Driver();
            using var _ = app;
            var id = Start(ticket);
            var before = DateTime.Now;

            Send(app, "ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_" + minutes, id, notification);

            var reminder = StreetParkings(ticket).Single().OngoingNotificationDate.Value;
            // Allows one minute of slack below and none above. For 15, the reminder must fall
            // between 14 minutes after before and 15 minutes after now.
            Assert.InRange(reminder, before.AddMinutes(minutes - 1), DateTime.Now.AddMinutes(minutes));
            Assert.Contains($"toast: The reminder has been moved to {reminder:d} {reminder:HH:mm}.", app.Screen);
            Assert.Empty(app.Phone.Notifications);
        }

        [Fact]
        public void AServerRefusalShowsTheErrorAndKeepsTheNotification()
        {
            var (app, ticket, notification) = Driver();
            using var _ = app;
            var id = Start(ticket);
            // Ending the parking first makes the server refuse the postpone.
            Task.Run(() => new StreetParkingService().EndParkingAsync(ticket, id)).Wait();

            Send(app, "ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15", id, notification);

            Assert.Contains("toast: Could not postpone the reminder. This street parking has already ended.", app.Screen);
            // After a refusal the notification stays.
            Assert.Single(app.Phone.Notifications);
        }

        [Fact]
        public void AMissingOrNonNumericIdOrAMissingNotificationIdDoesNothing()
        {
            var (app, ticket, notification) = Driver();
            using var _ = app;
            var id = Start(ticket);
            var reminder = StreetParkings(ticket).Single().OngoingNotificationDate;

            // Each of these three broadcasts lacks a usable value: no parking id, a non-numeric
            // one, or no notification id.
            Send(app, "ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15", null, notification);
            Send(app, "ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15", "abc", notification);
            Send(app, "ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15", id, null);

            // None of them changed the reminder, showed a toast or removed the notification.
            Assert.Equal(reminder, StreetParkings(ticket).Single().OngoingNotificationDate);
            Assert.Empty(app.Phone.Toasts);
            Assert.Single(app.Phone.Notifications);
        }
    }
}
