/*
 * Exercises EV charging from the map through the phone: picking a charger at a lot, the ongoing
 * page, stopping, the invoice-style details page, and reaching it again from My bookings. Driver
 * signs up a user with a car and, optionally, a card. It stores the ticket in the static Settings
 * and may adjust the test server first. Processes and Charging read that ticket to fetch the
 * server's charging processes, so they only work after Driver. StartCharging and StopCharging are
 * the shared taps for starting and for the confirmed stop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;

namespace Talsalia.Tests.Charging
{
    /// <summary>EV charging jobs (F1, F2, F3): pick a charger at Central Garage and start, watch and stop, the details.</summary>
    public class ChargingJobsTests
    {
        /// <summary>A driver with a car and (unless card is null) a bank card, on the map.</summary>
        static AppSession Driver(string card = "4111 1111 1111 1111", Action<TalsaliaServer.ServerSettings> server = null)
        {
            // When given, the server delegate changes the test server's settings, as the
            // cable-wait test does with its wait time.
            var app = new AppSession(server: server);
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(plate: "EVA123", card: card);
            return app.Launch();
        }

        /// <summary>From the map: the lot profile, its charger list, a tap on the charger's code.</summary>
        static void StartCharging(AppSession app, string charger)
        {
            app.Phone.Tap("Pin Central Garage");
            app.Phone.Tap(TalsaliaResources.StartChargingButtonText);
            app.Phone.Tap(charger);
        }

        static void StopCharging(AppSession app)
        {
            app.Phone.Tap(TalsaliaResources.FinishChargingButtonText);
            // The stop is confirmed through a dialog whose button text is matched in upper case.
            app.Phone.Answer(TalsaliaResources.StopButtonText.ToUpperInvariant());
        }

        /// <summary>The driver's charging processes as the server holds them.</summary>
        static List<ChargingProcessDto> Processes() =>
            Task.Run(() => new ParkingService().GetReservationsAndPassesAsync(Settings.SessionTicket)).GetAwaiter().GetResult().ChargingProcesses;

        /// <summary>
        /// Single fails unless the driver has exactly one charging process.
        /// </summary>
        static ChargingProcessDto Charging() => Processes().Single();

        [Fact]
        public void F1_PickingAChargerStartsChargingAndShowsItOngoing()
        {
            using var app = Driver();
            app.Phone.Tap("Pin Central Garage");
            app.Phone.Tap(TalsaliaResources.StartChargingButtonText);
            Assert.Contains("== PickChargerPage", app.Screen);
            // The list row shows the charger's connector, power and cable, and its prices for
            // energy, time and service fee.
            Assert.Contains("CG-CH-02 CCS 50 kW Cable included Energy (kWh) 200 Ft Time (min) 0 Ft Service fee 50 Ft", app.Screen);

            app.Phone.Tap("CG-CH-01");

            Assert.Contains("== OngoingChargingPage", app.Screen);
            Assert.Contains("CG-CH-01", app.Screen);
            var charging = Charging();
            Assert.Equal("CG-CH-01", charging.Charger.Identification);
            // A null ChargeEnd marks the process as still running.
            Assert.Null(charging.ChargeEnd);
        }

        [Fact]
        public void F2_TheMapPanelOpensTheOngoingChargingWhosePriceLeavesTheServiceFeeBeside()
        {
            using var app = Driver();
            StartCharging(app, "CG-CH-02");
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            // The map panel is closed and a few seconds pass, so that a reading builds up before
            // the details are opened and refreshed.
            app.Phone.Wait(TimeSpan.FromSeconds(3));

            app.Phone.Tap(TalsaliaResources.TapHereToGoToChargingDetails);
            app.Phone.Tap(TalsaliaResources.RefreshCommandText);

            // CG-CH-02: 200 Ft a kWh, nothing a minute; the lot's fee shows beside the price.
            var shown = Regex.Match(app.Screen, @"Energy charged\n(0\.\d\d) kWh\nPrice\n(\d+) Ft\nService fee\n\+50 Ft");
            Assert.True(shown.Success, app.Screen);
            // The price must be 200 Ft times the energy, allowing one forint either way for
            // rounding. For example, 0.37 kWh gives 74 Ft.
            Assert.InRange(int.Parse(shown.Groups[2].Value) - 200 * double.Parse(shown.Groups[1].Value, CultureInfo.InvariantCulture), -1, 1);
        }

        [Fact]
        public void F2_StoppingAChargerWithoutItsOwnCableShowsTheDetailsAndBillsTheInvoice()
        {
            using var app = Driver();
            StartCharging(app, "CG-CH-01");

            StopCharging(app);

            Assert.Contains("== ChargingDetailsPage", app.Screen);
            Assert.Contains(TalsaliaResources.ChargingStopReasonEnum_USER_STOP, app.Screen);
            // The invoice lists energy, time billed as one minute, and one service fee of 50 Ft,
            // each with its amount.
            Assert.Matches(@"Energy \([\d.]+ kWh\)\n\d+ Ft\nTime \(1 min\)\n\d+ Ft\nService fee \(1 pc\)\n50 Ft\n", app.Screen);
            var charging = Charging();
            Assert.NotNull(charging.ChargeEnd);
            // The shown total is the server's TotalGrossPrice with thousands separators and no
            // decimals.
            Assert.Contains($"{TalsaliaResources.RealPriceLabelText}\n{charging.TotalGrossPrice:N0} Ft", app.Screen);
            // When the driver pays by their own card, no cost-bearer row appears.
            Assert.DoesNotContain(TalsaliaResources.CostBearerLabelText, app.Screen);

            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            Assert.Contains("== SearchOnMapPage", app.Screen);
        }

        [Fact]
        public void F2_StoppingAChargerWithItsOwnCableWaitsForTheCableThenShowsTheDetails()
        {
            // With a two-second cable wait on the server, the stop first shows the waiting page.
            // The test then allows up to ten seconds for the details to appear.
            using var app = Driver(server: s => s.CableWaitSeconds = 2);
            StartCharging(app, "CG-CH-02");

            StopCharging(app);

            Assert.Contains("== WaitingToFinishChargingPage", app.Screen);
            Assert.True(app.Phone.WaitUntil(() => app.Screen.Contains("== ChargingDetailsPage"), TimeSpan.FromSeconds(10)));
            // Once the details show, the server's process carries a total.
            Assert.NotNull(Charging().TotalGrossPrice);
        }

        [Fact]
        public void F3_TheFinishedRowInMyBookingsOpensTheDetailsWithTheBilledTotal()
        {
            using var app = Driver();
            StartCharging(app, "CG-CH-01");
            StopCharging(app);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            // The billed total, in the same N0 format, serves as the tap target for the finished
            // row in My bookings.
            var billed = $"{Charging().TotalGrossPrice:N0} Ft";

            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.MyPassesPageTitle);
            app.Phone.Tap(billed);

            Assert.Contains("== ChargingDetailsPage", app.Screen);
            Assert.Contains("CG-CH-01", app.Screen);
            Assert.Contains($"{TalsaliaResources.RealPriceLabelText}\n{billed}", app.Screen);
        }

        [Fact]
        public void F3_TheCompanyAsCostBearerShowsOnEveryInvoiceRow()
        {
            using var app = Driver(card: null);
            // The driver has no card, so the company invitation is accepted on the server to make
            // the company available as payer.
            Task.Run(() => new CompanyService().AcceptInvitationAsync(Settings.SessionTicket, "BW-JOIN-1")).GetAwaiter().GetResult();
            app.Phone.Tap("Pin Central Garage");
            // The toggle makes the company, rather than a card, pay for this charging.
            app.Phone.Toggle("PAID BY BRIGHTWATER LOGISTICS");
            app.Phone.Tap(TalsaliaResources.StartChargingButtonText);
            app.Phone.Tap("CG-CH-01");

            StopCharging(app);

            // Energy, time and service fee, then the total.
            var paidBy = $"{TalsaliaResources.CostBearerLabelText}\nBrightwater Logistics";
            Assert.Equal(4, Regex.Matches(app.Screen, paidBy).Count);
        }

        [Fact]
        public void F1_WithoutABankCardTheStartIsRefusedAndYesOpensThePaymentSettings()
        {
            using var app = Driver(card: null);
            // Without a card, tapping the charger raises the add-card question and no process is
            // created.
            StartCharging(app, "CG-CH-01");
            Assert.Contains(TalsaliaResources.WouldYouLikeToAddANewBankCardText, app.Screen);

            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            Assert.Empty(Processes());
        }

        [Fact]
        public void F1_AFaultyChargerIsRefusedAndTheListStays()
        {
            using var app = Driver();
            app.Phone.Tap("Pin Riverside Park & Ride");
            app.Phone.Tap(TalsaliaResources.StartChargingButtonText);

            // RP-CH-01 answers with the charger error. After OK the picker stays open for another
            // choice.
            app.Phone.Tap("RP-CH-01");

            Assert.Contains(Helpers.ServerErrorMessages.GetLocalizedMessage("error_charger_error"), app.Screen);
            app.Phone.Answer("OK");
            Assert.Contains("== PickChargerPage", app.Screen);
        }
    }
}
