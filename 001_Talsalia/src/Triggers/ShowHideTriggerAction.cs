/*
 * Animates the element's scale over 250 ms with a cubic ease-out: to full size when it is visible,
 * and to zero when it is hidden.
 */
namespace Talsalia.Triggers
{
	using Xamarin.Forms;

	public class ShowHideTriggerAction : TriggerAction<VisualElement>
    {
		protected async override void Invoke (VisualElement sender)
		{
            if (sender.IsVisible)
            {
                await sender.ScaleTo(1.0, 250, Easing.CubicOut);
            }
            else
            {
                await sender.ScaleTo(0.0, 250, Easing.CubicOut);
            }
		}
	}
}
