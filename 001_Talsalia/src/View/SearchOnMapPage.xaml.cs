/*
 * Code-behind for a map search page. The constructor wires the search bar and pinned list events.
 * Tap handlers play a short shrink-and-restore animation on a tapped frame or panel grid, and
 * typed text goes to the search bar's command only while the device is online. The view model
 * comes from the SimpleIoc default container, not the BindingContext, and drives street parking
 * start and back button handling.
 */
using System;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.View.Controls;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Ioc;
using Plugin.Connectivity;
using Talsalia.Resource;

namespace Talsalia.View
{
    public partial class SearchOnMapPage : BindableContentPage
    {
        public SearchOnMapPage()
        {
            InitializeComponent();
            Search.TextChanged += Search_TextChangedAsync;
            PinnedPasses.ItemSelected += PinnedPasses_ItemSelected;
#pragma warning disable CS0252, CS0253
            // Only Android gets a fixed search bar height of 45; other platforms keep the height
            // set elsewhere.
            if (Device.RuntimePlatform == Device.Android)
            {
                Search.HeightRequest = 45;
            }
#pragma warning restore CS0252, CS0253
        }

        void PinnedPasses_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at once lets the same row be tapped again and fire
            // ItemSelected anew.
            PinnedPasses.SelectedItem = null; // remove selection
        }

        async void Pin_Tapped(object sender, EventArgs e)
        {
            var frame = sender as ExtendedFrame;
            // The running-animation check stops quick repeated taps from stacking scale
            // animations; each pulse takes 100 ms, 50 ms down to 0.95 and 50 ms back to 1.
            if (frame != null && frame.CanExecuteGestureCommand() && !frame.AnimationIsRunning("ScaleTo"))
            {
                await frame.ScaleTo(0.95, 50, Easing.CubicOut);
                await frame.ScaleTo(1, 50, Easing.CubicOut);
            }
        }

        async void CurrentReservationPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, CurrentReservationGrid);
        }

        async void CurrentStreetParkingPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, CurrentStreetParkingGrid);
        }

        async void CurrentChargingProcessPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, CurrentChargingProcessGrid);
        }

        async void GoToRegistrationPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, GoToRegistrationGrid);
        }

        async void CompleteRegistrationPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, CompleteRegistrationGrid);
        }

        async void NegativeBalanceWarningPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, NegativeBalanceWarningGrid);
        }

        async void ExpiredBankCardWarningPanel_Tapped(object sender, EventArgs e)
        {
            await AnimatePanel(sender as ExtendedFrame, ExpiredBankCardWarningGrid);
        }

        /// <summary>
        /// Gesture availability is checked on the tapped frame, but the animation and its running
        /// check apply to the given grid, so the whole panel content pulses.
        /// </summary>
        async Task AnimatePanel(ExtendedFrame frame, Grid grid)
        {
            if (frame != null && frame.CanExecuteGestureCommand() && !grid.AnimationIsRunning("ScaleTo"))
            {
                await grid.ScaleTo(0.95, 50, Easing.CubicOut);
                await grid.ScaleTo(1, 50, Easing.CubicOut);
            }
        }

        private async void Search_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            var searchBar = (SearchBar)sender;

            // When offline, the alert is awaited before the text is cleared, so the field empties
            // only after the user dismisses it.
            if (!CrossConnectivity.Current.IsConnected && searchBar != null)
            {
                await DisplayAlert(TalsaliaResources.ErrorText, TalsaliaResources.ConnectionErrorNoInternet, "OK");
                searchBar.Text = string.Empty;
            }
            else if (searchBar != null && searchBar.SearchCommand != null && searchBar.SearchCommand.CanExecute(e.NewTextValue))
            {
                // The command gets the new text only when CanExecute accepts that exact value.
                searchBar.SearchCommand.Execute(e.NewTextValue);
            }
        }

        void SearchResultList_OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Unfocusing after a result is picked takes focus off the search bar.
            Search.Unfocus();
        }

		void ParkingZoneCode_Completed(object sender, EventArgs e)
		{
            // If street parking cannot start yet, focus returns to the zone code entry so the user
            // can keep typing.
            var viewModel = SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();
            if (viewModel.StartStreetParkingCommand.CanExecute(null))
            {
                viewModel.StartStreetParkingCommand.Execute(null);
            }
            else
            {
                ParkingZoneCode.Focus();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var viewModel = SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();
            // Back first leaves search mode; otherwise exit confirmation runs. Both paths return
            // true, so default back navigation never runs.
            if (viewModel.IsSearchModeEnabled)
            {
                viewModel.IsSearchModeEnabled = false;
                Search.Unfocus();

                return true;
            }

            App.ConfirmExit();
            return true;
        }
    }
}
