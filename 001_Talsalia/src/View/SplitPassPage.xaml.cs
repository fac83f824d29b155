/*
 * Defines a Xamarin.Forms content page whose layout comes entirely from its paired XAML file.
 */
using System.Runtime.CompilerServices;
using System.Timers;
using Talsalia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("View\\SplitPassPage.xaml")]
	public partial class SplitPassPage : ContentPage
	{
		public SplitPassPage()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
