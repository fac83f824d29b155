/*
 * A DatePicker that invalidates its measurement whenever Date changes, so layout can resize it to
 * fit the new date.
 */
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    public class AutoWidthDatePicker : DatePicker
    {
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == DatePicker.DateProperty.PropertyName)
            {
                this.InvalidateMeasure();    
            }
        }
    }
}
