using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;

namespace Talsalia.Helpers {
    /// <summary>
    /// Extensions methods for command to make it easier to use commands in ViewModels.
    /// </summary>
    public static class CommandExtensions {
        /// <summary>
        /// This method raises the can execute changed event of a command.
        /// </summary>
        /// <param name="command">Command to raise the can execute changed event on.</param>
        public static void RaiseCanExecuteChangedOnCommand(this ICommand command) {
            //the following check is here to be able to mock Command in unit tests because the mock Framework (Moq) 
            //does not support mocking of abstract class and sealed classes like RelayCommand
            var relayCommand = command as RelayCommand;
            // Only RelayCommand instances are raised; any other ICommand is ignored without error.
            if (relayCommand != null) {
                // Posted to the main thread, so this may be called from background threads; it
                // returns before handlers run.
                Device.BeginInvokeOnMainThread(() => {
                    relayCommand.RaiseCanExecuteChanged();
                });
            }
        }
    }
}
