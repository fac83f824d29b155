/*
 * Builds the coupon settings page: the constructor puts the current coupon count in the title
 * before loading the XAML layout, and a helper builds a template that shows each item's Image as a
 * small cropped thumbnail.
 */
using Talsalia.ViewModel;
using Talsalia.Model;
using Talsalia.Resx;
using Talsalia.Network;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using static Talsalia.Model.TalsaliaSettings;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsCouponsPage : ContentPage
    {
        public SettingsCouponsPage()
        {
            // The count is read once, here; with 3 coupons the title becomes the localized text
            // followed by " 3".
            Title = AppResources.View_SettingsCouponsPage_Title + " " + TalsaliaController.Coupons.Coupons.Count;
            InitializeComponent();
        }

        private DataTemplate CreateCouponImageTemplate()
        {
            // The factory runs for each rendered item, so every item gets its own Image and
            // StackLayout.
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                // The path is resolved against each item's BindingContext, so items need a
                // property named Image.
                image.SetBinding(Image.SourceProperty, "Image");

                return new StackLayout
                {
                    Padding = new Thickness(5, 0),
                    Children = { image }
                };
            });
        }
    }
}
