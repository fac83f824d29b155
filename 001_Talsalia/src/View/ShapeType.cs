/*
 * Lists the shape kinds: a box, a circle and two circle-indicator variants.
 */
namespace Talsalia.View
{
    public enum ShapeType
    {
        Box,
        Circle,
        CircleIndicator,
        CircleIndicatorEx
    }
}
