/*
 * Exercises the main shell and the map screen end to end: each test opens an AppSession, and most
 * sign a driver up through Driver, which stores the user id and ticket in Settings and turns the
 * onboarding off. Server state is then prepared with the app's own service clients, run
 * synchronously through Run, before Launch shows the map, so the first screen already reflects it.
 * Interaction goes through app.Phone, and the assertions read the text rendering in app.Screen and
 * the phone's toasts. Pins pulls the lot names out of the "Pin … at" lines, so the visible set of
 * lots can be compared as a sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;

namespace Talsalia.Tests.Map
{
    /// <summary>
    /// The main shell and the map (S1, C1-C4): the app booted through MainActivity against the
    /// stand-in server, with what a driver has on the server made through the app's own clients.
    /// </summary>
    public class MapJobsTests
    {
        /// <summary>
        /// Every lot pin expected on the unfiltered map, separated by '|'; S1 splits it and checks
        /// each one, and the five names match the count of 5 that the other tests expect from Pins.
        /// </summary>
        const string AllLots = "Pin Central Garage|Pin Market Square Lot|Pin Old Town Residents Garage|Pin Station Bike Hub|Pin Riverside Park & Ride";

        [Fact]
        public void S1_EachMenuItemOpensItsPage()
        {
            // The using declaration disposes the session when the test method ends.
            using var app = new AppSession();
            Driver(app);
            app.Launch();

            // The side menu closes once a page is picked, so it is opened again before every item.
            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.StreetParkingCommandText);
            // The street parking page draws its zone polygons; A101 is the zone code the other
            // tests use to start street parking.
            Assert.Contains("Polygon 1 A101", app.Screen);
            Assert.Contains(TalsaliaResources.ParkingZoneCodePlaceholder, app.Screen);
            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.MyPassesPageTitle);
            Assert.Contains("== MyBookingsPage", app.Screen);
            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.SettingsMainPageTitle);
            Assert.Contains("== SettingsMainPage", app.Screen);
            app.Phone.Tap("menu");
            // Going back to lot parking must restore the map, with every lot pin shown.
            app.Phone.Tap(TalsaliaResources.LotParkingCommandText);

            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.All(AllLots.Split('|'), pin => Assert.Contains(pin, app.Screen));
            // The map shows no street-parking polygons and no company reservation button, because
            // this driver has accepted no company invitation.
            Assert.DoesNotContain("Polygon", app.Screen);
            Assert.DoesNotContain(TalsaliaResources.StartCompanyReservationLabelText, app.Screen);
        }

        [Fact]
        public void C1_APickedAddressMovesTheMapThereAndComesBackUnderAddressHistory()
        {
            using var app = new AppSession();
            Driver(app);
            app.Launch();

            // Typing into the destination field opens search results, grouped under lines that
            // start with "# ".
            app.Phone.Type(TalsaliaResources.DestinationPlaceholder, "Market");
            Assert.Contains("# " + TalsaliaResources.SearchGroupGoogle, app.Screen);
            app.Phone.Tap("Market Hall");

            // Picking a result centres the map on that place and adds a pin for it, labelled with
            // its address, next to the lot pins.
            Assert.Contains("Map centre 47.09880, 19.49580", app.Screen);
            Assert.Contains("Pin Market Hall (Market Square 1, 6000 Alderford)", app.Screen);
            Assert.Contains("Pin Market Square Lot", app.Screen);

            // A second query that still matches the picked place brings it back under the address
            // history group.
            app.Phone.Type(TalsaliaResources.DestinationPlaceholder, "Market H");
            // The regex collects the group headings in screen order, so Equal checks both which
            // groups appear and that history comes first.
            var groups = Regex.Matches(app.Screen, "^# (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { TalsaliaResources.SearchGroupAddressHistory, TalsaliaResources.SearchGroupGoogle }, groups);
        }

        [Fact]
        public void C1_LotsAReservedBeforeComeBackUnderParkingHistoryBeforeThePlaces()
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            // The reservation starts 60 minutes from now and lasts an hour; it is made before
            // Launch so the search already has parking history to show.
            Run(() => Reserve(ticket, 1, 60));
            app.Launch();

            // "Central" matches the reserved lot's name, so its history group is listed ahead of
            // the place results.
            app.Phone.Type(TalsaliaResources.DestinationPlaceholder, "Central");

            var groups = Regex.Matches(app.Screen, "^# (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { TalsaliaResources.SearchGroupParkingHistory, TalsaliaResources.SearchGroupGoogle }, groups);
        }

        [Fact]
        public void C1_LocateMeReturnsToTheDevicePositionAndTheChargerFilterNarrowsTheLots()
        {
            using var app = new AppSession();
            // Driver is not called here, so no one is signed in; with the onboarding off, the
            // sneak peek button enters the map without an account.
            Settings.ShowOnBoarding = false;
            app.Launch();
            app.Phone.Tap(TalsaliaResources.SneakPeakButtonText);
            app.Phone.Type(TalsaliaResources.DestinationPlaceholder, "Riverside");
            app.Phone.Tap("Riverside Park");
            Assert.Contains("Map centre 47.10980, 19.50710", app.Screen);

            // Locate me recentres the map on the device position and removes the pin of the picked
            // place.
            app.Phone.Tap(TalsaliaResources.LocateMeButtonText);
            Assert.Contains("Map centre 47.10050, 19.49980", app.Screen);
            // The "(" after the name matches only the place pin, whose label carries its address,
            // and not the lot "Riverside Park & Ride".
            Assert.DoesNotContain("Pin Riverside Park (", app.Screen);

            // The charger filter is a toggle: the first tap confirms it with a toast and leaves
            // the two lots that have a charger; the second tap brings back all five.
            app.Phone.Tap(TalsaliaResources.ElectricChargerRequiredLabelText);
            Assert.Contains(TalsaliaResources.ElectricChargerFilterTurnedOnMessage, app.Phone.Toasts);
            Assert.Equal(new[] { "Central Garage", "Riverside Park & Ride" }, Pins(app.Screen));
            app.Phone.Tap(TalsaliaResources.ElectricChargerRequiredLabelText);
            Assert.Equal(5, Pins(app.Screen).Count());
        }

        [Fact]
        public void C1_NoOpenLotWithinReachGivesTheToastAndADeniedLocationTheMessage()
        {
            using var app = new AppSession();
            Settings.ShowOnBoarding = false;
            // A device position far from the seeded lots, which lie near 47.1, 19.5 according to
            // the centres above, so no lot is within reach.
            CrossSettings.Current.AddOrUpdateValue("DevicePosition", "46.0,18.0");
            app.Launch();
            app.Phone.Tap(TalsaliaResources.SneakPeakButtonText);

            Assert.Empty(Pins(app.Screen));
            // The expected toast is the resource format filled in with 50.
            Assert.Contains(string.Format(TalsaliaResources.WeHaveNoOpenLotAroundYouText, 50), app.Phone.Toasts);

            // With the permission denied, Locate me shows a rationale and then a disabled message,
            // each closed with OK, and the map stays on the stored position.
            CrossPermissions.Status = PermissionStatus.Denied;
            app.Phone.Tap(TalsaliaResources.LocateMeButtonText);
            Assert.Contains(TalsaliaResources.GeolocationRationaleMessage, app.Screen);
            app.Phone.Answer("OK");
            Assert.Contains(TalsaliaResources.GeolocationDisabledMessage, app.Screen);
            app.Phone.Answer("OK");
            Assert.Contains("Map centre 46.00000, 18.00000", app.Screen);
        }

        [Fact]
        public void C2_SearchAppliesTheTimeFrameAndChargerAndCancelLeavesThePins()
        {
            using var app = new AppSession();
            Driver(app);
            app.Launch();

            // Opening the time frame and toggling the charger, then cancelling, must discard both
            // changes, so all five pins remain.
            app.Phone.Tap(TalsaliaResources.StartLabelText);
            app.Phone.Toggle(TalsaliaResources.ElectricChargerRequiredLabelText);
            app.Phone.Tap(TalsaliaResources.CancelCommandText);
            Assert.Equal(5, Pins(app.Screen).Count());

            app.Phone.Tap(TalsaliaResources.ToLabelText);
            app.Phone.Tap(TalsaliaResources.SearchOptionReservationText);
            app.Phone.Tap(TalsaliaResources.OtherButtonText); // a custom start: the date, then the time dialog
            // The custom start is tomorrow at 09:30; the end below is set to 09:00 on the same
            // day, so it falls before the start.
            app.Phone.SetDate("StartDatePicker", DateTime.Today.AddDays(1));
            app.Phone.SetTime("StartTimePicker", new TimeSpan(9, 30, 0));
            // " #2" addresses the second button carrying the same text, which here is the end's.
            app.Phone.Tap(TalsaliaResources.OtherButtonText + " #2"); // a custom end, first before the start
            app.Phone.SetDate("EndDatePicker", DateTime.Today.AddDays(1));
            app.Phone.SetTime("EndTimePicker", new TimeSpan(9, 0, 0));
            app.Phone.Toggle(TalsaliaResources.ElectricChargerRequiredLabelText);
            app.Phone.Tap(TalsaliaResources.SearchButtonText);
            // Search refuses the inverted range with a message, and the dialog stays open so the
            // end can be corrected.
            Assert.Contains(TalsaliaResources.InvalidStartAndEndDateMessage, app.Screen);
            app.Phone.Tap(TalsaliaResources.OtherButtonText + " #2");
            app.Phone.SetDate("EndDatePicker", DateTime.Today.AddDays(1));
            app.Phone.SetTime("EndTimePicker", new TimeSpan(11, 45, 0));
            // Search now applies the 09:30–11:45 window together with the charger filter, which
            // leaves the two charger lots.
            app.Phone.Tap(TalsaliaResources.SearchButtonText);
            Assert.Equal(new[] { "Central Garage", "Riverside Park & Ride" }, Pins(app.Screen));

            app.Phone.Tap("Pin Central Garage");
            Assert.Contains("== ParkingLotProfilePage", app.Screen);
            // The lot profile carries the searched window: each time follows its label, with one
            // line in between, presumably for the date.
            Assert.Matches(@"Start\n.*\n09:30\nEnd\n.*\n11:45\n", app.Screen);
        }

        [Fact]
        public void C3_RunningActivitiesAndPinnedPassesShowTheirPanelsAndATapOpensEach()
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            // Sets up all four panels at once: a reservation starting in 90 minutes, street
            // parking in zone A101, charging at 902, and a bought pass that is then pinned.
            Run(async () =>
            {
                await Reserve(ticket, 1, 90);
                Assert.True((await new StreetParkingService().StartParkingAsync(ticket, "A101", false, false, null, PaymentMode.BANK_CARD, null, null)).IsSuccessful);
                Assert.True((await new ChargerService().StartCharging(ticket, 902, null, PaymentMode.BANK_CARD)).IsSuccessful);
                var pass = await new PassService().BuyPass(ticket, 701, PaymentMode.BANK_CARD);
                // Pinning puts the pass on the map as an open-gate button, labelled with its lot
                // name.
                await new PassService().SavePassPinned(ticket, pass.PassId.Value, true);
            });
            app.Launch();

            app.Phone.Tap(TalsaliaResources.TapHereToGoToParkingDetails);
            Assert.Contains("== BookingDetailsPage", app.Screen);
            // Back returns to the map, so each panel is tapped from the map screen.
            app.Phone.Back();
            app.Phone.Tap(TalsaliaResources.TapHereToGoToStreetParkingDetails);
            Assert.Contains("== StreetParkingOngoingParkingPage", app.Screen);
            app.Phone.Back();
            app.Phone.Tap(TalsaliaResources.TapHereToGoToChargingDetails);
            Assert.Contains("== OngoingChargingPage", app.Screen);
            app.Phone.Back();
            app.Phone.Tap("Central Garage " + TalsaliaResources.OpenGateButtonText);
            Assert.Contains("== PassOpenGatePage", app.Screen);
            // The pass's gate page lists the lot's entry gate IN-1.
            Assert.Contains("IN-1", app.Screen);
        }

        /// <summary>
        /// Each kind of running lot parking must open its own ongoing page from the same panel.
        /// </summary>
        [Theory]
        [InlineData("started", "OngoingParkingPage")]
        [InlineData("open-ended", "OpenEndedOngoingParkingPage")]
        [InlineData("pass", "PassOngoingParkingPage")]
        public void C3_TheParkingPanelOpensTheOngoingScreenOfItsKind(string kind, string page)
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            Run(async () =>
            {
                if (kind == "started")
                {
                    // Starting in 0 minutes makes the reservation current, so it can be started at
                    // once at gate IN-1.
                    await Reserve(ticket, 1, 0);
                    var id = (await new ParkingService().GetCurrentReservationAsync(ticket)).ReservationId;
                    Assert.True((await new ParkingService().StartParkingAsync(ticket, id, "IN-1")).IsSuccessful);
                }
                else if (kind == "open-ended")
                {
                    // Open-ended parking needs no time frame: it searches for a position in lot 1
                    // and starts there through gate IN-1.
                    var found = await new OpenEndedParkingService().SearchPositionInAParkingLotAsync(ticket, 1, "en");
                    Assert.True((await new OpenEndedParkingService().StartParkingAsync(ticket, found.ParkingPositionInformation.ParkingPositionId, null, PaymentMode.BANK_CARD, "IN-1")).IsSuccessful);
                }
                else
                {
                    var pass = await new PassService().BuyPass(ticket, 701, PaymentMode.BANK_CARD);
                    // Opening gate IN-1 with a freshly bought pass starts pass parking.
                    Assert.True((await new PassService().OpenGateAsync(ticket, pass.PassId.Value, null, "IN-1")).IsSuccessful);
                }
            });
            app.Launch();

            app.Phone.Tap(TalsaliaResources.TapHereToGoToParkingDetails);

            // The space after the name keeps it from matching a longer page name that begins with
            // the same text.
            Assert.Contains($"== {page} ", app.Screen);
        }

        [Fact]
        public void C3_ThePanelsFollowTheServerWhenTheMapIsShownAgainFromTheMenu()
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            // Launched while nothing is running, so the street parking panel is absent at first.
            app.Launch();
            Assert.DoesNotContain(TalsaliaResources.TapHereToGoToStreetParkingDetails, app.Screen);

            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.SettingsMainPageTitle);
            // Street parking is started on the server while the map is off screen; Run waits for
            // it to finish before the map is shown again.
            Run(() => new StreetParkingService().StartParkingAsync(ticket, "A101", false, false, null, PaymentMode.BANK_CARD, null, null));
            app.Phone.Tap("menu");
            // Showing the map from the menu again must reload the running activities, so the new
            // panel appears without a relaunch.
            app.Phone.Tap(TalsaliaResources.LotParkingCommandText);

            Assert.Contains(TalsaliaResources.TapHereToGoToStreetParkingDetails, app.Screen);
            Assert.Matches(TalsaliaResources.ElapsedParkingTime + " 00:0[01]", app.Screen); // the server keeps whole minutes
        }

        [Fact]
        public void C4_ADebtShowsItsPanelWhichOpensThePaymentSettings()
        {
            using var app = new AppSession();
            // The card given here is expected to leave the pass purchase below unpaid, so a debt
            // panel appears instead of the card panel.
            var ticket = Driver(app, card: "4000 0000 0000 0002");
            Run(() => new PassService().BuyPass(ticket, 701, PaymentMode.BANK_CARD));
            app.Launch();
            // Only the debt panel is present; the card-validation panel is not.
            Assert.DoesNotContain(TalsaliaResources.ValidateBankCardHeaderText, app.Screen);

            app.Phone.Tap(TalsaliaResources.PayOutDebtHeaderText);

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            // The payments page shows the amount owed.
            Assert.Contains("2,600", app.Screen);
        }

        [Fact]
        public void C4_AnExpiredDefaultCardShowsItsPanelWhichOpensThePaymentSettings()
        {
            using var app = new AppSession();
            Driver(app);
            // A debug endpoint on the server expires the cards before launch, which raises the
            // card panel instead of the debt panel.
            Run(() => new HttpClient().PostAsync(app.ServerUrl + "debug/cards/expire", null));
            app.Launch();
            Assert.DoesNotContain(TalsaliaResources.PayOutDebtHeaderText, app.Screen);

            app.Phone.Tap(TalsaliaResources.ValidateBankCardHeaderText);

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            // The masked number ends in 1111, the last digits of Driver's default card.
            Assert.Contains("**** **** **** 1111", app.Screen);
        }

        [Fact]
        public void CompanyMembersGetTheCompanyReservationButtonWhichOpensTheBooking()
        {
            using var app = new AppSession();
            var ticket = Driver(app);
            // Accepting the invitation makes the driver a company member, and that is what puts
            // the company reservation button on the map.
            Run(() => new CompanyService().AcceptInvitationAsync(ticket, "BW-JOIN-1"));
            app.Launch();

            app.Phone.Tap(TalsaliaResources.StartCompanyReservationLabelText);

            Assert.Contains("== CompanyReservationPage", app.Screen);
            Assert.Contains("Brightwater Office Garage", app.Screen);
        }

        /// <summary>
        /// A driver signed in on the phone before the launch, with a car (ABC123) and a bank card
        /// registered on the server's card page as the app's web view does; the onboarding was seen.
        /// </summary>
        static string Driver(AppSession app, string card = "4111 1111 1111 1111")
        {
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(plate: "ABC123", card: card);
            // With the onboarding marked as seen, Launch goes straight to the map.
            Settings.ShowOnBoarding = false;
            // The ticket is returned so the service clients in the tests act as this driver.
            return Settings.SessionTicket;
        }

        /// <summary>Books a place in the lot from now + startInMinutes for an hour.</summary>
        static async Task Reserve(string ticket, long lotId, int startInMinutes)
        {
            var parking = new ParkingService();
            // Uses local time; the same instant is passed to both the search and the reservation,
            // so the position found is reserved for exactly that window.
            var from = DateTime.Now.AddMinutes(startInMinutes);
            var found = await parking.SearchPositionInAParkingLotAsync(ticket, lotId, from, 60, "en");
            // A refused reservation fails the test during setup, not at a later assertion.
            Assert.True((await parking.ReservePositionAsync(ticket, found.ParkingPositionInformation.ParkingPositionId, from, 60, null)).IsSuccessful);
        }

        /// <summary>
        /// Runs the async work on the thread pool and blocks until it is done;
        /// GetAwaiter().GetResult() rethrows the original exception instead of an
        /// AggregateException.
        /// </summary>
        static void Run(Func<Task> work) => Task.Run(work).GetAwaiter().GetResult();

        /// <summary>
        /// Takes the text between "Pin " and " at " on each screen line and sorts it, so
        /// comparisons do not depend on the order in which the map draws its pins.
        /// </summary>
        static IEnumerable<string> Pins(string screen) =>
            Regex.Matches(screen, "^Pin (.*) at ", RegexOptions.Multiline).Select(m => m.Groups[1].Value).OrderBy(t => t);
    }
}
