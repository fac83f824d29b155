using System.Collections.Generic;
using System.Threading.Tasks;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for bike slots. A start takes the lot and the slot the rider typed; the stop names
    /// the reservation the start created and the slot again. Both calls are user-bound.
    /// </summary>
    public class BikeParkingService : BaseService, IBikeParkingService
    {
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);

        public async Task<BikeParkingResultDto> StartBikeParking(string ticket, long parkingLotId, string slotId, PaymentMode paymentMode)
        {
            var requestUri = new Uri(_baseUri, "/rest/bike/start");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "parkingLotId", parkingLotId.ToString() },
                { "slotId", slotId },
                { "paymentMode", paymentMode.ToString() },
            };

            return await PostAsync<BikeParkingResultDto>(requestUri, values, hasUser: true);
        }

        public async Task<BikeParkingResultDto> StopBikeParking(string ticket, long reservationId, string slotId)
        {
            var requestUri = new Uri(_baseUri, "/rest/bike/stop");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
                { "slotId", slotId },
            };

            return await PostAsync<BikeParkingResultDto>(requestUri, values, hasUser: true);
        }
    }
}
