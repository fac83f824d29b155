/*
 * Turns toggles of each car's instant-parking and chargeable switches into commands on
 * VehiclesViewModel, which is resolved from SimpleIoc when the page is built. Both handlers follow
 * the same steps. They ignore the toggle while the view model is busy, when the switch has no
 * bound car, or when the car already has the new value. Otherwise they run the on or off command
 * only if CanExecute allows it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalaSoft.MvvmLight.Ioc;

using Talsalia.Resource;
using Talsalia.Model;
using Talsalia.Messages;
using Talsalia.ViewModel.Profile;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclesPage : BindableContentPage
    {
        private readonly VehiclesViewModel _vm;

        public VehiclesPage()
        {
            InitializeComponent();
            _vm = SimpleIoc.Default.GetInstance<VehiclesViewModel>();

            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        void Instant_Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (_vm.IsBusy)
                return;

            // The sender is cast without a check, so the handler expects to be attached only to
            // Switch controls bound to a Car.
            var senderSwitch = (Switch)sender;

            if (senderSwitch.BindingContext == null)
                return;

            var senderCar = (Car)senderSwitch.BindingContext;

            // Skips toggles raised when the switch is set to a value the car already holds, so a
            // command runs only for a real change.
            if (senderCar.IsInstantParkingEnabled == e.Value)
                return;

            if (e.Value)
            {
                if (_vm.TurnOnInstantParkingCommand.CanExecute(senderCar))
                {
                    _vm.TurnOnInstantParkingCommand.Execute(senderCar);
                }
            }
            else
            {
                if(_vm.TurnOffInstantParkingCommand.CanExecute(senderCar))
                {
                    _vm.TurnOffInstantParkingCommand.Execute(senderCar);
                }
            }
        }

        void Chargeable_Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (_vm.IsBusy)
                return;

            var senderSwitch = (Switch)sender;

            if (senderSwitch.BindingContext == null)
                return;

            var senderCar = (Car)senderSwitch.BindingContext;

            if (senderCar.IsChargeable == e.Value)
                return;

            if (e.Value)
            {
                if (_vm.TurnOnChargeableCommand.CanExecute(senderCar))
                {
                    _vm.TurnOnChargeableCommand.Execute(senderCar);
                }
            }
            else
            {
                if (_vm.TurnOffChargeableCommand.CanExecute(senderCar))
                {
                    _vm.TurnOffChargeableCommand.Execute(senderCar);
                }
            }
        }
    }
}
