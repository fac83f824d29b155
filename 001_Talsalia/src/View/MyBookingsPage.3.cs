using Talsalia.Helper;
using Talsalia.Resource;
using Talsalia.ViewModel;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class MyBookingsPage : BindableContentPage
    {
		/// <summary>
		/// Builds one list cell per call: a header label styled and bound to the item's LongName,
		/// with a separator line directly beneath it.
		/// </summary>
		object LoadDataTemplate()
		{
			var __that = new ViewCell();

			var __label = new Label
			{
				Style = FindStyleResource("SettingsBlockHeaderLabelStyle"),
			};

			// A binding with only a Path resolves against the cell's BindingContext, so each cell
			// shows its own item's LongName.
			__label.SetBinding(Label.TextProperty, new Binding {
				Path = "LongName",
			});

			var __stacklayout1 = new StackLayout
			{
				Style = FindStyleResource("SettingsBlockHeaderStyle"),
				Children =
				{
					__label,
				}

			};

			var __boxview = new BoxView
			{
				Style = FindStyleResource("FormHeaderSeparator"),
			};

			// Spacing 0 keeps the separator flush against the header block.
			var __stacklayout0 = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children =
				{
					__stacklayout1,
					__boxview,
				}

			};

			__that.View = __stacklayout0;

			return __that;
		}

		/// <summary>
		/// Checks the page's own Resources first, so a page style overrides an application style
		/// with the same key.
		/// </summary>
		Style FindStyleResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return (Style)value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return (Style)value;
			// Reached when neither dictionary holds the key, so a misspelled style name fails at
			// cell creation.
			throw new KeyNotFoundException("StaticResource not found for key " + key);
		}
    }
}
