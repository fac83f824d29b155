using System;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// The value of the toggle button just picked in a ToggleButtonContainer.
    /// </summary>
    public class ValueSelectedEventArg : EventArgs
    {
        public ValueSelectedEventArg(int selectedValue)
        {
            SelectedValue = selectedValue;
        }

        public int SelectedValue { get; }
    }
}
