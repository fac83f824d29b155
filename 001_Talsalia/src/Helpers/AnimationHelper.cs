/*
 * Wiggles an image by chaining ten awaited rotations of 200 ms each with sine easing, about two
 * seconds in all. The swing peaks at 22 degrees, then narrows and settles back at 0.
 */
namespace Talsalia.Helpers
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class AnimationHelper
    {

        internal static async Task WiggleAnimationAsync(Image image)
        {
            // Any exception thrown by the rotations is caught and discarded, so awaiting callers
            // never see a failure.
            try
            {
                await image.RotateTo(10, 200, Easing.SinInOut);
                await image.RotateTo(-10, 200, Easing.SinInOut);
                await image.RotateTo(16, 200, Easing.SinInOut);
                await image.RotateTo(-19, 200, Easing.SinInOut);
                await image.RotateTo(22, 200, Easing.SinInOut);
                await image.RotateTo(-15, 200, Easing.SinInOut);
                await image.RotateTo(10, 200, Easing.SinInOut);
                await image.RotateTo(-5, 200, Easing.SinInOut);
                await image.RotateTo(3, 200, Easing.SinInOut);
                await image.RotateTo(0, 200, Easing.SinInOut);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
