/*
 * Keeps three diagram views square, sized to 90% of the diagram layout's shorter side, recomputed
 * each time that layout resizes.
 */
using System;
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendParkingPage : ContentPage
    {
        public ExtendParkingPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);

            // Sizing happens in the handler because the layout's Width and Height are not known
            // yet during construction.
            DiagramLayout.SizeChanged += DiagramLayout_SizeChanged;
        }

        void DiagramLayout_SizeChanged(object sender, EventArgs e)
        {
            // For example, a 400 by 600 layout gives 360 for every view.
            var minSize = Math.Min(DiagramLayout.Width, DiagramLayout.Height) * 0.9;

            FullCrircle.WidthRequest = minSize;
            FullCrircle.HeightRequest = minSize;

            AlreadyParkedSlice.WidthRequest = minSize;
            AlreadyParkedSlice.HeightRequest = minSize;

            AddedParkingSlice.WidthRequest = minSize;
            AddedParkingSlice.HeightRequest = minSize;
        }
    }
}
