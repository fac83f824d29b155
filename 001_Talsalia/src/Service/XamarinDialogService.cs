/*
 * Implements the MVVM Light dialog interface with Xamarin.Forms alerts, shown on whichever page
 * the supplied factory returns at the moment of each call. When no page is available, every method
 * shows nothing and skips its callback. The confirm dialog then returns false.
 */
using GalaSoft.MvvmLight.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Talsalia.Service
{
    public class XamarinDialogService : IDialogService
    {
        /// <summary>
        /// Called on every dialog request rather than once, so each alert appears on the page that
        /// is current at that moment.
        /// </summary>
        private readonly Func<Page> _page;

        public XamarinDialogService(Func<Page> page)
        {
            _page = page;
        }

        /// <summary>
        /// The callback runs only after the user closes the alert, because DisplayAlert is awaited
        /// first.
        /// </summary>
        public async Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            Page page = _page();
            if (page != null) {
                await page.DisplayAlert(title, message, buttonText);
                if (afterHideCallback != null)
                {
                    afterHideCallback();
                }
            }
        }

        public async Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            Page page = _page();
            if (page != null)
            {
                // Only the exception's Message is shown. A null error throws
                // NullReferenceException once a page has been found.
                await page.DisplayAlert(title, error.Message, buttonText);
                if (afterHideCallback != null)
                {
                    afterHideCallback();
                }
            }
        }

        public async Task ShowMessage(string message, string title)
        {
            Page page = _page();
            if (page != null)
            {
                await page.DisplayAlert(title, message, "OK");
            }
        }

        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            Page page = _page();
            if (page != null)
            {
                await page.DisplayAlert(title, message, buttonText);
                if (afterHideCallback != null)
                {
                    afterHideCallback();
                }
            }
        }

        /// <summary>
        /// Returns true when the confirm button is pressed and passes that same value to the
        /// callback. With no page, it returns false without calling the callback.
        /// </summary>
        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            Page page = _page();
            bool result = false;
            if (page != null)
            {
                result = await page.DisplayAlert(title, message, buttonConfirmText, buttonCancelText);
                if (afterHideCallback != null)
                {
                    afterHideCallback(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Behaves exactly like the two-argument ShowMessage, with a fixed "OK" button and no
        /// callback.
        /// </summary>
        public async Task ShowMessageBox(string message, string title)
        {
            Page page = _page();
            if (page != null)
            {
                await page.DisplayAlert(title, message, "OK");
            }
        }
    }
}
