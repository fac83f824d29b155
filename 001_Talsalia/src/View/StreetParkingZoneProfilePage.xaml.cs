/*
 * Code-behind for a page whose slider handler snaps any dragged value onto one of five fixed
 * stops.
 */
using Plugin.DeviceInfo;
using Plugin.Share;
using Xamarin.Forms;
using Talsalia.Model;
using Talsalia.ViewModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Share.Abstractions;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StreetParkingZoneProfilePage : BindableContentPage
    {
        public StreetParkingZoneProfilePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each band maps to one stop, e.g. 50 lies between 40 and 70 and becomes 55; every stop
        /// lies inside its own band, so the change event raised by the assignment maps it back to
        /// itself.
        /// </summary>
        void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider) sender;
            if (e.NewValue < 17.5)
            {
                slider.Value = 0;
            }
            else if (e.NewValue >= 17.5 && e.NewValue < 40)
            {
                slider.Value = 32.5;
            }
            else if (e.NewValue >= 40 && e.NewValue < 70)
            {
                slider.Value = 55;
            }
            else if (e.NewValue >= 70 && e.NewValue < 92.5)
            {
                slider.Value = 77.5;
            }
            else
            {
                // Anything from 92.5 upward, including values above 110, snaps to 110.
                slider.Value = 110;
            }
        }
    }
}
