/*
 * Checks the My bookings list: how the app sorts a driver's bookings, passes, chargings and street
 * parkings into its ongoing, valid-pass and history groups, the order inside the history, and
 * which page a tap on each row opens. Driver signs a user up, stores the ticket in Settings, saves
 * two cars and adds a card. The server state is then built by calling the app's service clients
 * directly inside Run. The app is launched, or the list reopened, afterwards so that it loads that
 * state. Groups turns the screen text into header-to-rows lists that the assertions and taps work
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;

namespace Talsalia.Tests.Bookings
{
    /// <summary>
    /// My bookings (I1): the list the menu's "My passes" opens, its groups and where a tap on each
    /// kind of row leads; what the driver has on the server is made through the app's own clients.
    /// </summary>
    public class MyBookingsJobsTests
    {
        [Fact]
        public void I1_TheListGroupsOneRowOfEachKindAndATapOpensItsScreen()
        {
            using var app = new AppSession(server: s => s.AsyncGateSeconds = 0);
            var ticket = Driver(app);
            app.Launch();
            OpenMyBookings(app);
            // The app was launched before any booking existed, so the list first shows its empty
            // label. The setup below changes only the server.
            Assert.Contains(TalsaliaResources.NoBookingsLabelText, app.Screen);

            Run(async () =>
            {
                var parking = new ParkingService();
                var openEnded = new OpenEndedParkingService();
                var passes = new PassService();
                // The second car's id is looked up by plate, so the open-ended parkings run with
                // XYZ789 rather than the current car.
                var car2 = (await new ProfileService().GetProfileCarsAsync(ticket)).Cars.Single(c => c.LicensePlate == "XYZ789").CarId;
                // This is a future booking at lot 3 from tomorrow 10:00 for 120 minutes. It is
                // listed among the valid passes as "10:00 | Tomorrow | 12:00".
                await Reserve(ticket, 3, DateTime.Today.AddDays(1).AddHours(10), 120);
                // One reservation at lot 1 is started and ended, giving a finished history row.
                // The next one is only started, giving an ongoing row.
                var id = await Reserve(ticket, 1, DateTime.Now, 60);
                await parking.StartParkingAsync(ticket, id, "IN-1");
                await parking.EndParkingAsync(ticket, id, "OUT-1");
                id = await Reserve(ticket, 1, DateTime.Now, 60);
                Assert.True((await parking.StartParkingAsync(ticket, id, "IN-1")).IsStarted);
                // open-ended with the second car: in and out at Riverside (its gate lets cars through at once here), then in at Central Garage
                var position = (await openEnded.SearchPositionInAParkingLotAsync(ticket, 3, "en")).ParkingPositionInformation.ParkingPositionId;
                id = (await openEnded.StartParkingAsync(ticket, position, car2, PaymentMode.BANK_CARD, "GATE-A")).ReservationId;
                await parking.EndParkingAsync(ticket, id, "GATE-A");
                position = (await openEnded.SearchPositionInAParkingLotAsync(ticket, 1, "en")).ParkingPositionInformation.ParkingPositionId;
                Assert.True((await openEnded.StartParkingAsync(ticket, position, car2, PaymentMode.BANK_CARD, "IN-1")).IsStarted);
                // Bike slot 101 is parked and stopped, while 102 is left running: one history row
                // and one ongoing row.
                var bikes = new BikeParkingService();
                await bikes.StopBikeParking(ticket, (await bikes.StartBikeParking(ticket, 4, "101", PaymentMode.BANK_CARD)).ReservationId.Value, "101");
                await bikes.StartBikeParking(ticket, 4, "102", PaymentMode.BANK_CARD);
                // The first in-and-out becomes a finished pass parking in the history. The third
                // gate opening leaves a pass parking ongoing, and the pass itself stays valid.
                var pass = (await passes.BuyPass(ticket, 705, PaymentMode.BANK_CARD)).PassId.Value;
                for (int i = 0; i < 3; i++) // in, out and in again at Old Town
                    await passes.OpenGateAsync(ticket, pass, null, "OT-1");
                // This pass is bought with yesterday's date, so it has already expired and becomes
                // the last history row.
                await passes.BuyPass(ticket, 701, PaymentMode.BANK_CARD, DateTime.Today.AddDays(-1));
                var chargers = new ChargerService();
                // Charger 901 is started and ended while 902 is left charging. Likewise B202 is
                // ended and A101 left running, so each kind yields one finished row and one
                // ongoing row.
                await chargers.EndCharging(ticket, (await chargers.StartCharging(ticket, 901, null, PaymentMode.BANK_CARD)).ChargingProcessId.Value);
                await chargers.StartCharging(ticket, 902, null, PaymentMode.BANK_CARD);
                var street = new StreetParkingService();
                await street.EndParkingAsync(ticket, (await street.StartParkingAsync(ticket, "B202", false, false, null, PaymentMode.BANK_CARD, null, null)).StreetParkingId.Value);
                await street.StartParkingAsync(ticket, "A101", false, false, null, PaymentMode.BANK_CARD, null, null);
            });
            // Moving to another page and back to My bookings makes the list load again, now with
            // everything made above.
            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.LotParkingCommandText);
            OpenMyBookings(app);

            var groups = Groups(app.Screen);
            Assert.Equal(new[] { TalsaliaResources.OngoingBookings, TalsaliaResources.ValidPasses, TalsaliaResources.History }, groups.Keys);
            // The 6 ongoing rows are the lot parking, open-ended, bike, pass parking, street
            // parking and charging. The 2 valid ones are the pass and tomorrow's booking. The 7
            // history rows are the finished lot parking, open-ended, bike, pass parking, expired
            // pass, charging and street parking.
            Assert.Equal(new[] { 6, 2, 7 }, groups.Values.Select(g => g.Count));
            // The expired pass ran out at midnight, before anything else finished, so newest-first
            // puts it at the bottom.
            Assert.StartsWith("Central Garage | " + TalsaliaResources.ExpiredPassLabelText, groups[TalsaliaResources.History].Last());

            // Each route names a group, a pattern for one of its rows, and the page name the
            // screen must show after the tap. The first row matching the pattern is the one
            // tapped.
            var routes = new (string Group, string Row, string Page)[]
            {
                (TalsaliaResources.OngoingBookings, @"^Central Garage .* Parking .*\d$", "OngoingParkingPage"),
                (TalsaliaResources.OngoingBookings, @"^Central Garage .* Open-ended$", "OpenEndedOngoingParkingPage"),
                (TalsaliaResources.OngoingBookings, "^Station Bike Hub", "OngoingBikeParkingPage"),
                (TalsaliaResources.OngoingBookings, "^Old Town .* Parking with pass", "PassOngoingParkingPage"),
                (TalsaliaResources.OngoingBookings, "^A101 .* Street parking", "StreetParkingOngoingParkingPage"),
                (TalsaliaResources.OngoingBookings, "^Central Garage .* Charging", "OngoingChargingPage"),
                (TalsaliaResources.ValidPasses, @"^Old Town .* Pass \|", "PassDetailsPage"),
                (TalsaliaResources.ValidPasses, @"^Riverside .* Booking \| 10:00 \| Tomorrow \| 12:00$", "BookingDetailsPage"),
                (TalsaliaResources.History, @"^Central Garage \| \d+ Ft \| Finished", "BookingDetailsPage"),
                (TalsaliaResources.History, @"^Riverside .* Finished", "OpenEndedBookingDetailsPage"),
                (TalsaliaResources.History, @"^Station Bike Hub .* Finished", "OpenEndedBookingDetailsPage"),
                (TalsaliaResources.History, "^Old Town .* Parking with pass", "PassBookingDetailsPage"),
                (TalsaliaResources.History, "^Central Garage .* Expired", "PassDetailsPage"),
                (TalsaliaResources.History, "^Central Garage .* Charging", "ChargingDetailsPage"),
                (TalsaliaResources.History, @"^B202 \(Riverside\) .* Street parking", "StreetParkingDetailsPage"),
            };
            foreach (var (group, row, page) in routes)
            {
                // The screen is read again for every route because Back re-renders the list. The
                // row's " | " joins are turned back into spaces to form the tap target.
                app.Phone.Tap(Groups(app.Screen)[group].First(r => Regex.IsMatch(r, row)).Replace(" | ", " "));
                Assert.Contains($"== {page} ", app.Screen);
                // Back returns to the list, so the next route starts from My bookings.
                app.Phone.Back();
            }
        }

        [Fact]
        public void I1_HistoryIsNewestFirstWhateverItsKinds()
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            Run(async () =>
            {
                var passes = new PassService();
                await passes.BuyPass(ticket, 703, PaymentMode.BANK_CARD, DateTime.Today.AddMonths(-2)); // ran out at the start of last month
                await passes.BuyPass(ticket, 701, PaymentMode.BANK_CARD, DateTime.Today.AddDays(-1));   // ran out at midnight
                var street = new StreetParkingService();
                await street.EndParkingAsync(ticket, (await street.StartParkingAsync(ticket, "B202", false, false, null, PaymentMode.BANK_CARD, null, null)).StreetParkingId.Value);
                // The cancellation is the last action taken, so it heads the history.
                await new ParkingService().CancelReservationAsync(ticket, await Reserve(ticket, 1, DateTime.Today.AddDays(1).AddHours(10), 60));
            });
            app.Launch();

            OpenMyBookings(app);

            var history = Groups(app.Screen)[TalsaliaResources.History];
            // Newest first: the reservation cancelled last, then the street parking ended just
            // before it, then the pass that ran out at midnight, then the one that ran out last
            // month. The place name is the row text up to its first " | ".
            Assert.Equal(new[] { "Central Garage", "B202 (Riverside)", "Central Garage", "Riverside Park & Ride" }, history.Select(r => r.Substring(0, r.IndexOf(" | "))));
            Assert.Contains(TalsaliaResources.CancelledParkingLabelText, history[0]);
            Assert.Contains(TalsaliaResources.ExpiredPassLabelText, history[2]);
            // Nothing is ongoing or valid, so the history is the only group on the screen.
            Assert.Single(Groups(app.Screen));
        }

        [Fact]
        public void I1_ARowOpensWhatTheServerHoldsNowAndAFailedLoadSaysSo()
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            // The generic Run hands the reservation id back to the test once the parking has
            // started.
            var id = Run(async () =>
            {
                var reservation = await Reserve(ticket, 1, DateTime.Now, 60);
                await new ParkingService().StartParkingAsync(ticket, reservation, "IN-1");
                return reservation;
            });
            app.Launch();
            OpenMyBookings(app);
            Assert.Contains("# " + TalsaliaResources.OngoingBookings, app.Screen);

            // The parking is ended on the server while the list still shows it as ongoing. The tap
            // must still open the finished booking's page, showing that the page loads what the
            // server holds now rather than the list's row.
            Run(() => new ParkingService().EndParkingAsync(ticket, id, "OUT-1"));
            app.Phone.Tap("Central Garage");
            Assert.Contains("== BookingDetailsPage ", app.Screen);

            // With the server stopped, going back makes the list reload and fail, so it shows the
            // failure label instead of rows.
            app.StopServer();
            app.Phone.Back();
            Assert.Contains("== MyBookingsPage ", app.Screen);
            Assert.Contains(TalsaliaResources.FailedToLoadBookingsLabelText, app.Screen);
        }

        static void OpenMyBookings(AppSession app)
        {
            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.MyPassesPageTitle);
            Assert.Contains("== MyBookingsPage ", app.Screen);
        }

        /// <summary>The list's rows under each group header, each row's texts joined with " | ".</summary>
        static Dictionary<string, List<string>> Groups(string screen)
        {
            var groups = new Dictionary<string, List<string>>();
            List<string> rows = null;
            // A line starting with "# " opens a group, and a line starting with "- " adds a row to
            // the group opened last. Rows before any header are dropped, and a header seen twice
            // restarts that group with an empty list.
            foreach (var line in screen.Split('\n'))
            {
                if (line.StartsWith("# "))
                    groups[line.Substring(2)] = rows = new List<string>();
                else if (line.StartsWith("- ") && rows != null)
                    rows.Add(line.Substring(2));
            }
            return groups;
        }

        /// <summary>
        /// A driver signed in on the phone before the launch, with two cars (ABC123, the current
        /// one, and XYZ789) and a bank card registered on the server's card page; the onboarding
        /// was seen.
        /// </summary>
        static string Driver(AppSession app)
        {
            (Settings.UserId, Settings.SessionTicket) = app.SignUp();
            var ticket = Settings.SessionTicket;
            Settings.ShowOnBoarding = false;
            Run(async () =>
            {
                var save = new ProfileCarsSaveRequestDto();
                save.Cars.Add(new CarDto { LicensePlate = "ABC123", LicensePlateCountry = "H", CarType = CarType.CAR });
                save.Cars.Add(new CarDto { LicensePlate = "XYZ789", LicensePlateCountry = "H", CarType = CarType.CAR });
                await new ProfileService().SaveProfileCarsAsync(ticket, save);
            });
            app.AddCard(ticket);
            return ticket;
        }

        /// <summary>Books a place in the lot for the current car from 'from' for some minutes.</summary>
        static async Task<long> Reserve(string ticket, long lotId, DateTime from, int minutes)
        {
            var parking = new ParkingService();
            // The position found for the lot, start and length is then reserved.
            // ReservationId.Value throws if the server returns no id.
            var found = await parking.SearchPositionInAParkingLotAsync(ticket, lotId, from, minutes, "en");
            return (await parking.ReservePositionAsync(ticket, found.ParkingPositionInformation.ParkingPositionId, from, minutes, null)).ReservationId.Value;
        }

        /// <summary>
        /// Both overloads block the test until the async work finishes. GetResult rethrows the
        /// work's own exception rather than an AggregateException, so a failed setup call fails the
        /// test with its real error.
        /// </summary>
        static void Run(Func<Task> work) => Task.Run(work).GetAwaiter().GetResult();
        static T Run<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();
    }
}
