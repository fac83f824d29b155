/*
 * Runs the ongoing-parking screen. The constructor loads the XAML, sets the back-button title and
 * subscribes to the diagram layout's size changes. Each time the page appears, the navigation
 * image wiggles before the base handler runs. Each resize keeps the two diagram shapes square and
 * the same size.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talsalia.Resource;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OngoingParkingPage : BindableContentPage
    {
        public OngoingParkingPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
            
            DiagramLayout.SizeChanged += DiagramLayout_SizeChanged;
        }

        protected override async void OnAppearing()
        {
            // Awaited first, so base.OnAppearing runs only after about 1.4 seconds of animation
            // (seven 200 ms rotations).
            await WiggleAnimationAsync(NavigationImage);

            base.OnAppearing();
        }

        /// <summary>
        /// Each RotateTo sets an absolute angle, so the swings shrink and the final turn to 0
        /// leaves the image upright.
        /// </summary>
        async Task WiggleAnimationAsync(Image image)
        {
            await image.RotateTo(10, 200, Easing.SinInOut);
            await image.RotateTo(-10, 200, Easing.SinInOut);
            await image.RotateTo(20, 200, Easing.SinInOut);
            await image.RotateTo(-15, 200, Easing.SinInOut);
            await image.RotateTo(8, 200, Easing.SinInOut);
            await image.RotateTo(-2, 200, Easing.SinInOut);
            await image.RotateTo(0, 200, Easing.SinInOut);
        }

        void DiagramLayout_SizeChanged(object sender, System.EventArgs e)
        {
            // For example, a 400 by 300 layout gives 300 × 0.9 = 270, so both shapes get 270 by
            // 270 and stay overlaid.
            var smallerDiagramSize = Math.Min(DiagramLayout.Width, DiagramLayout.Height) * 0.9;

            FullCrircle.WidthRequest = smallerDiagramSize;
            FullCrircle.HeightRequest = smallerDiagramSize;

            AlreadyParkedSlice.WidthRequest = smallerDiagramSize;
            AlreadyParkedSlice.HeightRequest = smallerDiagramSize;
        }
    }
}
