/*
 * Backs a start screen that offers three choices: register, log in, or browse the map without an
 * account. Each command resets the target screen's view model through the locator and then
 * navigates. A shared busy flag disables all three commands while one of them runs. Activate shows
 * onboarding when a stored setting asks for it, then clears that setting.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Talsalia.Helpers;
using Talsalia.Service.Interface;

namespace Talsalia.ViewModel
{

    public class SignupOrLoginViewModel : ViewModelBase, INavigable
    {
        private bool _isBusy;
        private readonly ILocalize _localize;
        private readonly INavigationService _navigationService;

        public ICommand SignupCommand { get; private set; }
        public ICommand LoginCommand { get; private set; }
        public ICommand SneakPeakCommand { get; private set; }

        public SignupOrLoginViewModel(ILocalize localize, INavigationService navigationService)
        {
            _localize = localize;
            _navigationService = navigationService;
            // Every CanExecute reads IsBusy, so the buttons refresh only when the IsBusy setter
            // raises CanExecuteChanged.
            SignupCommand = new RelayCommand(SignupAction, () => !IsBusy);
            LoginCommand = new RelayCommand(LoginAction, () => !IsBusy);
            SneakPeakCommand = new RelayCommand(SneakPeakAction, () => !IsBusy);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changes, so assigning the same
                // value again raises nothing.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(LoginCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SignupCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SneakPeakCommand);
                }
            }
        }

        /// <summary>
        /// This is async void because RelayCommand takes an Action. The finally block clears IsBusy
        /// once the push completes or throws, and any exception still propagates afterwards.
        /// </summary>
        private async void SignupAction()
        {
            Analytics.TrackEvent("SignUpOrLogin.Register");

            try
            {
                IsBusy = true;

                // Resetting before pushing gives the signup flow a new view model instead of state
                // left from an earlier visit.
                ViewModelLocator.ResetViewModel<SignupViewModel>();
                await _navigationService.PushAsync("SignupStartPage");
            }
            finally
            {
                IsBusy = false;
            }

        }

        private async void LoginAction()
        {
            Analytics.TrackEvent("SignUpOrLogin.Login");

            try
            {
                IsBusy = true;

                ViewModelLocator.ResetViewModel<LoginViewModel>();
                await _navigationService.PushAsync("LoginPage");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This action is synchronous, so IsBusy is set and cleared within a single call.
        /// </summary>
        private void SneakPeakAction()
        {
            Analytics.TrackEvent("SignUpOrLogin.SneakPeek");

            try
            {
                IsBusy = true;

                ViewModelLocator.ResetViewModel<SearchOnMapViewModel>();

                App.GoToMainPage(0);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void DisplayOnBoarding()
        {
            var currentPageKey = _navigationService.CurrentPageKey;
            // Skips the push when onboarding is already the current page, so no second modal copy
            // is stacked.
            if (currentPageKey != "OnBoardingPage")
            {
                ViewModelLocator.ResetViewModel<OnBoardingViewModel>();
                // The push is not awaited, so the code below runs while the page is still opening.
                _navigationService.PushModalAndWrapAsync("OnBoardingPage");
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public void Activate()
        {
            // The setting is cleared right after the push starts, so later activations skip
            // onboarding.
            if (Settings.ShowOnBoarding)
            {
                DisplayOnBoarding();
                Settings.ShowOnBoarding = false;
            }
        }

        public void Deactivate()
        {
        }
    }
}
