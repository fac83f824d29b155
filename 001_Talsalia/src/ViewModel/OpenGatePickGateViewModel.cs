using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// Opens a gate of a running reservation without ending it (walking in or out). The caller
    /// resets this view model, sets ReservationId, adds the gates to GateIdentificationList and
    /// pushes the page; picking a gate opens it and returns to the ongoing parking page.
    /// </summary>
    public class OpenGatePickGateViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IParkingService _parkingService;
        readonly IDialogService _dialogService;
        readonly IDialer _dialerService;

        bool _isBusy;
        ObservableCollection<string> _gateIdentificationList;
        string _selectedGateIdentification;
        long _reservationId;

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// The gate identification comes in as the command parameter.
        /// </summary>
        public ICommand GateSelectCommand { get; private set; }

        public OpenGatePickGateViewModel(
            INavigationService navigationService,
            IParkingService parkingService,
            IDialogService dialogService,
            IDialer dialerService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // Callers add to this list right after GetInstance, so it must exist from the start.
            _gateIdentificationList = new ObservableCollection<string>();

            CancelCommand = new RelayCommand(CancelAction);
            GateSelectCommand = new RelayCommand<string>(GateSelectAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(() => IsBusy, ref _isBusy, value);
        }

        public ObservableCollection<string> GateIdentificationList
        {
            get => _gateIdentificationList;
            set => Set(() => GateIdentificationList, ref _gateIdentificationList, value);
        }

        public string SelectedGateIdentification
        {
            get => _selectedGateIdentification;
            set => Set(() => SelectedGateIdentification, ref _selectedGateIdentification, value);
        }

        public long ReservationId
        {
            get => _reservationId;
            set => Set(() => ReservationId, ref _reservationId, value);
        }

        async void CancelAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenGatePickGateCancel);

            // The page stays while a gate request is in flight.
            if (IsBusy)
                return;

            await _navigationService.PopAsync();
        }

        async void GateSelectAction(string gateIdentification)
        {
            Analytics.TrackEvent(AppCenterMessages.OpenGatePickGateSelect, new Dictionary<string, string>
            {
                { "ReservationId", ReservationId.ToString() },
                { "GateIdentification", gateIdentification }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                OpenGateResultDto result = await _parkingService.OpenGateAsync(Settings.SessionTicket, ReservationId, gateIdentification);

                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        // The gate is open and the parking goes on, so the driver is taken back to
                        // the ongoing parking page.
                        IsBusy = false;
                        await _navigationService.PopAsync();
                    }
                    else if (result.ErrorCode == "error_open_gate_loop")
                    {
                        // Nothing support could do about a car still on the loop: close only.
                        await _dialogService.ShowError(
                            ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                            TalsaliaResources.OpenGateFailedMessageText,
                            TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                            () => { });
                    }
                    else
                    {
                        await OfferCallToSupport(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode));
                    }
                }
                else
                {
                    await OfferCallToSupport(ServerErrorMessages.GetLocalizedMessage("error_unknown"));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Shows the error with a call button; the open-gate result carries no company number, so
        /// the app-wide customer service is dialled.
        /// </summary>
        async Task OfferCallToSupport(string message)
        {
            var confirmed = await _dialogService.ShowMessage(
                message,
                TalsaliaResources.OpenGateFailedMessageText,
                TalsaliaResources.HelpOptionCallAsButtonText,
                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                c => { });

            if (confirmed)
            {
                try
                {
                    _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }
    }
}
