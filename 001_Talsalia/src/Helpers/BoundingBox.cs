/*
 * Pairs two Location corners, a minimum and a maximum point, describing an area.
 */
using Talsalia.Service.Dto;

namespace Talsalia.Helpers {
    public class BoundingBox {
        public Location MinPoint {
            get;
            set;
        }
        public Location MaxPoint {
            get;
            set;
        }
    }
}
