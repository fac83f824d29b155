/*
 * Turns a help-category choice into a modal help page and a call-us tap into a phone dial.
 * HelpAction maps a category number to an anchor name and builds the localized help URL from it.
 * It then resets the shared HelpViewModel, hands it the URL and pushes the help page modally. Both
 * actions log an analytics event first and send any exception to crash tracking without showing it
 * to the user.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Talsalia.ViewModel
{
    public class HelpOptionsViewModel : ViewModelBase
    {
        public ICommand CallUsCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        /// <summary>
        /// HelpCommand expects one of these numbers (1 to 4) as its parameter, and GetAnchorName
        /// compares against these fields, so changing a value changes which number opens which
        /// anchor.
        /// </summary>
        public static int THERE_IS_SOMEONE_ON_MY_SPOT = 1;
        public static int I_CAN_NOT_OPEN_THE_GATE = 2;
        public static int I_CAN_NOT_EXIT_THE_GARAGE_ON_FOOT = 3;
        public static int I_CAN_NOT_EXIT_THE_GARAGE_BY_CAR = 4;
        private readonly INavigationService _navigationService;
        private readonly ILocalize _localizeService;
        private readonly IDialer _dialerService;

        public HelpOptionsViewModel(INavigationService navigationService,  ILocalize localizeService, IDialer dialerService) : base()
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _dialerService = dialerService;
            CallUsCommand = new RelayCommand(CallUsAction);
            HelpCommand = new RelayCommand<int>(HelpAction);
        }

        private async void HelpAction(int category)
        {
            Analytics.TrackEvent(AppCenterMessages.HelpOptionsSelectOption, new Dictionary<string, string> { { "Category", category.ToString() } });
            try
            {
                string helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, GetAnchorName(category));
                // The view model is reset and fetched from the container before Url is set, and
                // Url is set before the push, so the pushed page opens with this URL.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                HelpViewModel vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                vm.Url = helpUrl;
                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Compares the number with the four category fields in order and takes the first match.
        /// Any other value, such as 0 or 5, matches none of them and yields an empty anchor name.
        /// </summary>
        private string GetAnchorName(int category)
        {
            string anchorName = string.Empty;
            if (category == THERE_IS_SOMEONE_ON_MY_SPOT)
            {
                anchorName = "ThereIsSomeoneOnMySpot";
            }
            else if (category == I_CAN_NOT_OPEN_THE_GATE)
            {
                anchorName = "ICanNotOpenTheGate";
            }
            else if (category == I_CAN_NOT_EXIT_THE_GARAGE_ON_FOOT)
            {
                anchorName = "ICanNotExitTheGarageOnFoot";
            }
            else if (category == I_CAN_NOT_EXIT_THE_GARAGE_BY_CAR)
            {
                anchorName = "ICanNotExitTheGarageByCar";
            }
            return anchorName;
        }

        private void CallUsAction()
        {
            Analytics.TrackEvent(AppCenterMessages.HelpOptionsCallUs);
            try
            {
                // A failure to dial is only reported to crash tracking; the user sees no message.
                _dialerService.Dial(Settings.CustomerServicePhoneNumber);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
