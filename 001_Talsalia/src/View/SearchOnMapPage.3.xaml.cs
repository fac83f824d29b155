/*
 * Builds two Xamarin.Forms DataTemplates in code for this page. The first renders a list row with
 * an icon beside a bold title and a subtitle. The second renders a framed, tappable icon. Both
 * return ViewCells whose controls bind to properties of each item's binding context, so any item
 * exposing IconFileName (and, for the first template, Title and SubTitle) can be shown. Tapping
 * the framed icon both runs a command taken from the application's "Locator" resource and raises
 * the page's Pin_Tapped handler.
 */
using Talsalia.Model;
using Talsalia.View.Controls;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SearchOnMapPage : BindableContentPage
    {
        private DataTemplate CreateSearchResultTemplate()
        {
            // The factory lambda runs for every cell created, so each row gets its own controls,
            // and its bindings resolve against that row's item.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                StackLayout vsl = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(15,0,0,0),
                    Spacing= 3
                };

                Image icon = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    HeightRequest = 20
                };
                // The path is a plain string, so renaming the item property is not caught at
                // compile time, unlike the nameof path in the locate template.
                icon.SetBinding(Image.SourceProperty, "IconFileName");
                vsl.Children.Add(icon);


                // This vertical stack fills the width left after the 20-unit icon and 3-unit
                // spacing, and its zero spacing keeps the subtitle directly under the title.
                StackLayout sl = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5, 3,3, 3),
                    Spacing= 0
                };

                Label titleLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),FontAttributes=FontAttributes.Bold, HorizontalOptions= LayoutOptions.FillAndExpand };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                sl.Children.Add(titleLabel);
                Label subTitleLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand };
                subTitleLabel.SetBinding(Label.TextProperty, "SubTitle");
                sl.Children.Add(subTitleLabel);

                vsl.Children.Add(sl);

                return new ViewCell
                {
                    View = vsl
                    
                };
            });

            return dataTemplate;
        }

        private DataTemplate CreateLocateTemplate()
        {
            return new DataTemplate(() =>
            {
                ExtendedFrame CurrentLocateFrame = new ExtendedFrame();

                Image locateImage = new Image {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions= LayoutOptions.Center,
                    VerticalOptions=LayoutOptions.Center,
                    HeightRequest=30,
                    WidthRequest=30
                };
                // nameof only fixes the path text, so the item needs a property with this name,
                // whatever its type.
                locateImage.SetBinding(Image.SourceProperty, nameof(GateAnnotation.IconFileName));
                CurrentLocateFrame.Content= locateImage;

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // The explicit source makes the command path resolve against the "Locator"
                // resource rather than against the cell's item.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SearchOnMapVM.PassOpenGateCommand", source: Application.Current.Resources["Locator"]));
                // The "." path passes the bound item itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The Tapped event fires alongside the command, so each tap runs both.
                tapGesture.Tapped += Pin_Tapped;
                CurrentLocateFrame.GestureRecognizers.Add(tapGesture);

                // The cast requires this resource to exist and be a Color, or creating a cell
                // throws.
                CurrentLocateFrame.OutlineColor = (Color)Application.Current.Resources["TalsaliaBorderColor"];
                CurrentLocateFrame.HasShadow = false;
                // The chained assignment makes the frame 50 by 50, and zero padding leaves the
                // 30-unit image centred inside it.
                CurrentLocateFrame.WidthRequest = CurrentLocateFrame.HeightRequest =50;
                CurrentLocateFrame.HorizontalOptions = LayoutOptions.CenterAndExpand;
                CurrentLocateFrame.VerticalOptions = LayoutOptions.Start;
                CurrentLocateFrame.Margin = new Thickness(0, 0, 0, 10);
                CurrentLocateFrame.Padding = new Thickness(0);
                CurrentLocateFrame.BackgroundColor = Color.White;

                return new ViewCell
                {
                    View = CurrentLocateFrame
                };
            });
        }
    }
}
