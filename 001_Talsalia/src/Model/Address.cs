/*
 * Holds a postal address copied from an AddressDto, with optional coordinates, and builds two
 * joined text forms from its parts. Blank parts are dropped before joining, so a missing house
 * number leaves no stray space or separator.
 */
using System.Linq;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    public class Address
    {
        public long AddressId { get; set; }
        public string City { get; set; }
        public string StreetName { get; set; }
        public string HouseNumber { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// CountryCode is copied as given and is used by neither joined text.
        /// </summary>
        public string CountryCode { get; set; }
        public string Comment { get; set; }
        public double? GeoLat { get; set; }
        public double? GeoLng { get; set; }

        public Address()
        {
        }

        /// <summary>
        /// Copies every field from the dto, so a null dto throws a NullReferenceException at the
        /// first read.
        /// </summary>
        public Address(AddressDto address) : this()
        {
            AddressId = address.AddressId;
            City = address.City;
            StreetName = address.StreetName;
            HouseNumber = address.HouseNumber;
            ZipCode = address.ZipCode;
            CountryCode = address.CountryCode;
            Comment = address.Comment;
            GeoLat = address.GeoLat;
            GeoLng = address.GeoLng;
        }

        /// <summary>
        /// Needs both coordinates, so a latitude without a longitude counts as no location.
        /// </summary>
        public bool HasGeoLocation => GeoLat.HasValue && GeoLng.HasValue;

        /// <summary>
        /// "Street 1, City" on one line, used to name the place for map navigation.
        /// </summary>
        public string AddressLine => string.Join(", ", new[] { $"{StreetName} {HouseNumber}".Trim(), City }.Where(s => !string.IsNullOrWhiteSpace(s)));

        /// <summary>
        /// "Street 1" over "1234 City", as shown under a lot's name.
        /// </summary>
        public string FormattedAddress => string.Join("\n", new[] { $"{StreetName} {HouseNumber}".Trim(), $"{ZipCode} {City}".Trim() }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }
}
