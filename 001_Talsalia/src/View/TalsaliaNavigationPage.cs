using Xamarin.Forms;

namespace Talsalia.View
{
    /// <summary>
    /// The app's navigation page: a white-on-purple bar above the pages it stacks.
    /// </summary>
    public class TalsaliaNavigationPage : NavigationPage
    {
        public TalsaliaNavigationPage(Page root) : base(root)
        {
            SetDynamicResource(BarBackgroundColorProperty, "TalsaliaPurpleColor");
            BarTextColor = Color.White;
        }
    }
}
