/*
 * Calls the app's service clients directly against the server of the shared "server" collection
 * fixture, checking decisions the clients make themselves. Two tests run under the hu-HU culture,
 * whose decimal separator is a comma, to show that coordinates go out and are read back the same
 * way regardless of the phone's culture. UnderHungarianCulture swaps the current culture only for
 * the action given and restores it afterwards. The other tests cover place search, reachability by
 * HTTP status, and booking times kept to the minute.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Service;
using Xunit;

namespace Talsalia.Tests.Services
{
    /// <summary>What the other new clients decide: number and date formats, result mapping, status handling.</summary>
    [Collection("server")]
    public class ClientRulesTests
    {
        /// <summary>
        /// Shared by every test in the "server" collection; BaseUrl builds an address the server
        /// does not serve.
        /// </summary>
        readonly ServerFixture _server;

        public ClientRulesTests(ServerFixture server)
        {
            _server = server;
        }

        static async Task UnderHungarianCulture(Func<Task> action)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("hu-HU");
            try
            {
                await action();
            }
            finally
            {
                // Restored in finally so a failing assertion does not leave hu-HU in place for
                // later tests on the thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task OpenEndedSearchSendsCoordinatesWithADotUnderACommaCulture()
        {
            await UnderHungarianCulture(async () =>
            {
                // Under hu-HU, 47.1002 would format as "47,1002" by default; finding exactly the
                // lot at these coordinates shows the request carried them so the server read them
                // right.
                var lots = await new OpenEndedParkingService().SearchParkingLotsAsync(null, 47.1002, 19.5004, 100, "en");

                Assert.Equal("Central Garage", Assert.Single(lots).Name);
            });
        }

        [Fact]
        public async Task ReverseGeocodingReadsTheAddressPartsOfTheNearestPlace()
        {
            await UnderHungarianCulture(async () =>
            {
                // The nearest place comes first.
                var address = (await new GoogleGeocodingService().ReverseGeocodeAsync(47.1002, 19.5004, "en", CancellationToken.None)).First();

                Assert.Equal(("Main Street", "10", "6000", "Alderford"), (address.Street, address.StreetNumber, address.ZipCode, address.City));
                // The latitude parses back to 47.1002 despite the comma culture.
                Assert.Equal(47.1002, address.AddressLocation.Latitude);
            });
        }

        [Fact]
        public async Task PlaceSearchGivesTheNamedPlaceWithItsAddressAndPosition()
        {
            // Single also asserts the search gives exactly one place.
            var place = Assert.Single(await new GooglePlacesService().SearchPlaceAsync("railway station", "en", 47.1, 19.5, CancellationToken.None));

            Assert.Equal("Alderford Railway Station", place.Name);
            Assert.Equal("Station Road 1, 6002 Alderford", place.FormattedAddress);
            Assert.Equal(19.5066, place.AddressLocation.Longitude);
        }

        [Fact]
        public async Task ReachabilityIsTrueForTheHealthCheckAndFalseForAnErrorStatus()
        {
            var internet = new InternetService();

            Assert.True(await internet.IsRemoteReachableAsync(Settings.HealthCheckUrl));
            // An unknown path makes the server answer with an error status, which counts as
            // unreachable.
            Assert.False(await internet.IsRemoteReachableAsync(_server.BaseUrl + "no/such/page"));
        }

        [Fact]
        public async Task CompanyBookingTakesItsTimesToTheMinute()
        {
            var (_, registration) = await _server.RegisterAsync();
            var company = new CompanyService();
            Assert.True((await company.AcceptInvitationAsync(registration.Ticket, "BW-JOIN-1")).IsSuccessful);
            // Built from DateTime.Today, so the time is 10:15 tomorrow with zero seconds and can
            // be compared exactly after the round trip.
            var from = DateTime.Today.AddDays(1).AddHours(10).AddMinutes(15);

            var booking = await company.CreateReservation(registration.Ticket, 5, null, from, from.AddHours(2), 30);

            // The server's error code is the failure message.
            Assert.True(booking.IsSuccessful, booking.ErrorCode);
            var details = await new ParkingService().GetReservationDetailsAsync(registration.Ticket, booking.ReservationId.Value);
            Assert.Equal((from, from.AddHours(2), 30), (details.PlannedStart, details.PlannedEnd.Value, details.AlertBeforeMins.Value));
        }
    }
}
