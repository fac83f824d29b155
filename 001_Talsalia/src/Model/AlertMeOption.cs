namespace Talsalia.Model
{
    /// <summary>
    /// A reminder choice for a booking: minutes before the planned arrival, 0 for no reminder.
    /// </summary>
    public class AlertMeOption
    {
        public int Value { get; set; }
        public string Text { get; set; }

        public AlertMeOption(int value, string text)
        {
            Value = value;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
