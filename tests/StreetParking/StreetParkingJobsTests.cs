/*
 * Runs street parking from the map, the zone page, the ongoing page and the finished details as a
 * driver does it on the phone, and compares the result with what the server holds. StreetParkings
 * and Start call the service clients directly and block; NotificationButtonsTests imports them
 * too. StreetParkings orders by id, so the newest parking is last. StreetMap launches the app and
 * opens Street parking from the menu, so the session has to be in place before it. Guest tests
 * instead turn ShowOnBoarding off and choose Look around first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Settings;
using Talsalia.Helpers;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;

namespace Talsalia.Tests.StreetParking
{
    /// <summary>
    /// Street parking jobs (H1-H4): the zones on the map, starting in a zone, the ongoing and the
    /// finished street parking, as a driver with a car (ABC123) and a card does them on the phone.
    /// </summary>
    public class StreetParkingJobsTests
    {
        /// <summary>The driver's street parkings as the server holds them, newest last.</summary>
        internal static List<StreetParkingDetailsDto> StreetParkings(string ticket) =>
            Task.Run(() => new ParkingService().GetReservationsAndPassesAsync(ticket)).Result.StreetParkings.OrderBy(p => p.StreetParkingId).ToList();

        /// <summary>Starts street parking in a zone through the app's client, as another phone of the driver would.</summary>
        internal static long Start(string ticket, string zone = "B202", bool renew = false) =>
            Task.Run(() => new StreetParkingService().StartParkingAsync(ticket, zone, renew, false, null, PaymentMode.BANK_CARD, 30, null)).Result.StreetParkingId.Value;

        /// <summary>
        /// Launches the app itself, so any session or device position must be set before this is
        /// called.
        /// </summary>
        static AppSession StreetMap(AppSession app)
        {
            app.Launch();
            app.Phone.Tap("menu");
            app.Phone.Tap("Street parking");
            return app;
        }

        [Fact]
        public void H1_TheZonesShowOnTheMapAndOneIsPickedOnTheMapOrByItsCode()
        {
            using var app = new AppSession();
            app.SignInDriver();
            StreetMap(app);
            // The map draws zone B202 among its polygons.
            Assert.Contains("Polygon 2 B202", app.Screen);
            Assert.Contains("entry Zone code (ParkingZoneCode): A101", app.Screen); // the phone stands in A101

            app.Phone.Tap("B202"); // the polygon
            Assert.Contains("entry Zone code (ParkingZoneCode): B202", app.Screen);
            // A partial code keeps Select zone disabled, and the full code enables it.
            app.Phone.Type("Zone code", "F30");
            Assert.Contains("[Select zone] (disabled)", app.Screen);
            app.Phone.Type("Zone code", "F303");
            app.Phone.Tap("Select zone");

            // Selecting opens the profile page of the typed zone rather than the tapped polygon.
            Assert.Contains("== StreetParkingZoneProfilePage", app.Screen);
            Assert.Contains("Station Square (fixed ticket)", app.Screen);
        }

        [Fact]
        public void H1_OnAZoneBorderTheNearbyZonesAreListedAndOneIsPickedFromTheList()
        {
            using var app = new AppSession();
            // The position is written before Launch so that the app starts there.
            CrossSettings.Current.AddOrUpdateValue("DevicePosition", "47.1050,19.5000"); // on the A101/B202 border
            Settings.ShowOnBoarding = false;
            app.Launch();
            // Goes on as a guest.
            app.Phone.Tap("Look around first");
            app.Phone.Tap("menu");
            app.Phone.Tap("Street parking");
            // Carriage returns are stripped so the check holds with either line ending. On a
            // border both zones are listed and the code field starts empty.
            Assert.Contains("Zones nearby\n[A101]\n[B202]", app.Screen.Replace("\r", ""));
            Assert.Contains("entry Zone code (ParkingZoneCode): \n", app.Screen.Replace("\r", ""));

            // Picking a zone from the list fills the code, so Select zone opens that zone's
            // profile.
            app.Phone.Tap("B202");
            app.Phone.Tap("Select zone");

            Assert.Contains("Riverside", app.Screen);
        }

        [Fact]
        public void H2_StartWithRenewalAndAReminderShowsThePanelOnTheMapAndTheServerHoldsIt()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            StreetMap(app);
            app.Phone.Type("Zone code", "B202");
            app.Phone.Tap("Select zone");
            app.Phone.Toggle("Automatic renewal");
            app.Phone.Toggle("Renew on the next day");
            app.Phone.Slide("Reminder", 60); // snaps to "1 hour before"
            app.Phone.Tap("Start parking");
            // The confirmation names the zone and the car with its country, and mentions next-day
            // renewal.
            Assert.Contains("Do you want to start parking in zone B202 with ABC123 (H)?", app.Screen);
            Assert.Contains("renewed automatically on the next day", app.Screen);
            app.Phone.Answer("OK");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Contains("[Tap here to see your street parking", app.Screen);
            var parking = StreetParkings(ticket).Single();
            Assert.True(parking.IsRunning && parking.IsAutomaticRenewal && parking.IsAutomaticRenewalNextDay);
            // The one-hour reminder is stored as the start time plus 60 minutes.
            Assert.Equal(parking.Start.Value.AddMinutes(60), parking.OngoingNotificationDate);
        }

        [Fact]
        public void H2_AGuestWhoTapsStartIsAskedToRegisterFirst()
        {
            using var app = new AppSession();
            Settings.ShowOnBoarding = false;
            app.Launch();
            app.Phone.Tap("Look around first");
            app.Phone.Tap("menu");
            app.Phone.Tap("Street parking");
            // A guest can still open a zone's page; only starting the parking is refused.
            app.Phone.Tap("Select zone");

            app.Phone.Tap("Start parking");

            Assert.Contains("alert \"Login needed\": Please sign up or log in first.", app.Screen);
        }

        [Fact]
        public void H2_ChangingTheCarAsksTheZoneProfileForItsType()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            // Adds a motorcycle through the profile client, keeping the first car current and
            // copying its plate country.
            Task.Run(async () =>
            {
                var profile = new ProfileService();
                var cars = (await profile.GetProfileCarsAsync(ticket)).Cars;
                cars.Add(new CarDto { LicensePlate = "MOT123", LicensePlateCountry = cars[0].LicensePlateCountry, CarType = CarType.MOTOR });
                await profile.SaveProfileCarsAsync(ticket, new ProfileCarsSaveRequestDto { Ticket = ticket, CurrentCarId = cars[0].CarId, Cars = cars });
            }).Wait();
            StreetMap(app);
            app.Phone.Tap("Select zone"); // A101: motorcycles pay half
            Assert.Contains("450 Ft", app.Screen);

            app.Phone.Pick("License plate", "MOT123");

            // The price reloads after the zone profile is asked for the new car type, so the test
            // waits for half of 450 Ft. The screen text is passed as the failure message.
            Assert.True(app.Phone.WaitUntil(() => app.Screen.Contains("225 Ft")), app.Screen);
            Assert.Contains("Motorcycle", app.Screen);
        }

        [Fact]
        public void H2_ACustomReminderInThePastIsRefusedAndOneAheadIsKept()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            StreetMap(app);
            app.Phone.Type("Zone code", "B202");
            app.Phone.Tap("Select zone");
            app.Phone.Slide("Reminder", 100); // snaps to "Custom reminder"
            // Captured before the times are set and used to build tomorrow's date for both the
            // picker and the assert.
            var now = DateTime.Now;
            // Midnight today lies in the past, so the start is refused.
            app.Phone.SetTime("ReminderTime", TimeSpan.Zero);
            app.Phone.Tap("Start parking");
            // Confirms the start; the refusal then shows as an alert, which is dismissed next.
            app.Phone.Answer("OK");
            Assert.Contains("alert \"Could not start street parking\": The reminder time is not valid.", app.Screen);
            app.Phone.Answer("OK");
            // Tomorrow at 09:15 lies ahead and is kept as the reminder.
            app.Phone.SetDate("Reminder", now.Date.AddDays(1));
            app.Phone.SetTime("ReminderTime", new TimeSpan(9, 15, 0));
            app.Phone.Tap("Start parking");
            app.Phone.Answer("OK");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Equal(now.Date.AddDays(1).AddHours(9).AddMinutes(15), StreetParkings(ticket).Single().OngoingNotificationDate);
        }

        [Fact]
        public void H2_ACompanyMemberParksOnTheCompanysAccount()
        {
            using var app = new AppSession();
            string ticket;
            (Settings.UserId, ticket) = app.SignUp(plate: "ABC123"); // no card of their own
            // Stores the ticket as SignIn does in the settings tests, so StreetMap starts signed
            // in.
            Settings.SessionTicket = ticket;
            StreetMap(app);
            app.Phone.Tap("Select zone");
            Assert.DoesNotContain("PAID BY", app.Screen); // not a member yet
            app.Phone.Sleep(); // to the mail app with the invitation
            // Opening the invitation link and confirming it makes the driver a company member.
            app.Phone.OpenLink("https://app.example/acceptinvitation?code=BW-JOIN-1");
            app.Phone.Answer("OK");
            app.Phone.Tap("menu");
            app.Phone.Tap("Street parking");
            app.Phone.Tap("Select zone");
            // Once the driver is a member, the zone page offers the company payment switch, off by
            // default.
            Assert.Contains("switch PAID BY BRIGHTWATER LOGISTICS: off", app.Screen);

            app.Phone.Toggle("PAID BY BRIGHTWATER LOGISTICS");
            app.Phone.Tap("Start parking");
            // The confirmation says who pays.
            Assert.Contains("The cost is paid by Brightwater Logistics.", app.Screen);
            app.Phone.Answer("OK");

            // Without a card of their own, only the company's account lets it start.
            Assert.True(StreetParkings(ticket).Single().IsRunning);
        }

        [Fact]
        public void H2_WithoutABankCardTheStartOffersToAddOne()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(plate: "ABC123");
            StreetMap(app);
            app.Phone.Tap("Select zone");
            app.Phone.Tap("Start parking");
            // Confirms the start; with no card, the app offers to add one instead.
            app.Phone.Answer("OK");
            // Upper-casing makes the check ignore the offer's capitalisation.
            Assert.Contains("WOULD", app.Screen.ToUpperInvariant());

            // Accepting the offer opens the payments page.
            app.Phone.Answer("YES");

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
        }

        [Fact]
        public void H3_TheOngoingParkingShowsTimeAndPriceSavesRenewalDeletesTheReminderAndStops()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            // The parking is started through the client before Launch, so the map offers it from
            // start-up.
            Start(ticket);
            app.Launch();
            app.Phone.Tap("Tap here to see your street parking");
            Assert.Contains("== StreetParkingOngoingParkingPage", app.Screen);
            Assert.Matches("ELAPSED TIME\n00:0[01]", app.Screen.Replace("\r", "")); // the server keeps whole minutes
            Assert.Contains("92 Ft", app.Screen); // the minimum 15 minutes at 250 Ft an hour and the fee

            // Switches renewal on from the ongoing page.
            app.Phone.Toggle("Automatic renewal");
            app.Phone.Tap("Delete reminder");
            // Confirms deleting the reminder, after which its line is gone.
            app.Phone.Answer("OK");
            Assert.DoesNotContain("Reminder at", app.Screen);
            var parking = StreetParkings(ticket).Single();
            // The server holds both changes: renewal is on and there is no reminder.
            Assert.True(parking.IsAutomaticRenewal);
            Assert.Null(parking.OngoingNotificationDate);

            // Ending the parking opens its details, and the server no longer has it running.
            app.Phone.Tap("End parking");
            app.Phone.Answer("OK");

            Assert.Contains("== StreetParkingDetailsPage", app.Screen);
            Assert.False(StreetParkings(ticket).Single().IsRunning);
        }

        [Fact]
        public void H3_ARenewalSwitchOnAParkingEndedElsewhereShowsTheError()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            var id = Start(ticket);
            app.Launch();
            app.Phone.Tap("Tap here to see your street parking");
            // Ends the parking through the client while its page is open on the phone.
            Task.Run(() => new StreetParkingService().EndParkingAsync(ticket, id)).Wait();

            app.Phone.Toggle("Automatic renewal");

            // The server refuses to save the switch, and its error is shown.
            Assert.Contains("This street parking has already ended.", app.Screen);
        }

        [Fact]
        public void H4_AFinishedStreetParkingOpensItsDetailsFromMyBookings()
        {
            using var app = new AppSession();
            var ticket = app.SignInDriver();
            // Started with renewal and ended right away, so it appears as finished.
            Task.Run(() => new StreetParkingService().EndParkingAsync(ticket, Start(ticket, renew: true))).Wait();
            app.Launch();
            app.Phone.Tap("menu");
            app.Phone.Tap("My passes");
            app.Phone.Tap("B202");

            Assert.Contains("== StreetParkingDetailsPage", app.Screen);
            Assert.Contains("Riverside", app.Screen);
            // The details show the renewal setting the parking was started with.
            Assert.Contains("Automatic renewal\nEnabled", app.Screen.Replace("\r", ""));
        }
    }
}
