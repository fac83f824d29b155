/*
 * Covers booking, starting, running, ending and cancelling lot reservations through the app's
 * screens, with each result checked both on screen and on the server. Driver and CompanyMember
 * write the signed-up user into Settings. Book, Details and Call then use Settings.SessionTicket
 * to make reservations through the app's clients and read them back, so every read returns the
 * server's current state. A test usually books on the server, calls OpenCurrentReservation to
 * launch and tap the map panel, then drives the pages. AlwaysOpenSeed rewrites the seed so lots
 * accept bookings at any hour.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using ServerSettings = TalsaliaServer.ServerSettings;
using TalsaliaServerHost = TalsaliaServer.TalsaliaServerHost;
using Xunit;

namespace Talsalia.Tests.Parking
{
    /// <summary>
    /// Lot parking with a reservation (D1, D2, D4, D5, D9): the app booted through MainActivity
    /// against the stand-in server, a driver with a car (ABC123) and, unless said otherwise, a card.
    /// Seed lots: 1 Central Garage (gates IN-1, OUT-1), 2 Market Square Lot (no gates),
    /// 3 Riverside Park &amp; Ride (asynchronous gate GATE-A).
    /// </summary>
    public class LotReservationTests
    {
        /// <summary>
        /// Ids of the seed lots described in the class summary.
        /// </summary>
        const long CentralGarage = 1, MarketSquare = 2, Riverside = 3;

        /// <summary>A signed-up driver, the app not yet started; the seed's lots open round the clock if asked.</summary>
        internal static AppSession Driver(string card = "4111111111111111", bool alwaysOpen = false, Action<ServerSettings> server = null)
        {
            // The server callback adjusts ServerSettings; the seed path is given only when
            // alwaysOpen is set, otherwise it stays null.
            var app = new AppSession(server: server, seed: alwaysOpen ? AlwaysOpenSeed() : null);
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(plate: "ABC123", card: card);
            return app;
        }

        internal static string AlwaysOpenSeed()
        {
            // Reads the seed.json that sits beside the server assembly and replaces every lot's
            // opening hours with a single all-day, every-day entry.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TalsaliaServerHost).Assembly.Location), "seed.json")));
            foreach (var lot in seed["lots"])
                lot["opening"] = JArray.Parse("[{\"days\":\"Mon-Sun\",\"hours\":\"00:00-24:00\"}]");
            // A fixed file name in the temp folder, so every call overwrites the same file.
            var path = Path.Combine(Path.GetTempPath(), "talsalia-seed-always-open.json");
            File.WriteAllText(path, seed.ToString());
            return path;
        }

        /// <summary>
        /// Blocks on the async client call on the thread pool and returns its result; exceptions
        /// come back unwrapped.
        /// </summary>
        internal static T Call<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>Books the lot's free position from now for an hour through the app's client.</summary>
        static long Book(long lotId)
        {
            var parking = new ParkingService();
            // A null start searches from now, and 60 is the length in minutes.
            var search = Call(() => parking.SearchPositionInAParkingLotAsync(Settings.SessionTicket, lotId, null, 60, "en"));
            // .Value throws if the server returns no reservation id, which fails the test during
            // setup.
            return Call(() => parking.ReservePositionAsync(Settings.SessionTicket, search.ParkingPositionInformation.ParkingPositionId, null, 60, null)).ReservationId.Value;
        }

        /// <summary>
        /// Fetches the reservation again on every call, so checks made before and after a UI step
        /// each see the server's state at that moment.
        /// </summary>
        static ReservationDetailsDto Details(long id) => Call(() => new ParkingService().GetReservationDetailsAsync(Settings.SessionTicket, id));

        /// <summary>Starts the app and taps the map's current-reservation panel.</summary>
        internal static void OpenCurrentReservation(AppSession app)
        {
            app.Launch();
            app.Phone.Tap("Tap here to see your parking");
        }

        static void OpenLotForAnHour(AppSession app, string lot)
        {
            app.Launch();
            // Start, then "Book for later" and "+1:00", gives a one-hour search window; tapping
            // the lot's pin opens its profile for that window.
            app.Phone.Tap("Start");
            app.Phone.Tap("Book for later");
            app.Phone.Tap("+1:00");
            app.Phone.Tap("Search");
            app.Phone.Tap("Pin " + lot);
        }

        [Fact]
        public void D1_ALotInAFixedTimeFrameShowsItsProfileAndBooksItsPositionWithAReminder()
        {
            using var app = Driver();
            OpenLotForAnHour(app, "Central Garage");
            Assert.Contains("== ParkingLotProfilePage \"Central Garage\"", app.Screen);
            Assert.Contains("A01", app.Screen);
            Assert.Contains("400 Ft", app.Screen);

            // The 30-minute reminder picked here is read back as AlertBeforeMins below.
            app.Phone.Pick("AlertMe", "30 minutes before");
            app.Phone.Tap(TalsaliaResources.BookButtonText);
            // The confirmation dialog is answered with the button text in upper case.
            app.Phone.Answer(TalsaliaResources.BookButtonText.ToUpperInvariant());
            Assert.Contains(TalsaliaResources.ReservationSuccessfulMesssageText, app.Screen);
            app.Phone.Answer("OK");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            // Single also proves that exactly one reservation was made.
            var booked = Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)).Single();
            Assert.Equal("Central Garage", booked.ParkingLotName);
            // The hour picked on the map becomes the reservation's planned length.
            Assert.Equal(60, (booked.PlannedEnd.Value - booked.PlannedStart).TotalMinutes);
            Assert.Equal(30, Details(booked.ReservationId).AlertBeforeMins);
        }

        [Fact]
        public void D1_WithoutABankCardTheRefusedBookingLeadsToThePaymentSettings()
        {
            // With no card, the server refuses the booking, the app offers to add a card, and
            // answering yes leads to the payments page without any reservation being made.
            using var app = Driver(card: null);
            OpenLotForAnHour(app, "Central Garage");

            app.Phone.Tap(TalsaliaResources.BookButtonText);
            app.Phone.Answer(TalsaliaResources.BookButtonText.ToUpperInvariant());
            Assert.Contains(TalsaliaResources.WouldYouLikeToAddANewBankCardText, app.Screen);
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            Assert.Empty(Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)));
        }

        [Fact]
        public void D2_CancellingAnUpcomingBookingTellsTheFeeFirst()
        {
            using var app = Driver();
            var id = Book(CentralGarage);
            OpenCurrentReservation(app);
            Assert.Contains("== BookingDetailsPage \"Central Garage\"", app.Screen);

            app.Phone.Tap("Cancel booking");
            Assert.Contains(TalsaliaResources.CancelBookingConfirmationText, app.Screen);
            Assert.Contains("200 Ft", app.Screen); // inside the free cancellation hour: the lot's minimum price
            // The fee is only shown at this point; the reservation is not cancelled until the
            // answer.
            Assert.Null(Details(id).CancellationDate);
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());
            Assert.Contains(TalsaliaResources.CancelReservationWasSuccessful, app.Screen);
            app.Phone.Answer("OK");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            // The fee charged on the server equals the 200 Ft shown before confirming.
            Assert.Equal(200, Details(id).TotalGrossPrice);
            Assert.NotNull(Details(id).CancellationDate);
        }

        [Fact]
        public void D2_D4_StartingABookingAtALotWithGatesOpensThePickedGateAndShowsThePosition()
        {
            using var app = Driver();
            var id = Book(CentralGarage);
            OpenCurrentReservation(app);

            app.Phone.Tap("Start parking");
            Assert.Contains("== StartParkingPickGatePage", app.Screen);
            Assert.DoesNotContain("OUT-1", app.Screen); // entry gates only
            app.Phone.Tap("IN-1");

            Assert.Contains("== PositionInfoPage", app.Screen);
            // The position page names the floor and the position that was booked.
            Assert.Contains("floor -1, at position A01", app.Screen);
            // Picking the gate is what starts the reservation on the server.
            Assert.NotNull(Details(id).Start);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            Assert.Contains("== SearchOnMapPage", app.Screen);
        }

        [Fact]
        public void D4_ABookingAtAnAsynchronousGateStartsAtOnce()
        {
            // The app waits on a gate only for open-ended and pass parking (by position or pass).
            using var app = Driver();
            // Riverside's gate is asynchronous, yet starting a booking there still goes straight
            // to the position page.
            var id = Book(Riverside);
            OpenCurrentReservation(app);

            app.Phone.Tap("Start parking");
            app.Phone.Tap("GATE-A");

            Assert.Contains("== PositionInfoPage", app.Screen);
            Assert.NotNull(Details(id).Start);
        }

        [Fact]
        public void D4_ABookingAtALotWithoutGatesStartsAtOnce()
        {
            // The always-open seed makes a booking from now fall within opening hours at any time
            // of day.
            using var app = Driver(alwaysOpen: true);
            var id = Book(MarketSquare);
            OpenCurrentReservation(app);

            // Without gates there is no gate picker, and the tap starts the parking directly.
            app.Phone.Tap("Start parking");

            Assert.Contains("== PositionInfoPage", app.Screen);
            Assert.Contains("M1", app.Screen);
            Assert.NotNull(Details(id).Start);
        }

        /// <summary>A running parking at Central Garage, its ongoing page shown.</summary>
        static long Parked(AppSession app)
        {
            // Booked and started on the server through IN-1 before launch, so the panel opens the
            // ongoing page directly.
            var id = Book(CentralGarage);
            Call(() => new ParkingService().StartParkingAsync(Settings.SessionTicket, id, "IN-1"));
            OpenCurrentReservation(app);
            Assert.Contains("== OngoingParkingPage", app.Screen);
            return id;
        }

        [Fact]
        public void D5_OngoingParkingOpensAGateNavigatesAndShowsHelp()
        {
            using var app = Driver();
            Parked(app);

            // Leaving on foot opens a gate without ending the parking, so the app comes back to
            // the ongoing page.
            app.Phone.Tap("Leave on foot");
            Assert.Contains("== OpenGatePickGatePage", app.Screen);
            app.Phone.Tap("OUT-1");
            Assert.Contains("== OngoingParkingPage", app.Screen);

            app.Phone.Tap(TalsaliaResources.NavigationLabelText);
            // Navigation opens a geo: URI with the lot's coordinates and its URL-encoded name as
            // the query.
            Assert.StartsWith("geo:47.1002,19.5004?q=Central%20Garage", app.Phone.Opened.Single());

            app.Phone.Tap(TalsaliaResources.HelpCommandText);
            Assert.Contains("== HelpPage", app.Screen);
            // Help opens at the section for ongoing booking details.
            Assert.Contains("#OngoingBookingDetails", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            app.Phone.Tap(TalsaliaResources.HelpOptionsPageTitle);
            Assert.Contains("== HelpOptionsPage", app.Screen);
        }

        [Fact]
        public void D5_ExtendingShowsTheExtraCostAndMovesThePlannedEnd()
        {
            using var app = Driver();
            var id = Parked(app);
            var plannedEnd = Details(id).PlannedEnd.Value;

            app.Phone.Tap(TalsaliaResources.ExtendParkingButtonText);
            Assert.Contains("== ExtendParkingPage", app.Screen);
            // Adding an hour shows the new figure on the page, and the confirmation states the
            // extra cost.
            app.Phone.Tap("+1:00");
            Assert.Contains("850 Ft", app.Screen);
            app.Phone.Tap(TalsaliaResources.ExtendParkingButtonText);
            Assert.Contains("costs 400 Ft more", app.Screen);
            app.Phone.Answer(TalsaliaResources.ExtendParkingButtonText);

            Assert.Contains("== OngoingParkingPage", app.Screen);
            Assert.Contains("01:5", app.Screen); // time left: nearly two hours
            // The server moves the planned end by exactly the hour added.
            Assert.Equal(plannedEnd.AddHours(1), Details(id).PlannedEnd);
        }

        [Fact]
        public void D5_D2_EndingThroughTheExitGateShowsTheFinishedBookingToRate()
        {
            using var app = Driver();
            var id = Parked(app);

            // Leaving early ends the parking through the chosen exit gate and opens the finished
            // booking for rating.
            app.Phone.Tap("Leave early");
            Assert.Contains("== EndParkingPickGatePage", app.Screen);
            app.Phone.Tap("OUT-1");
            Assert.Contains("== BookingDetailsPage", app.Screen);
            Assert.Contains(TalsaliaResources.PleaseRateYourParkingLabelText, app.Screen);
            Assert.NotNull(Details(id).End);

            // A tap on a star saves the rating on the server at once, so 4 can be read back before
            // Done.
            app.Phone.Tap("star4");
            Assert.Contains(TalsaliaResources.YourRatingLabelText, app.Screen);
            Assert.Equal(4, Details(id).RatingByDriver);
            app.Phone.Tap("Done");
            Assert.Contains("== SearchOnMapPage", app.Screen);
        }

        [Fact]
        public void D5_EndingAtALotWithoutGatesShowsTheFinishedBooking()
        {
            using var app = Driver(alwaysOpen: true);
            var id = Book(MarketSquare);
            // No gate is passed, since Market Square has none.
            Call(() => new ParkingService().StartParkingAsync(Settings.SessionTicket, id));
            OpenCurrentReservation(app);

            app.Phone.Tap("Leave early");

            Assert.Contains("== BookingDetailsPage \"Market Square Lot\"", app.Screen);
            Assert.NotNull(Details(id).End);
        }

        /// <summary>A member of Brightwater Logistics (invitation BW-JOIN-1) on the company booking page.</summary>
        static AppSession CompanyMember(string plate = "ABC123")
        {
            // Signs up with only a plate, which may be null for a driver without a car; membership
            // comes from accepting the invitation before launch.
            var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(plate: plate);
            Call(() => new CompanyService().AcceptInvitationAsync(Settings.SessionTicket, "BW-JOIN-1"));
            app.Launch();
            app.Phone.Tap("Book a company place");
            Assert.Contains("== CompanyReservationPage", app.Screen);
            return app;
        }

        [Fact]
        public void D9_ACompanyMemberBooksTheCompanyLotForACarAndATimeRange()
        {
            using var app = CompanyMember();
            Assert.Contains("Brightwater Office Garage", app.Screen);
            Assert.Contains("ABC123", app.Screen);

            // The planned departure is set a day later, which gives the one-day range checked
            // below.
            app.Phone.SetDate("Planned departure", DateTime.Today.AddDays(1));
            app.Phone.Pick("Remind me", "60 minutes before");
            app.Phone.Tap(TalsaliaResources.BookButtonText);
            // The confirmation names the lot, the car's plate and the "(H)" marker shown with
            // them.
            Assert.Contains("Brightwater Office Garage for ABC123 (H)", app.Screen);
            app.Phone.Answer(TalsaliaResources.BookButtonText.ToUpperInvariant());
            Assert.Contains(TalsaliaResources.BookingSuccessfulText, app.Screen);
            app.Phone.Answer("OK");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            var booked = Details(Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)).Single().ReservationId);
            Assert.Equal("Brightwater Office Garage", booked.ParkingLotName);
            // Company bookings are stored with the COMPANY payment mode rather than a card.
            Assert.Equal(PaymentMode.COMPANY, booked.PaymentMode);
            Assert.Equal(TimeSpan.FromDays(1), booked.PlannedEnd - booked.PlannedStart);
            Assert.Equal(60, booked.AlertBeforeMins);
        }

        [Fact]
        public void D9_ADepartureBeforeTheArrivalPullsTheArrivalAlongAndTheEmptyRangeIsRefused()
        {
            using var app = CompanyMember();

            // Setting the departure to midnight pulls the arrival to 00:00 as well; the resulting
            // empty range is refused, and no reservation is made.
            app.Phone.SetTime("DepartureTime", TimeSpan.Zero);
            Assert.Contains("time ArrivalTime: 00:00", app.Screen);
            app.Phone.Tap(TalsaliaResources.BookButtonText);
            app.Phone.Answer(TalsaliaResources.BookButtonText.ToUpperInvariant());

            Assert.Contains(TalsaliaResources.ReservationFailedMessageText, app.Screen);
            Assert.Empty(Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)));
        }

        [Fact]
        public void D9_WithoutACarBookDoesNothingAndTheAppRunsOn()
        {
            // With no car, Book does nothing: the page stays open and the server has no
            // reservation.
            using var app = CompanyMember(plate: null);

            app.Phone.Tap(TalsaliaResources.BookButtonText);

            Assert.Contains("== CompanyReservationPage", app.Screen);
            Assert.Empty(Call(() => new ParkingService().GetReservationsAsync(Settings.SessionTicket)));
        }
    }
}
