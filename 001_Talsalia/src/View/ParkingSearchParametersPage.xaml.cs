/*
 * Code-behind for the parking search page that chains focus between pickers. Picking OTHER_IN_MINS
 * in a start or end parking selector opens that side's date picker, and closing a date picker
 * opens its time picker. Every focus move is posted to the main thread, and a picker that is
 * already focused is unfocused before Focus is called again.
 */
using Talsalia.Resource;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingSearchParametersPage : ContentPage
    {
        public ParkingSearchParametersPage()
        {
            InitializeComponent();

            // Sets the back button title that pages pushed on top of this one show for returning
            // here.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);

            /*
             * When a date picker loses focus, the matching time picker is focused,
             * so the date and the time are chosen one after the other.
             */
            EndDatePicker.Unfocused += EndDatePicker_Unfocused;
            StartDatePicker.Unfocused += StartDatePicker_Unfocused;
        }

        private void StartDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // Queuing the work runs the focus change after this Unfocused event has been handled,
            // not inside it.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (StartTimePicker != null)
                {
                    // Unfocusing a picker that is already focused means Focus is then called on a
                    // picker that is not focused.
                    if (StartTimePicker.IsFocused == true)
                    {
                        StartTimePicker.Unfocus();
                    }
                    StartTimePicker.Focus();
                }
            });
        }

        private void EndDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (EndTimePicker != null)
                {
                    if (EndTimePicker.IsFocused == true)
                    {
                        EndTimePicker.Unfocus();
                    }
                    EndTimePicker.Focus();
                }
            });
        }

        private void EndParking_ValueSelected(object sender, Controls.ValueSelectedEventArg e)
        {
            // Only OTHER_IN_MINS moves focus to the end date picker; any other selected value
            // leaves focus unchanged.
            if (e.SelectedValue == ParkingSearchParametersViewModel.OTHER_IN_MINS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (EndDatePicker.IsFocused == true)
                    {
                        EndDatePicker.Unfocus();
                    }
                    EndDatePicker.Focus();
                });
            }
        }

        private void StartParking_ValueSelected(object sender, Controls.ValueSelectedEventArg e)
        {
            // Mirrors EndParking_ValueSelected for the start date picker.
            if (e.SelectedValue == ParkingSearchParametersViewModel.OTHER_IN_MINS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (StartDatePicker.IsFocused == true)
                    {
                        StartDatePicker.Unfocus();
                    }
                    StartDatePicker.Focus();
                });
            }
        }
    }
}
