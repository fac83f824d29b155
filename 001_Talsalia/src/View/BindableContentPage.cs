/*
 * Forwards the page's appearing and disappearing events to its binding context, calling Activate
 * or Deactivate when that context implements INavigable.
 */
using Xamarin.Forms;
using Talsalia.Helpers;

namespace Talsalia.View
{
    public class BindableContentPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null binding context, or one that doesn't implement INavigable, gets no call.
            if (BindingContext is INavigable nav)
            {
                nav.Activate();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is INavigable nav)
            {
                nav.Deactivate();
            }
        }
    }
}
