/*
 * Drives the app through open-ended parking (starting at a lot's profile, the ongoing page and the
 * finished booking) and checks both the screen text and what the server recorded. Driver, Call and
 * OpenCurrentReservation come from LotReservationTests; the server-side helpers Park, Only and
 * Details read the static Settings.SessionTicket, so each test calls Driver before them. Park
 * starts a parking through OpenEndedParkingService without touching the UI, which lets a test
 * begin at the ongoing page or occupy a position under another account. Asynchronous gates are
 * handled by polling the screen with Shows instead of asserting at once.
 */
using System;
using System.Linq;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;
using static Talsalia.Tests.Parking.LotReservationTests;

namespace Talsalia.Tests.Parking
{
    /// <summary>
    /// Open-ended parking (D3, D6, D7, D8): the map's default time frame is open-ended ("Park
    /// now"), so a lot pin opens the open-ended lot profile. An asynchronous gate (Riverside's
    /// GATE-A) lets the driver through after a second here.
    /// </summary>
    public class OpenEndedParkingTests
    {
        /// <summary>
        /// Server lot ids, used only by Park; OpenLot takes the lot's display name from the map pin
        /// instead.
        /// </summary>
        const long CentralGarage = 1, MarketSquare = 2, Riverside = 3;

        /// <summary>
        /// The server callback sets AsyncGateSeconds to 1, so an asynchronous gate reports the
        /// drive-through after about a second, well inside the 15 seconds Shows waits.
        /// </summary>
        static AppSession FastGateDriver(string card = "4111111111111111") => Driver(card, server: s => s.AsyncGateSeconds = 1);

        /// <summary>
        /// Single throws unless the current driver has exactly one reservation, so reading the
        /// parking also asserts that exactly one was created.
        /// </summary>
        static ReservationDto Only() => Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)).Single();

        /// <summary>
        /// Reads the server's own record of an open-ended parking, so tests can compare real price,
        /// end time and rating with what the app shows.
        /// </summary>
        static OpenEndedReservationDetailsDto Details(long id) => Call(() => new OpenEndedParkingService().GetReservationDetailsAsync(Settings.SessionTicket, id));

        /// <summary>Parks at the lot's free position through the app's client, entering by the gate given.</summary>
        static long Park(long lotId, string gate, string ticket = null)
        {
            // A null ticket means the current driver; passing another account's ticket lets a test
            // take a position out from under the driver.
            ticket ??= Settings.SessionTicket;
            var openEnded = new OpenEndedParkingService();
            // StartParkingAsync takes a position id rather than a lot id, so the lot's free
            // position is looked up first.
            var position = Call(() => openEnded.SearchPositionInAParkingLotAsync(ticket, lotId, "en")).ParkingPositionInformation.ParkingPositionId;
            // The gate may be null for a lot without gates. Paying by bank card needs the account
            // to have a card, or the start fails.
            return Call(() => openEnded.StartParkingAsync(ticket, position, null, PaymentMode.BANK_CARD, gate)).ReservationId;
        }

        static void OpenLot(AppSession app, string lot)
        {
            app.Launch();
            app.Phone.Tap("Pin " + lot);
            // The profile is asserted right away, so any later tap in a test starts from a known
            // page.
            Assert.Contains($"== OpenEndedParkingLotProfilePage \"{lot}\"", app.Screen);
        }

        /// <summary>
        /// Polls the screen for the page header for up to 15 seconds and returns false on timeout;
        /// callers pass the screen as the assertion message so a failure shows where the app
        /// stopped.
        /// </summary>
        static bool Shows(AppSession app, string page) => app.Phone.WaitUntil(() => app.Screen.Contains("== " + page), TimeSpan.FromSeconds(15));

        [Fact]
        public void D3_TheLotProfileShowsPricesServicesChargersAndTheCarAndStartsThroughTheEntryGate()
        {
            using var app = Driver();
            OpenLot(app, "Central Garage");
            // Labels and values are on separate lines of the screen text, so each check includes
            // the newline between them.
            Assert.Contains("1 hour\n400 Ft", app.Screen);
            Assert.Contains("CAR WASH", app.Screen);
            Assert.Contains("22.0 kW", app.Screen);
            Assert.Contains("picker License plate: ABC123 (H)", app.Screen);
            Assert.DoesNotContain("PAID BY", app.Screen); // no company

            app.Phone.Tap(TalsaliaResources.StartParkingButtonText);
            Assert.Contains("== StartParkingPickGatePage", app.Screen);
            // Choosing the entry gate is what starts the parking. The server should then hold the
            // parking checked below.
            app.Phone.Tap("IN-1");

            Assert.Contains("== PositionInfoPage", app.Screen);
            Assert.Contains("floor -1, at position A01", app.Screen);
            var parking = Only();
            Assert.NotNull(parking.Start);
            // An open-ended parking has a start but no planned end.
            Assert.Null(parking.PlannedEnd);
            Assert.Equal(PaymentMode.BANK_CARD, parking.PaymentMode);
        }

        [Fact]
        public void D3_D7_AtAnAsynchronousGateTheAppWaitsUntilTheServerSaysStarted()
        {
            using var app = FastGateDriver();
            OpenLot(app, "Riverside Park & Ride");

            app.Phone.Tap(TalsaliaResources.StartParkingButtonText);
            // GATE-A is asynchronous, so the app first shows the waiting page instead of the
            // position.
            app.Phone.Tap("GATE-A");
            Assert.Contains("== WaitingToDriveThroughGatePage", app.Screen);
            Assert.Contains(TalsaliaResources.AsyncStartDriveInLabelText, app.Screen);

            // Shows keeps polling until the server reports the drive-through, which takes about
            // one second with FastGateDriver.
            Assert.True(Shows(app, "PositionInfoPage"), app.Screen);
            Assert.Contains("position R01", app.Screen);
            Assert.NotNull(Only().Start);
        }

        [Fact]
        public void D3_WithoutABankCardTheStartErrorLeadsToThePaymentSettings()
        {
            using var app = Driver(card: null);
            OpenLot(app, "Central Garage");

            app.Phone.Tap(TalsaliaResources.StartParkingButtonText);
            Assert.Contains(TalsaliaResources.WouldYouLikeToAddANewBankCardText, app.Screen);
            // Dialog buttons are matched by their upper-case text.
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            // Declining at the card check must leave the server with no reservation at all.
            Assert.Empty(Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)));
        }

        [Fact]
        public void D3_APositionTakenMeanwhileIsRefusedWithTheServersReason()
        {
            using var app = Driver();
            OpenLot(app, "Central Garage");
            // A second account with its own car and card, used only to occupy the position.
            var other = app.SignUp("other@example.com", plate: "XYZ789", card: "4111111111111111").Ticket;
            Park(CentralGarage, "IN-1", other); // takes A01, the position the profile shows

            app.Phone.Tap(TalsaliaResources.StartParkingButtonText);

            // The server's error code is shown through the app's localized message for it.
            Assert.Contains(Helpers.ServerErrorMessages.GetLocalizedMessage("error_position_unavailable"), app.Screen);
            Assert.Contains($"[{TalsaliaResources.CloseButtonText.ToUpperInvariant()}]", app.Screen);
            // The refused start must not leave a reservation behind for the driver.
            Assert.Empty(Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)));
        }

        [Fact]
        public void D3_ACompanyMemberWithoutACardLetsTheCompanyPay()
        {
            using var app = Driver(card: null);
            // Joining the company makes the "PAID BY" switch appear, which a driver without a card
            // needs here.
            Call(() => new CompanyService().AcceptInvitationAsync(Settings.SessionTicket, "BW-JOIN-1"));
            OpenLot(app, "Central Garage");

            // With the company paying, starting does not ask for a bank card.
            app.Phone.Toggle("PAID BY BRIGHTWATER LOGISTICS");
            app.Phone.Tap(TalsaliaResources.StartParkingButtonText);
            app.Phone.Tap("IN-1");

            Assert.Contains("== PositionInfoPage", app.Screen);
            // The server records the company, not the bank card, as the payer.
            Assert.Equal(PaymentMode.COMPANY, Only().PaymentMode);
        }

        [Fact]
        public void D6_OngoingParkingShowsElapsedTimeAndPriceAndStopsThroughTheExitGate()
        {
            using var app = Driver();
            // The parking is started through the client, so the test begins at the ongoing page.
            var id = Park(CentralGarage, "IN-1");
            OpenCurrentReservation(app);
            Assert.Contains("== OpenEndedOngoingParkingPage", app.Screen);
            // The regex allows 00:00 or 00:01 in case a minute boundary passes between starting
            // and reading.
            Assert.Matches("Elapsed time\n00:0[01]\nEstimated price\n450 Ft", app.Screen); // the server keeps whole minutes

            app.Phone.Tap(TalsaliaResources.FinishParkingButtonText);
            // Finishing asks for confirmation first, then offers the exit gates.
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());
            Assert.Contains("== EndParkingPickGatePage", app.Screen);
            app.Phone.Tap("OUT-1");

            Assert.Contains("== OpenEndedBookingDetailsPage \"Central Garage\"", app.Screen);
            Assert.Contains("Price\n450 Ft", app.Screen);
            // The price the server stores matches the 450 Ft shown.
            Assert.Equal(450, Details(id).RealPrice);
        }

        [Fact]
        public void D6_D7_AtAnAsynchronousExitTheAppWaitsUntilTheParkingHasEnded()
        {
            using var app = FastGateDriver();
            var id = Park(Riverside, "GATE-A");
            // 1100 ms is just over the one-second gate delay, so the entry has finished before the
            // app opens the parking.
            System.Threading.Thread.Sleep(1100); // through the gate
            OpenCurrentReservation(app);

            app.Phone.Tap(TalsaliaResources.FinishParkingButtonText);
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());
            app.Phone.Tap("GATE-A");
            // At the asynchronous exit the app shows the drive-out label and waits for the server.
            Assert.Contains(TalsaliaResources.AsyncStopDriveOutLabelText, app.Screen);

            Assert.True(Shows(app, "OpenEndedBookingDetailsPage"), app.Screen);
            // The end is set only once the server has finished the parking through the gate.
            Assert.NotNull(Details(id).End);
        }

        [Fact]
        public void D8_AFinishedParkingShowsTimeAndPriceAndIsRatedOnceNavigatedToAndHelped()
        {
            using var app = Driver(alwaysOpen: true);
            // Market Square has no gates, so Park is called with a null gate.
            var id = Park(MarketSquare, null);
            OpenCurrentReservation(app);
            app.Phone.Tap(TalsaliaResources.FinishParkingButtonText);
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant()); // no gates: ended at once
            Assert.Contains("== OpenEndedBookingDetailsPage \"Market Square Lot\"", app.Screen);
            // As with the elapsed time, the total may read 00:00 or 00:01.
            Assert.Matches("Total parking time\n00:0[01]", app.Screen);
            Assert.Contains("Price\n0 Ft", app.Screen); // within the free minutes

            app.Phone.Tap("star3");
            Assert.Contains(TalsaliaResources.YourRatingLabelText, app.Screen);
            app.Phone.Tap("star5"); // a rating once given stays
            // Only the first rating reached the server; the later tap on star5 changed nothing.
            Assert.Equal(3, Details(id).RatingByDriver);

            app.Phone.Tap(TalsaliaResources.NavigationLabelText);
            // Opened records the URIs the app handed to the phone; navigation opens a geo URI with
            // the lot name URL-encoded as the query.
            Assert.StartsWith("geo:47.0985,19.4962?q=Market%20Square%20Lot", app.Phone.Opened.Single());
            app.Phone.Tap(TalsaliaResources.HelpCommandText);
            // Help opens on the booking details topic.
            Assert.Contains("#BookingDetails", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            app.Phone.Tap(TalsaliaResources.DoneButtonText);
            // Done leaves the booking and returns to the map.
            Assert.Contains("== SearchOnMapPage", app.Screen);
        }
    }
}
