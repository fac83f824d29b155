/*
 * Runs the pass jobs end to end. Each test creates a signed-in driver with Driver, sets up passes
 * or gate openings straight through the service clients, then launches the app and taps through
 * it, checking the screen and reading the server back with Bookings. Driver writes UserId and
 * SessionTicket into the static Settings, which Buy, Bookings and every Run call read, so Driver
 * must run first in each test and the tests share that state. Run lets these synchronous facts
 * call the asynchronous clients.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using TalsaliaServer;
using Xunit;
using PassIcon = Talsalia.Service.Dto.PassIcon;
using PaymentMode = Talsalia.Service.Dto.PaymentMode;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.Tests.Passes
{
    /// <summary>
    /// Pass jobs (E1-E5): buy a pass at a lot, its details, the gate with a pass, the ongoing and
    /// the finished pass parking. The driver (car ABC123, a card) is signed in; passes are bought
    /// beforehand through the app's client where the purchase is not the job.
    /// </summary>
    public class PassJobsTests
    {
        [Fact]
        public void E2_APassBoughtAtTheLotProfileShowsInMyBookings()
        {
            // Launch returns the session, so the app starts right after sign-up here.
            using var app = Driver().Launch();
            // A whole day two days ahead, so the validity dates can be compared exactly.
            var start = DateTime.Today.AddDays(2);

            app.Phone.Tap("Pin Central Garage");
            // The first "Buy pass" is on the lot profile; the second, after choosing the offer and
            // the date, asks for the purchase.
            app.Phone.Tap("Buy pass");
            app.Phone.Tap("30-DAY");
            app.Phone.Tap("Change");
            app.Phone.SetDate("Valid from", start);
            app.Phone.Tap("Buy pass");
            Assert.Contains("Price: 30,300 Ft", app.Screen);
            // The restriction text is built with the app's own format string, so the check does
            // not depend on its wording.
            Assert.Contains(string.Format(TalsaliaResources.PassPurchaseRestrictionTimeText, 7, 19), app.Screen);
            app.Phone.Answer("BUY");
            Assert.Contains(TalsaliaResources.PaymentSuccessfulMesssageText, app.Screen);
            app.Phone.Answer("OK");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            var pass = Assert.Single(Bookings().Passes);
            // A 30-day pass starting on day 2 should be valid until day 32; comparing as a tuple
            // checks both dates in one assertion.
            Assert.Equal((start, start.AddDays(30)), (pass.ValidFrom, pass.ValidTo.Value));
            GoTo(app, "My passes");
            Assert.Contains("- Central Garage | Main Street 10, Alderford | Pass", app.Screen);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("4000 0000 0000 0002")] // declines: an earlier pass became debt
        public void E2_WithoutACardOrWithDebtThePurchaseLeadsToThePaymentSettings(string card)
        {
            // With a null card Driver adds no card; otherwise it adds the card given.
            using var app = Driver(card: card);
            if (card != null)
                Buy(701);
            app.Launch();

            app.Phone.Tap("Pin Central Garage");
            app.Phone.Tap("Buy pass");
            app.Phone.Tap("Buy pass");
            app.Phone.Answer("BUY");
            // The app asks for a card when there is none, and asks to pay off the debt when there
            // is debt.
            Assert.Contains(card == null ? TalsaliaResources.WouldYouLikeToAddANewBankCardText : TalsaliaResources.WouldYouLikeToPayOutYourDebtText, app.Screen);
            app.Phone.Answer("YES");

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            // The settings page shows no debt in the first case, and 2,600 Ft from the earlier
            // purchase in the second.
            Assert.Contains(card == null ? "debt:\n0 Ft" : "debt:\n2,600 Ft", app.Screen);
            // The purchase through the app adds no pass in either case; the only pass is the one
            // bought before launch.
            Assert.Equal(card == null ? 0 : 1, Bookings().Passes.Count);
        }

        [Fact]
        public void E2_ACompanyMemberHasTheCompanyPayAndThePassOffersItsSupport()
        {
            using var app = Driver();
            // The invitation is accepted before launch, so the app knows of the membership from
            // the start.
            Run(() => new CompanyService().AcceptInvitationAsync(Settings.SessionTicket, "BW-JOIN-1"));
            app.Launch();

            app.Phone.Tap("Pin Old Town Residents Garage");
            app.Phone.Toggle("PAID BY BRIGHTWATER LOGISTICS");
            app.Phone.Tap("Buy pass");
            app.Phone.Tap("Buy pass");
            // The confirmation names the company as the one bearing the cost.
            Assert.Contains(string.Format(TalsaliaResources.BuyPassConfirmationCostBearerCompany, "Brightwater Logistics"), app.Screen);
            app.Phone.Answer("BUY");
            app.Phone.Answer("OK");
            // The server records the company on the pass.
            Assert.Equal("Brightwater Logistics", Bookings().Passes.Single().Company.Name);

            OpenPass(app, "Old Town Residents Garage");
            // The pass details show the company's support contacts; tapping the email opens a
            // mailto URI and tapping the number dials it.
            app.Phone.Tap("parking@brightwater.example");
            app.Phone.Tap("+15550100123");

            Assert.Equal("mailto:parking@brightwater.example", app.Phone.Opened.Single());
            Assert.Equal("+15550100123", app.Phone.Dialled.Single());
        }

        [Fact]
        public void E1_APinnedPassShowsOnTheMapWithItsIconAndOpensTheGateFromThere()
        {
            using var app = Driver();
            // The tests open offer 701 as the Central Garage pass.
            Buy(701);
            app.Launch();

            OpenPass(app, "Central Garage");
            app.Phone.Toggle("Show on map");
            // Choosing the icon while pinning is what the server stores as the pass's
            // IconFileName.
            app.Phone.Tap("Work");
            app.Phone.Tap("Directions");
            Assert.StartsWith("geo:47.1002,19.5004", app.Phone.Opened.Single());
            Assert.Equal(PassIcon.Work, Assert.Single(Run(() => new PassService().GetPinnedPassesAsync(Settings.SessionTicket))).IconFileName);

            GoTo(app, "Parking lots");
            // A pinned pass adds an open-gate entry to the parking lot list.
            app.Phone.Tap("Central Garage Open gate");
            Assert.Contains("== PassOpenGatePage", app.Screen);
            Assert.Contains("[IN-1]", app.Screen);

            OpenPass(app, "Central Garage");
            Assert.Contains("switch Show on map: on", app.Screen);
            app.Phone.Toggle("Show on map");
            // Switching "Show on map" off unpins the pass on the server.
            Assert.Empty(Run(() => new PassService().GetPinnedPassesAsync(Settings.SessionTicket)));
        }

        [Fact]
        public void E3_TheGateOpensForThePassWithTheChosenCarAndAPassParkingStarts()
        {
            using var app = Driver();
            var cars = Run(() => new ProfileService().GetProfileCarsAsync(Settings.SessionTicket));
            cars.Cars.Add(new CarDto { LicensePlate = "XYZ789", LicensePlateCountry = "H" });
            // Saving with the current car id keeps ABC123 current while adding XYZ789 as a second
            // car.
            Run(() => new ProfileService().SaveProfileCarsAsync(Settings.SessionTicket, new ProfileCarsSaveRequestDto { CurrentCarId = cars.CurrentCarId, Cars = cars.Cars }));
            Buy(701);
            app.Launch();

            OpenPass(app, "Central Garage");
            // The car picked here is the one the gate opening uses, not the current car.
            app.Phone.Pick("License plate", "XYZ789");
            app.Phone.Tap("Open gate");
            app.Phone.Tap("IN-1");
            Assert.Contains("== PositionInfoPage", app.Screen);
            Assert.Contains("A01", app.Screen);
            app.Phone.Tap("Close");

            Assert.Contains("# Ongoing", app.Screen);
            var parking = Assert.Single(Bookings().Reservations);
            // The parking is for XYZ789, started and not yet ended.
            Assert.Equal(("XYZ789", true, false), (parking.LicensePlate, parking.Start.HasValue, parking.End.HasValue));
        }

        [Fact]
        public void E3_AnAsynchronousGateWaitsForTheDriverInAndOut()
        {
            using var app = Driver(s => s.AsyncGateSeconds = 1);
            // The tests open offer 703 as the Riverside pass, whose GATE-A is asynchronous.
            Buy(703);
            app.Launch();

            OpenPass(app, "Riverside Park & Ride");
            app.Phone.Tap("Open gate");
            app.Phone.Tap("GATE-A");
            Assert.Contains("== WaitingToDriveThroughGatePage", app.Screen);
            // The wait succeeds only once the server reports the drive-in.
            Assert.True(app.Phone.WaitUntil(() => app.Screen.Contains("== PositionInfoPage")), app.Screen);
            app.Phone.Tap("Close");

            app.Phone.Tap("Parking with pass");
            app.Phone.Tap("Finish parking");
            app.Phone.Tap("GATE-A");
            Assert.Contains(TalsaliaResources.AsyncStopDriveOutLabelText, app.Screen);
            // The exit is also asynchronous, so the details page comes only after the server ends
            // the parking.
            Assert.True(app.Phone.WaitUntil(() => app.Screen.Contains("== PassBookingDetailsPage")), app.Screen);
            Assert.NotNull(Bookings().Reservations.Single().End);
        }

        [Fact]
        public void E3_APassNotValidYetIsRefusedAtTheGateAndOffersACall()
        {
            using var app = Driver();
            // The pass starts tomorrow, so today's gate opening is refused.
            Buy(701, DateTime.Today.AddDays(1));
            app.Launch();

            OpenPass(app, "Central Garage");
            app.Phone.Tap("Open gate");
            app.Phone.Tap("IN-1");
            Assert.Contains(ServerErrorMessages.GetLocalizedMessage("error_pass_not_valid"), app.Screen);
            // The error dialog offers a call, which dials the customer service number from
            // Settings.
            app.Phone.Answer(TalsaliaResources.HelpOptionCallAsButtonText);

            Assert.Equal(Settings.CustomerServicePhoneNumber, app.Phone.Dialled.Single());
            // The refused opening leaves no reservation.
            Assert.Empty(Bookings().Reservations);
        }

        [Fact]
        public void E4_OngoingPassParkingLetsTheDriverWalkOutAndFinishesAtTheExitGate()
        {
            using var app = Driver();
            var pass = Buy(701);
            // Opening the entry gate through the client starts the pass parking before the app is
            // launched.
            Run(() => new PassService().OpenGateAsync(Settings.SessionTicket, pass, null, "IN-1"));
            app.Launch();

            GoTo(app, "My passes");
            app.Phone.Tap("Parking with pass");
            Assert.Contains("== PassOngoingParkingPage", app.Screen);
            Assert.Contains("ABC123", app.Screen);
            app.Phone.Tap("How can we help?");
            Assert.Contains("== HelpOptionsPage", app.Screen);
            app.Phone.Back();
            app.Phone.Tap("Leave on foot");
            app.Phone.Tap("OUT-1");
            Assert.Contains("== PassOngoingParkingPage", app.Screen);
            // Leaving on foot through an exit gate keeps the parking going; End is still null.
            Assert.Null(Bookings().Reservations.Single().End);

            app.Phone.Tap("Finish parking");
            // When finishing, only exit gates are offered, so the entry gate is absent.
            Assert.DoesNotContain("[IN-1]", app.Screen);
            app.Phone.Tap("OUT-1");
            Assert.Contains("== PassBookingDetailsPage", app.Screen);
            // Driving out through OUT-1 is what ends the parking.
            Assert.NotNull(Bookings().Reservations.Single().End);
            app.Phone.Tap("Done");
            Assert.Contains("# History", app.Screen);
        }

        [Fact]
        public void E5_AFinishedPassParkingIsRatedAndNavigatesToTheLot()
        {
            using var app = Driver();
            var pass = Buy(701);
            // Entry then exit through the client leaves one finished pass parking; its id comes
            // from the entry.
            var parking = Run(() => new PassService().OpenGateAsync(Settings.SessionTicket, pass, null, "IN-1")).ReservationId.Value;
            Run(() => new PassService().OpenGateAsync(Settings.SessionTicket, pass, null, "OUT-1"));
            app.Launch();

            GoTo(app, "My passes");
            app.Phone.Tap("Parking with pass");
            // A finished parking that has not been rated asks for a rating.
            Assert.Contains(TalsaliaResources.PleaseRateYourParkingLabelText, app.Screen);
            app.Phone.Tap("star4");
            Assert.Contains(TalsaliaResources.YourRatingLabelText, app.Screen);
            app.Phone.Tap("Directions");

            // The tapped star reaches the server as the driver's rating.
            Assert.Equal(4, Run(() => new PassService().GetReservationDetails(Settings.SessionTicket, parking)).RatingByDriver);
            Assert.StartsWith("geo:47.1002,19.5004", app.Phone.Opened.Single());
            app.Phone.Back();
            // Back from the navigation app returns to the bookings page.
            Assert.Contains("== MyBookingsPage", app.Screen);
        }

        /// <summary>A signed-in driver with car ABC123 and the card given (none if null); not launched yet.</summary>
        static AppSession Driver(Action<ServerSettings> server = null, string card = "4111 1111 1111 1111")
        {
            // The server callback, when given, changes the server's settings for this session.
            var app = new AppSession(server: server);
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(plate: "ABC123");
            // A null card leaves the account without one, which the purchase and gate tests rely
            // on.
            if (card != null)
                app.AddCard(Settings.SessionTicket, card);
            return app;
        }

        /// <summary>
        /// PassId.Value throws when the purchase returned no pass, so a failed setup purchase stops
        /// the test here.
        /// </summary>
        static long Buy(long offer, DateTime? start = null) =>
            Run(() => new PassService().BuyPass(Settings.SessionTicket, offer, PaymentMode.BANK_CARD, start)).PassId.Value;

        static ReservationsAndPassesDto Bookings() => Run(() => new ParkingService().GetReservationsAndPassesAsync(Settings.SessionTicket));

        /// <summary>
        /// Runs the call on the thread pool and blocks for its result; GetAwaiter().GetResult()
        /// rethrows the original exception instead of an AggregateException.
        /// </summary>
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        static void GoTo(AppSession app, string menuItem)
        {
            app.Phone.Tap("menu");
            app.Phone.Tap(menuItem);
        }

        static void OpenPass(AppSession app, string lot)
        {
            GoTo(app, "My passes");
            app.Phone.Tap(lot);
            // Asserting the details page keeps later taps from landing on the wrong screen.
            Assert.Contains("== PassDetailsPage", app.Screen);
        }
    }
}
