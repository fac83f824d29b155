/*
 * Holds the parking position details shown after parking starts or a gate opens, and builds the
 * lead label telling the driver where to park. Init copies the same fields from either result
 * type. The setters of the identification, the floor and the two flags each raise a change for
 * PositionLeadLabelText, because that text is computed from them on every read. Setting the
 * identification also picks a font size from its length, and the close command dismisses the modal
 * page.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Helpers;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System.Resources;
using Talsalia.Resource;
using System.Windows.Input;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;

namespace Talsalia.ViewModel
{
    public class PositionInfoViewModel : ViewModelBase
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private long _reservationId;
        private string _positionIdentification;
        private string _positionImageUrl;
        private int? _floor;
        private string _positionDescription;
        private bool _isIdentificationVisible;
        private bool _hasCustomEntryMessage;
        /// <summary>
        /// Stays 0 until a non-empty identification is set.
        /// </summary>
        private int _identificationTextFontSize;

        #endregion Fields

        #region Commands

        public ICommand CloseCommand { get; private set; }

        #endregion Commands

        #region Constructors

        public PositionInfoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            CloseCommand = new RelayCommand(CloseAction);
        }

        #endregion Constructors

        #region Properties

        public long ReservationId
        {
            get { return _reservationId; }
            set { Set(() => ReservationId, ref _reservationId, value); }
        }
        public string PositionIdentification
        {
            get { return _positionIdentification; }
            set
            {
                // Only an actual change raises the label and recomputes the font size; setting the
                // same value again does nothing.
                if(Set(() => PositionIdentification, ref _positionIdentification, value))
                {
                    RaisePropertyChanged(() => PositionLeadLabelText);

                    // A null or empty identification keeps the previous font size.
                    if(!(String.IsNullOrEmpty(PositionIdentification)))
                    {
                        // The size shrinks as the length grows from 5 to 10; for example, length 7
                        // gives 45 and length 10 gives 31. Lengths below 5 or above 10 get the
                        // default of 70.
                        switch (PositionIdentification.Length)
                        {
                            case 5:
                                IdentificationTextFontSize = 65;
                                break;
                            case 6:
                                IdentificationTextFontSize = 53;
                                break;
                            case 7:
                                IdentificationTextFontSize = 45;
                                break;
                            case 8:
                                IdentificationTextFontSize = 40;
                                break;
                            case 9:
                                IdentificationTextFontSize = 35;
                                break;
                            case 10:
                                IdentificationTextFontSize = 31;
                                break;
                            default:
                                IdentificationTextFontSize = 70;
                                break;
                        }
                    }

                }
            }
        }
        public string PositionImageUrl
        {
            get { return _positionImageUrl; }
            set { Set(() => PositionImageUrl, ref _positionImageUrl, value); }
        }
        public int? Floor
        {
            get { return _floor; }
            set
            {
                if(Set(() => Floor, ref _floor, value))
                {
                    RaisePropertyChanged(() => PositionLeadLabelText);
                }
            }
        }
        public string PositionDescription
        {
            get { return _positionDescription; }
            set { Set(() => PositionDescription, ref _positionDescription, value); }
        }
        /// <summary>
        /// Computed on each read and never stored. With the identification visible, it formats the
        /// identification into a park-here text, using the with-floor text only when Floor is set
        /// and not 0. For example, floor 2 uses the with-floor text, while floor 0 or null uses the
        /// plain one. With it hidden, the text depends only on HasCustomEntryMessage.
        /// </summary>
        public string PositionLeadLabelText
        {
            get
            {
                if (IsIdentificationVisible)
                {
                    if (Floor != null
                        && Floor != 0)
                    {
                        return String.Format(
                            TalsaliaResources.PleaseParkYourCarWithFloorLabelText,
                            Floor,
                            PositionIdentification);
                    }
                    else
                    {

                        return String.Format(
                            TalsaliaResources.PleaseParkYourCarLabelText,
                            PositionIdentification);
                    }
                }
                else
                {
                    if (HasCustomEntryMessage)
                    {
                        return TalsaliaResources.PleaseParkYourCarToAnyTalsaliaSpot;
                    }
                    else
                    {
                        return TalsaliaResources.PleaseParkYourCarToAnyFreeSpot;
                    }
                }
            }
        }
        /// <summary>
        /// Chooses between the position-specific texts and the generic any-spot texts in
        /// PositionLeadLabelText.
        /// </summary>
        public bool IsIdentificationVisible
        {
            get { return _isIdentificationVisible; }
            set
            {
                if (Set(() => IsIdentificationVisible, ref _isIdentificationVisible, value))
                {
                    RaisePropertyChanged(() => PositionLeadLabelText);
                }
            }
        }
        public bool HasCustomEntryMessage
        {
            get { return _hasCustomEntryMessage; }
            set
            {
                if (Set(() => HasCustomEntryMessage, ref _hasCustomEntryMessage, value))
                {
                    RaisePropertyChanged(() => PositionLeadLabelText);
                }
            }
        }
        /// <summary>
        /// Size for the identification text, set in this class only through the
        /// PositionIdentification setter.
        /// </summary>
        public int IdentificationTextFontSize
        {
            get { return _identificationTextFontSize; }
            set { Set(() => IdentificationTextFontSize, ref _identificationTextFontSize, value); }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Copies the start-parking result into the properties; a null result throws
        /// ArgumentNullException. Each dependent setter raises the lead label again, so the last
        /// raise carries the final values.
        /// </summary>
        public void Init(ParkingStartResultDto startParkingResult)
        {
            if (startParkingResult == null)
            {
                throw new ArgumentNullException(nameof(startParkingResult), "StartParkingResult should not be null!");
            }

            PositionIdentification = startParkingResult.PositionIdentification;
            ReservationId = ReservationId;
            Floor = startParkingResult.PositionFloor;
            PositionImageUrl = startParkingResult.PositionImageUrl;
            PositionDescription = startParkingResult.PositionDescription;
            IsIdentificationVisible = startParkingResult.IsIdentificationVisible;
            HasCustomEntryMessage = startParkingResult.HasCustomEntryMessage;
        }

        /// <summary>
        /// Same copying as the other overload, for a gate-opening result that carries the same
        /// position fields.
        /// </summary>
        public void Init(PassOpenGateResultDto startParkingResult)
        {
            if (startParkingResult == null)
            {
                throw new ArgumentNullException(nameof(startParkingResult), "StartParkingResult should not be null!");
            }

            PositionIdentification = startParkingResult.PositionIdentification;
            ReservationId = ReservationId;
            Floor = startParkingResult.PositionFloor;
            PositionImageUrl = startParkingResult.PositionImageUrl;
            PositionDescription = startParkingResult.PositionDescription;
            IsIdentificationVisible = startParkingResult.IsIdentificationVisible;
            HasCustomEntryMessage = startParkingResult.HasCustomEntryMessage;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Closes the page by popping the modal stack, matching how the page is shown.
        /// </summary>
        private async void CloseAction()
        {
            await _navigationService.PopModalAsync();
        }

        #endregion Private Methods
    }
}
