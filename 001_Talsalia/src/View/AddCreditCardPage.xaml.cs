/*
 * Runs a bank card registration web page and watches where its web view navigates. When a
 * navigation lands on the view model's success, fail or non-blank abort URL, it reads the order id
 * from that URL's query string and hands it to the view model's polling command. Pressing back
 * asks for confirmation instead of leaving.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
	public partial class AddCreditCardPage : BindableContentPage
	{
		public AddCreditCardPage()
		{
			InitializeComponent ();
		}

		private void MyWebView_Navigated(object sender, WebNavigatedEventArgs e)
		{
			var viewModel = this.BindingContext as AddCreditCardViewModel;
			if (viewModel.BankCardRegistrationUrlModel != null)
			{
				// Prefix matching lets redirects that carry query parameters still match. A blank
				// abort URL is skipped because every URL starts with an empty string.
				if (e.Url.StartsWith(viewModel.BankCardRegistrationUrlModel.SuccessUrl)
				 || e.Url.StartsWith(viewModel.BankCardRegistrationUrlModel.FailUrl)
				 || (!string.IsNullOrWhiteSpace(viewModel.BankCardRegistrationUrlModel.AbortUrl)
				 && e.Url.StartsWith(viewModel.BankCardRegistrationUrlModel.AbortUrl)))
				{
					Uri uri = new Uri(e.Url);
					var queryParams = uri.QueryStringParameters();
					string orderId = queryParams[viewModel.BankCardRegistrationUrlModel.IdParameter];
					if (viewModel != null && viewModel.StartPollingCommand.CanExecute(orderId))
					{
						viewModel.StartPollingCommand.Execute(orderId);
					}
				}
			}
		}

		void MyWebView_Navigating(object sender, WebNavigatingEventArgs e)
		{
		}

		protected override bool OnBackButtonPressed()
		{
			var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
			Task<bool> dialog = dialogService.ShowMessage(TalsaliaResources.ConfirmSkipAddBankCardText, TalsaliaResources.ConfirmationText, TalsaliaResources.SkipButtonText.ToUpperInvariant(), TalsaliaResources.CancelButtonText.ToUpperInvariant(), _ => { });
			// The continuation runs on the captured UI context so that popping the modal page
			// happens on the UI thread.
			dialog.ContinueWith(async (task) =>
			{
				if (task.Result)
				{
					if (this.Navigation.ModalStack.Count > 0)
					{
						await this.Navigation.PopModalAsync();
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
			// Returning true cancels the default back navigation, so the page closes only when the
			// dialog is confirmed.
			return true;
		}
	}
}
