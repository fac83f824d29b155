/*
 * Tests the Android head through a simulated phone. It covers FCM data messages turned into
 * notifications and their buttons, a new FCM token registered with the notification hub, links
 * opened from outside the app, and the app's language. Push builds the message's data fields from
 * key-value pairs plus an optional body, and the body decides whether anything is shown. Street
 * parkings are started and read through helpers imported from the street parking tests. The
 * Settings statics carry the user, the ticket and whatever a link left behind between steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using WindowsAzure.Messaging;
using Xunit;
using static Talsalia.Tests.StreetParking.StreetParkingJobsTests;

namespace Talsalia.Tests.Droid
{
    /// <summary>
    /// The Android head's jobs (L1, L3, A7, L5): push messages as FCM delivers them, a new FCM
    /// token, links opened from outside the app, and the user's language.
    /// </summary>
    public class AndroidHeadTests
    {
        static void Push(AppSession app, string body, params (string Key, string Value)[] data)
        {
            // ToDictionary throws on a repeated key. A non-null body overwrites any "body" pair
            // given in data.
            var fields = data.ToDictionary(d => d.Key, d => d.Value);
            if (body != null)
                fields["body"] = body;
            app.Phone.Push(fields);
        }

        [Fact]
        public void L1_AMessageIsShownOnTheAppsChannelAndItsTapOpensTheApp()
        {
            using var app = new AppSession();
            app.SignInDriver();
            app.Launch();

            Push(app, "Your parking has started.");
            // Single also checks that one message posts exactly one notification.
            var shown = app.Phone.Notifications.Single();
            Assert.Equal(("talsalia_notification_channel", TalsaliaResources.TalsaliaPushMessageHeaderText), (shown.Channel, shown.Title));
            // The phone is put to sleep so that the tap has to bring the app back to the
            // foreground. The tapped notification is then removed.
            app.Phone.Sleep();
            app.Phone.TapNotification();

            Assert.True(app.Phone.IsForeground);
            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Empty(app.Phone.Notifications);
        }

        [Fact]
        public void L1_AMessageWithoutABodyPostsNothing()
        {
            using var app = new AppSession();
            app.SignInDriver();
            app.Launch();

            // One message has a title but no body, and the other only a category. Neither one
            // posts a notification.
            app.Phone.Push(new Dictionary<string, string> { ["title"] = "Talsalia", ["category"] = "charging_started" });
            Push(app, null, ("category", "charging_started"));

            Assert.Empty(app.Phone.Notifications);
        }

        [Fact]
        public void L1_AReminderGetsItsButtonsAndGroupAndEachNotificationsButtonActsOnItsOwn()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            // Both reminders carry this street parking's id, which ties their buttons and group to
            // that parking.
            var id = Start(ticket).ToString();
            app.Launch();
            Push(app, "Your parking ends in 30 minutes.", ("category", PushNotificationEvents.STREET_PARKING_TO_STOP_REMINDER), ("streetParkingId", id));
            Push(app, "Your parking ends in 15 minutes.", ("category", PushNotificationEvents.STREET_PARKING_TO_STOP_REMINDER), ("streetParkingId", id));
            var second = app.Phone.Notifications.Last();
            // The later reminder offers postponing by 15, 30, 45 or 60 minutes, and its group name
            // ends with the parking id.
            Assert.Equal(new[] { 15, 30, 45, 60 }.Select(m => string.Format(TalsaliaResources.PostponeStreetParkingReminderCommandtext, m)), second.Buttons);
            Assert.Equal("net.talsalia.androidclient.STREET_" + id, second.Group);

            // Pressing 45 on the later reminder removes only that notification. It also moves the
            // server's next reminder about 45 minutes ahead, and the 44-45 range allows for the
            // time the test itself takes.
            app.Phone.PressNotificationButton(second.Number, "45");

            Assert.Equal("Your parking ends in 30 minutes.", app.Phone.Notifications.Single().Text);
            Assert.InRange((StreetParkings(ticket).Single().OngoingNotificationDate.Value - System.DateTime.Now).TotalMinutes, 44, 45);
        }

        [Fact]
        public void L1_AStoppedEventRefreshesTheMapAndOffersARestart()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            var id = Start(ticket);
            app.Launch();
            Assert.Contains("[Tap here to see your street parking", app.Screen);
            // The parking is ended on the server before the stopped event arrives, so the refresh
            // that the event triggers finds nothing ongoing.
            Task.Run(() => new StreetParkingService().EndParkingAsync(ticket, id)).Wait();

            Push(app, "Your street parking has stopped.", ("category", PushNotificationEvents.STREET_PARKING_STOPPED_AUTOMATICALLY), ("streetParkingId", id.ToString()));

            Assert.DoesNotContain("[Tap here to see your street parking", app.Screen);
            // The stopped notification has exactly one button, which restarts the street parking.
            Assert.Equal(new[] { TalsaliaResources.RestartStreetParkingCommandText }, app.Phone.Notifications.Single().Buttons);
        }

        [Fact]
        public void L3_ANewTokenRegistersTheSignedInUsersDeviceWithTheHub()
        {
            using var app = new AppSession();
            app.SignInDriver();
            app.Launch();

            app.Phone.NewToken("fcm-token-2");

            // Registration happens in the background, so the test waits for it. Every registration
            // with the new handle must be tagged with the signed-in user's id and nothing else.
            Assert.True(app.Phone.WaitUntil(() => NotificationHub.Registrations.Any(r => r.PNSHandle == "fcm-token-2")));
            Assert.All(NotificationHub.Registrations.Where(r => r.PNSHandle == "fcm-token-2"), r => Assert.Equal(new[] { "userId:" + Settings.UserId }, r.Tags));
        }

        [Fact]
        public void L3_SignedOutANewTokenIsOnlyLogged()
        {
            using var app = new AppSession();
            app.Launch();

            app.Phone.NewToken("fcm-token-2");

            // With nobody signed in, nothing reaches the hub and the token is only written to the
            // log.
            Assert.Empty(NotificationHub.Registrations);
            Assert.Contains(app.Phone.Logcat, l => l.Contains("User is not signed in."));
        }

        [Fact]
        public void A7_ALinkOpensTheAppAndAcceptsTheGuestReservationThenTheCompanyInvitation()
        {
            using var app = new AppSession();
            app.SignInDriver();
            // The app is not launched first: opening the link starts it and accepts the guest
            // reservation.
            app.Phone.OpenLink("https://app.example/reservation?id=G-1001");
            Assert.Contains(TalsaliaResources.AcceptGuestReservationSuccessMessage, app.Screen);
            app.Phone.Answer("OK");
            app.Phone.Sleep(); // to the mail app

            // A second link, opened while the app is in the background, accepts the company
            // invitation.
            app.Phone.OpenLink("https://app.example/acceptinvitation?code=BW-JOIN-1");

            Assert.Contains(string.Format(TalsaliaResources.AcceptCompanyInvitationSuccessMessage, "Brightwater Logistics"), app.Screen);
            app.Phone.Answer("OK");
            // After both links are handled, neither value is left in Settings.
            Assert.Null(Settings.GuestReservationId);
            Assert.Null(Settings.CompanyMembershipAcceptanceCode);
        }

        [Fact]
        public void A7_ARefusedLinkShowsTheLocalizedError()
        {
            using var app = new AppSession();
            app.SignInDriver();
            app.Launch();
            app.Phone.Sleep();

            // An already used invitation code is refused. The alert shows the failure title
            // followed by the localized server error.
            app.Phone.OpenLink("https://app.example/acceptinvitation?code=BW-USED");

            Assert.Contains($"alert \"{TalsaliaResources.AcceptCompanyInvitationFailedMessage}\": {Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage("error_invitation_used")}", app.Screen);
        }

        [Fact]
        public void A7_AGuestIsAskedToRegisterFirstAndTheLinkIsKept()
        {
            using var app = new AppSession();
            Settings.ShowOnBoarding = false;
            app.Launch();
            // Skipping sign-up leaves the user as a guest.
            app.Phone.Tap("Look around first");
            app.Phone.Sleep();

            app.Phone.OpenLink("https://app.example/reservation?id=G-1001");

            Assert.Contains($"alert \"{TalsaliaResources.AcceptGuestReservationFailedMessage}\": {TalsaliaResources.PleaseRegisterFirstMessage}", app.Screen);
            // The refused link's reservation id is kept in Settings.
            Assert.Equal("G-1001", Settings.GuestReservationId);
        }

        [Fact]
        public void L5_TheUsersLanguageIsTheActivitysAndTheAppFormatsInIt()
        {
            using var app = new AppSession();
            app.SignInDriver();
            // The language is set before the launch, so the activity's locale and the app's
            // formatting follow it. The menu and zone labels are therefore tapped in Hungarian.
            Settings.UserLanguage = "hu";
            app.Launch();
            app.Phone.Tap("menu");
            app.Phone.Tap("Utcai parkolás");
            app.Phone.Tap("Zóna kiválasztása");

            Assert.Equal("hu", Xamarin.Essentials.Platform.CurrentActivity.Resources.Configuration.Locale.Language);
            Assert.Matches(@"Fizetős parkolás kezdete\r?\n\d{4}\. \d{2}\. \d{2}\. 08:00", app.Screen); // Hungarian short dates
        }
    }
}
