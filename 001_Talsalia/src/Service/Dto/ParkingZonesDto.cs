/*
 * Declares no members, so it serializes to an empty JSON object.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ParkingZonesDto
    {
       
    }

}
