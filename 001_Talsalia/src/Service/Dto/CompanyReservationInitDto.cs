/*
 * Maps the data a company reservation starts from: the cars and parking lots to choose from, a
 * single car and the customer company.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class CompanyReservationInitDto
    {
        /// <summary>
        /// Both lists start empty, so missing keys leave empty lists rather than null.
        /// </summary>
        public CompanyReservationInitDto()
        {
            AvailableCars = new List<CarDto>();
            AvailableParkingLots = new List<CompanyParkingLotDto>();
        }

        [JsonProperty(PropertyName = "availableCars")]
        public List<CarDto> AvailableCars { get; set; }

        [JsonProperty(PropertyName = "car")]
        public CarDto Car { get; set; }

        [JsonProperty(PropertyName = "availableParkingLots")]
        public List<CompanyParkingLotDto> AvailableParkingLots { get; set; }

        [JsonProperty(PropertyName = "customerCompany")]
        public CustomerCompanyDto CustomerCompany { get; set; }
    }
}
