/*
 * Builds the visual tree for one row of a bookings list in code: a ViewCell holding a vertical
 * stack made of a three-column grid and a separator below it. LoadDataTemplate creates every
 * element, sets its layout values and binds the labels to properties of the row's binding context.
 * Colors, a converter and a style are looked up by key through FindResource. FindResource searches
 * the elements in parentValues first and then the application's resources, so a key found on an
 * element wins over an application-wide one. Each call builds new elements, so no view is shared
 * between rows.
 */
using System.Runtime.CompilerServices;
using Talsalia.Common.Logging;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Talsalia.Resource;
using Xamarin.Forms.Xaml;
using Talsalia.Converters;

namespace Talsalia.View {
	public partial class MyBookingsPage : BindableContentPage {
		private sealed partial class BookingCellTemplate {
			internal object LoadDataTemplate(){
				ColumnDefinition columnDefinition;
				ColumnDefinition columnDefinition1;
				ColumnDefinition columnDefinition2;
				RowDefinition rowDefinition;
				Image image;
				Label label;
				Label label1;
				Label label2;
				Label label3;
				Label label4;
				Label label5;
				StackLayout stackLayout;
				StackLayout stackLayout1;
				StackLayout stackLayout2;
				Grid grid;
				BoxView boxView;
				StackLayout stackLayout3;
				ViewCell viewCell;
				// The cell and the outer stack are created first because every element built below
				// is added into this tree. The finished stack becomes the cell's View only at the
				// end.
				viewCell = new ViewCell();
				stackLayout3 = new StackLayout();
				stackLayout3.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				stackLayout3.SetValue(StackLayout.SpacingProperty, (double)0);
				grid = new Grid();
				grid.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				grid.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
				grid.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness((double)0));
				grid.SetValue(Layout.PaddingProperty, new Thickness((double)10));
				grid.SetValue(Grid.ColumnSpacingProperty, (double)0);
				// The row's background color follows the bound IsRunning value, passed through the
				// converter looked up under that key.
				grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsRunning", converter: (IValueConverter)FindResource("InProgressBackgroundColorConverter")));
				// There are three columns. The icon and the time column take only their own width
				// (Auto), and the middle details column takes all remaining width (one star). The
				// single star row fills the cell height.
				grid.ColumnDefinitions.Add(columnDefinition = new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(columnDefinition1 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(columnDefinition2 = new ColumnDefinition { Width = GridLength.Auto });
				grid.RowDefinitions.Add(rowDefinition = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

				image = new Image();
				image.SetValue(Grid.ColumnProperty, 0);
				image.SetValue(Grid.RowProperty, 0);
				image.SetValue(Image.AspectProperty, Aspect.AspectFit);
				image.SetValue(VisualElement.HeightRequestProperty, 24d);
				image.SetValue(VisualElement.WidthRequestProperty, 24d);
				// The 10-unit right margin keeps the 24x24 icon apart from the text column next to
				// it.
				image.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d, 0d, 10d, 0d));
				image.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				image.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
				image.SetValue(Image.SourceProperty, ImageSource.FromFile("clock_icon.png"));
				grid.Children.Add(image);

				stackLayout = new StackLayout();
				stackLayout.SetValue(Grid.ColumnProperty, 1);
				stackLayout.SetValue(Grid.RowProperty, 0);
				stackLayout.SetValue(StackLayout.SpacingProperty, (double)0);
				label = new Label();
				label.SetBinding(Label.TextProperty, "ParkingLotName");
				label.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label)));
				stackLayout.Children.Add(label);

				stackLayout1 = new StackLayout();
				// This stack's binding context is set to ParkingLotAddress, so the two labels
				// inside it resolve AddressLine1 and AddressLine2 on that address object rather
				// than on the row item.
				stackLayout1.SetBinding(BindableObject.BindingContextProperty, "ParkingLotAddress");
				stackLayout1.SetValue(StackLayout.SpacingProperty, (double)2);
				stackLayout1.SetValue(Layout.PaddingProperty, new Thickness(0d, 2d, 0d, 0d));
				label1 = new Label();
				label1.SetBinding(Label.TextProperty, "AddressLine1");
				label1.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
				// The cast unboxes the looked-up value to Color. If FindResource returns null for
				// this key, the cast throws a NullReferenceException while the cell is being
				// built.
				label1.TextColor = (Color)FindResource("FormLabelColor");
				stackLayout1.Children.Add(label1);
				label2 = new Label();
				label2.SetBinding(Label.TextProperty, "AddressLine2");
				label2.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
				label2.TextColor = (Color)FindResource("FormLabelColor");
				stackLayout1.Children.Add(label2);
				stackLayout.Children.Add(stackLayout1);
				grid.Children.Add(stackLayout);

				stackLayout2 = new StackLayout();
				// No row is set here, so this stack takes the default row 0, which is the grid's
				// only row. End alignment pins it to the bottom-right of the cell.
				stackLayout2.SetValue(Grid.ColumnProperty, 2);
				stackLayout2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
				stackLayout2.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
				stackLayout2.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
				stackLayout2.SetValue(StackLayout.SpacingProperty, (double)0);

				label3 = new Label();
				label3.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness((double)0));
				label3.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label)));
				label3.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				label3.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
				label3.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.End);
				label3.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
				label3.TextColor = (Color)FindResource("FormLabelColor");
				// This caption is a fixed localized resource string and is not bound, so it is the
				// same on every row.
				label3.SetValue(Label.TextProperty, TalsaliaResources.ChargingProcessLabelText);
				stackLayout2.Children.Add(label3);

				label4 = new Label();
				label4.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness((double)0));
				// The date line is bound and right-aligned. NoWrap keeps it on one line so the
				// Auto-width column does not grow taller.
				label4.SetBinding(Label.TextProperty, "StartDateString");
				label4.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
				label4.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				label4.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
				label4.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.End);
				label4.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
				label4.TextColor = (Color)FindResource("FormLabelColor");
				stackLayout2.Children.Add(label4);

				label5 = new Label();
				label5.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness((double)0));
				// The start time is the most prominent value in the column: medium size, bold, and
				// in the purple color looked up below.
				label5.SetBinding(Label.TextProperty, "StartTimeString");
				label5.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
				label5.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.End);
				label5.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
				label5.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.End);
				label5.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
				label5.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
				label5.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
				label5.TextColor = (Color)FindResource("TalsaliaPurpleColor");
				stackLayout2.Children.Add(label5);
				grid.Children.Add(stackLayout2);
				stackLayout3.Children.Add(grid);

				boxView = new BoxView();
				// The separator is added after the grid, so it draws as a line under each row.
				boxView.Style = (Style)FindResource("FormSeparator");
				stackLayout3.Children.Add(boxView);
				viewCell.View = stackLayout3;
				return viewCell;
			}

			/// <summary>
			/// Resolves a resource key by walking parentValues in order and returning the first
			/// match in an element's Resources. Entries that are not VisualElements, or that have
			/// no Resources, are skipped.
			/// </summary>
			object FindResource(string key){
				foreach (object parent in parentValues) {
					VisualElement element = parent as VisualElement;
					object value;
					if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
						return value;
				}
				object applicationValue;
				// This is the fallback to application-level resources. It is reached only when no
				// parent element holds the key, and it checks Application.Current and its
				// Resources for null first.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out applicationValue))
					return applicationValue;
				// A miss returns null. The callers cast the result directly, so how a missing key
				// behaves depends on the cast: a null style is accepted, while a null Color
				// throws.
				return null;
			}
		}
	}
}
