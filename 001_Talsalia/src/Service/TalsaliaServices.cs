/*
 * Fixed integer codes for three services, each a compile-time constant.
 */
namespace Talsalia.Service
{
    public class TalsaliaServices
    {
        public const int ELECTRIC_CHARGER = 1;
        public const int INSTANT_PARKING = 2;
        public const int CAR_WASH = 3;
    }
}
