using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace Talsalia.View.Pages.Profile
{
	[XamlFilePath("View\\Pages\\Profile\\HistoryPage.xaml")]
	public class HistoryPage : BindableContentPage
	{
		public HistoryPage()
		{
			InitializeComponent();
		}

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			this.LoadFromXaml(typeof(HistoryPage));
		}
	}
}
