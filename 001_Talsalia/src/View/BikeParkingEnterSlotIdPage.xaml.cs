/*
 * Steps focus across three single-character entry boxes: each box's text-changed handler trims its
 * text to one character, then moves focus to the next box once a character is present, or back to
 * the previous box when emptied.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BikeParkingEnterSlotIdPage : BindableContentPage {

        /// <summary>
        /// Characters allowed per box.
        /// </summary>
        private const int MAX_LENGTH = 1;

        public BikeParkingEnterSlotIdPage() {
            InitializeComponent();
        }

        private void Char01TextChanged(object sender, TextChangedEventArgs e) {
            CheckLengthAndGoToNext((Entry)sender, MAX_LENGTH, null, Char02);
        }

        private void Char02TextChanged(object sender, TextChangedEventArgs e) {
            CheckLengthAndGoToNext((Entry)sender, MAX_LENGTH, Char01, Char03);
        }

        private void Char03TextChanged(object sender, TextChangedEventArgs e) {
            CheckLengthAndGoToNext((Entry)sender, MAX_LENGTH, Char02, null);
        }

        private static void CheckLengthAndGoToNext(Entry currentEntry, int expectedLength, Entry previousEntry = null, Entry nextEntry = null) {
            string text = currentEntry.Text;
            // Only the last character is dropped, so typing "B" after "A" leaves "A".
            if(text.Length > expectedLength) {
                text = text.Remove(text.Length - 1);
            }
            // Assigning only on a real change avoids raising TextChanged again needlessly.
            if(currentEntry.Text != text) {
                currentEntry.Text = text;
            }
            if(text.Length == expectedLength && nextEntry != null) {
                nextEntry.Focus();
            }
            // With a limit of one, this fires when the box is cleared.
            if(text.Length < expectedLength && previousEntry != null) {
                previousEntry.Focus();
            }
        }
    }
}
