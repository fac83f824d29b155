/*
 * Drives the app through a signed-up rider's phone and checks two things: the screen text and the
 * server's copy of the rider's parkings. Rider stores the new user's id and session ticket in the
 * static Settings before launching. Parkings later reads that same ticket, so each test must call
 * Rider before Parkings. StartBikeParking walks from the map pin to the slot-id page and taps
 * Lock. Finishing reuses EnterSlot with the Open button instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;

namespace Talsalia.Tests.Bike
{
    /// <summary>Bike parking jobs (G1, G2) at Station Bike Hub, whose racks take the slot ids 101-105.</summary>
    public class BikeParkingJobsTests
    {
        /// <summary>A rider with (unless card is null) a bank card, on the map.</summary>
        static AppSession Rider(string card = "4111 1111 1111 1111")
        {
            var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp(card: card);
            return app.Launch();
        }

        /// <summary>Types the slot id into the three boxes and taps the page's button (Lock or Open).</summary>
        static void EnterSlot(AppSession app, string slotId, string button)
        {
            // Each character goes into its own box, named Char01, Char02 and so on. For "101",
            // Char01 gets "1", Char02 gets "0" and Char03 gets "1". An empty id types nothing and
            // only taps the button.
            for (var i = 0; i < slotId.Length; i++)
                app.Phone.Type($"Char0{i + 1}", slotId[i].ToString());
            app.Phone.Tap(button);
        }

        static void StartBikeParking(AppSession app, string slotId)
        {
            app.Phone.Tap("Pin Station Bike Hub");
            app.Phone.Tap(TalsaliaResources.StartBikeParkingButtonText);
            EnterSlot(app, slotId, TalsaliaResources.LockButtonText);
        }

        /// <summary>The rider's parkings as the server holds them.</summary>
        static List<ReservationDto> Parkings() =>
            Task.Run(() => new ParkingService().GetReservationsAndPassesAsync(Settings.SessionTicket)).GetAwaiter().GetResult().Reservations;

        [Fact]
        public void G1_EnteringTheSlotIdStartsBikeParkingAndTheMapShowsIt()
        {
            using var app = Rider();

            // Slot 101 lies inside the hub's rack range, so the start is accepted and the app
            // returns to the map with a link to the parking.
            StartBikeParking(app, "101");

            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Contains(TalsaliaResources.TapHereToGoToParkingDetails, app.Screen);
            // Single also proves that exactly one reservation exists. A started but unfinished
            // bike parking has Start set and End still null.
            var parking = Parkings().Single();
            Assert.Equal(CarType.BIKE, parking.CarType);
            Assert.NotNull(parking.Start);
            Assert.Null(parking.End);
        }

        [Fact]
        public void G1_AnEmptyOrUnknownSlotIdIsRefused()
        {
            using var app = Rider();
            app.Phone.Tap("Pin Station Bike Hub");
            app.Phone.Tap(TalsaliaResources.StartBikeParkingButtonText);

            // Tapping Lock with all boxes empty is refused with the same server error that an
            // unknown id gets.
            app.Phone.Tap(TalsaliaResources.LockButtonText);
            Assert.Contains(Helpers.ServerErrorMessages.GetLocalizedMessage("error_invalid_position_id"), app.Screen);
            app.Phone.Answer("OK");
            // 109 is outside the 101-105 range, so it is refused as well.
            EnterSlot(app, "109", TalsaliaResources.LockButtonText);
            Assert.Contains(Helpers.ServerErrorMessages.GetLocalizedMessage("error_invalid_position_id"), app.Screen);
            app.Phone.Answer("OK");

            // After both refusals the rider stays on the slot-id page, and no reservation was
            // created on the server.
            Assert.Contains("== BikeParkingEnterSlotIdPage", app.Screen);
            Assert.Empty(Parkings());
        }

        [Fact]
        public void G1_WithoutABankCardTheStartIsRefusedAndYesOpensThePaymentSettings()
        {
            using var app = Rider(card: null);
            StartBikeParking(app, "101");
            Assert.Contains(TalsaliaResources.WouldYouLikeToAddANewBankCardText, app.Screen);

            // The question's buttons are matched in upper case, hence ToUpperInvariant on the
            // localized Yes.
            app.Phone.Answer(TalsaliaResources.YesText.ToUpperInvariant());

            Assert.Contains("== SettingsPaymentsPage", app.Screen);
            Assert.Empty(Parkings());
        }

        [Fact]
        public void G2_TheOngoingBikeParkingShowsTimeAndPriceAndFinishingWithTheSlotIdShowsTheFinishedBooking()
        {
            using var app = Rider();
            StartBikeParking(app, "102");

            app.Phone.Tap(TalsaliaResources.TapHereToGoToParkingDetails);
            Assert.Contains("== OngoingBikeParkingPage", app.Screen);
            // This is checked right after the start, so the elapsed time still reads 00:00.
            Assert.Contains($"{TalsaliaResources.ElapsedTime}\n00:00", app.Screen);
            Assert.Contains(TalsaliaResources.IsStillFree, app.Screen); // the lot's first 30 minutes
            // Slot 102 is shown as Rack 2 on the ongoing page.
            Assert.Contains("Rack 2", app.Screen);

            app.Phone.Tap(TalsaliaResources.EndParkingButtonText);
            // Finishing asks for the slot id again, and the same id as at the start ends the
            // parking.
            EnterSlot(app, "102", TalsaliaResources.OpenButtonText);

            Assert.Contains("== OpenEndedBookingDetailsPage", app.Screen);
            Assert.NotNull(Parkings().Single().End);
        }

        [Fact]
        public void G2_AnotherSlotIdDoesNotFinishTheParking()
        {
            using var app = Rider();
            StartBikeParking(app, "101");
            app.Phone.Tap(TalsaliaResources.TapHereToGoToParkingDetails);
            app.Phone.Tap(TalsaliaResources.EndParkingButtonText);

            // 102 is a valid rack of the hub, but this parking started at 101. The end is
            // therefore refused and the server's End stays null.
            EnterSlot(app, "102", TalsaliaResources.OpenButtonText);

            Assert.Contains(Helpers.ServerErrorMessages.GetLocalizedMessage("error_invalid_position_id"), app.Screen);
            Assert.Null(Parkings().Single().End);
        }
    }
}
