/*
 * Builds, in code, the cell shown for an expired booking: the lot name sits on the left and a
 * right-hand column holds a fixed expired caption above the end date and time. Text comes from
 * bindings to ParkingLotName, EndDateString and EndTimeString, resolved against the cell's
 * BindingContext. Colours and the separator style are dynamic resources, so they follow resource
 * dictionary changes after the cell is created.
 */
using Talsalia.Resource;
using Talsalia.Services;
using Talsalia.Utilities;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyBookingsPage : BindableContentPage
	{
		public MyBookingsPage ()
		{
			// Loads the compiled XAML content; it must run before any XAML-declared element is
			// used.
			InitializeComponent ();
		}

		private sealed partial class ExpiredBookingTemplate
		{
			internal object LoadDataTemplate()
			{
				var parkingLotNameLabel = new Label
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
				};
				// These attached values apply only once the label joins the grid below; column 0
				// is the star column, so the name takes whatever width the status column leaves.
				Grid.SetColumn(parkingLotNameLabel, 0);
				Grid.SetRow(parkingLotNameLabel, 0);
				// The path is matched by name at runtime, so renaming the property breaks the
				// binding without an exception.
				parkingLotNameLabel.SetBinding(Label.TextProperty, "ParkingLotName");

				var expiredLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.End,
					VerticalTextAlignment = TextAlignment.End,
					LineBreakMode = LineBreakMode.NoWrap,
					Text = TalsaliaResources.ExpiredPassLabelText
				};
				expiredLabel.SetDynamicResource(Label.TextColorProperty, "FormLabelColor");

				var endDateLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.End,
					VerticalTextAlignment = TextAlignment.End,
					LineBreakMode = LineBreakMode.NoWrap
				};
				endDateLabel.SetDynamicResource(Label.TextColorProperty, "FormLabelColor");
				endDateLabel.SetBinding(Label.TextProperty, "EndDateString");

				var endTimeLabel = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.End,
					VerticalTextAlignment = TextAlignment.End,
					LineBreakMode = LineBreakMode.NoWrap
				};
				endTimeLabel.SetBinding(Label.TextProperty, "EndTimeString");
				endTimeLabel.SetDynamicResource(Label.TextColorProperty, "FormLabelColor");

				var endStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.EndAndExpand
				};
				// Date is added before time, so they read left to right in that order.
				endStack.Children.Add(endDateLabel);
				endStack.Children.Add(endTimeLabel);

				// Zero spacing keeps the caption and the date line tight together.
				var statusStack = new StackLayout
				{
					Spacing = 0,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				Grid.SetColumn(statusStack, 1);
				Grid.SetRow(statusStack, 0);
				statusStack.Children.Add(expiredLabel);
				statusStack.Children.Add(endStack);

				var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(15, 10, 10, 10),
					Padding = new Thickness(0)
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				// The Auto column sizes to its widest no-wrap label, so a long date widens it and
				// narrows the name column.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				grid.Children.Add(parkingLotNameLabel);
				grid.Children.Add(statusStack);

				var separator = new BoxView();
				separator.SetDynamicResource(VisualElement.StyleProperty, "FormSeparator");

				var rootStack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0
				};
				rootStack.Children.Add(grid);
				// The separator follows the grid, drawing a line under every row.
				rootStack.Children.Add(separator);

				return new ViewCell { View = rootStack };
			}
		}
	}
}
