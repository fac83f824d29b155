/*
 * Holds the read-only summary of one finished charging session for a details page. Init copies
 * charger, status and invoice data from a ChargingProcessStatusResultDto into bindable properties
 * and totals the invoice rows. Activate refreshes IsModal, so CloseCommand, through CloseAction,
 * pops the page from whichever navigation stack it was shown on.
 */
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class ChargingDetailsViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;

        private bool _isBusy;
        private long _chargerId;
        private long _chargingProcessId;
        private string _chargerIdentification;
        private string _positionIdentification;
        private int _chargerMaxPower;
        private float _totalPower;
        private string _chargerPlugType;
        private float _totalPrice;
        private DateTime _chargeStart;
        private DateTime _chargeEnd;
        private bool _isCableAttached;
        private string _stopReason;

        /// <summary>
        /// Created once in the constructor and afterwards only cleared and refilled by Init, so a
        /// view bound to it keeps observing the same collection instance.
        /// </summary>
        private ObservableCollection<ChargingInvoiceRow> _invoiceRows;
        private float _totalGrossAmount;
        private bool _hasInvoiceRows;
        private bool _isCostBearedByCompany;
        private string _companyName;

        public ICommand CloseCommand { get; private set; }

        public ChargingDetailsViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            _invoiceRows = new ObservableCollection<ChargingInvoiceRow>();

            CloseCommand = new RelayCommand(CloseAction);
        }

        public bool IsBusy { get => _isBusy; private set => Set(() => IsBusy, ref _isBusy, value); }
        public long ChargerId { get => _chargerId; set => Set(() => ChargerId, ref _chargerId, value); }
        public long ChargingProcessId { get => _chargingProcessId; set => Set(() => ChargingProcessId, ref _chargingProcessId, value); }
        public string ChargerIdentification { get => _chargerIdentification; set => Set(() => ChargerIdentification, ref _chargerIdentification, value); }
        public string PositionIdentification { get => _positionIdentification; set => Set(() => PositionIdentification, ref _positionIdentification, value); }
        public int ChargerMaxPower { get => _chargerMaxPower; set => Set(() => ChargerMaxPower, ref _chargerMaxPower, value); }
        public float TotalPower { get => _totalPower; set => Set(() => TotalPower, ref _totalPower, value); }
        public string ChargerPlugType { get => _chargerPlugType; set => Set(() => ChargerPlugType, ref _chargerPlugType, value); }
        public float TotalPrice { get => _totalPrice; set => Set(() => TotalPrice, ref _totalPrice, value); }
        public DateTime ChargeStart { get => _chargeStart; set => Set(() => ChargeStart, ref _chargeStart, value); }
        public DateTime ChargeEnd { get => _chargeEnd; set => Set(() => ChargeEnd, ref _chargeEnd, value); }
        public bool IsCableAttached { get => _isCableAttached; set => Set(() => IsCableAttached, ref _isCableAttached, value); }
        public string StopReason { get => _stopReason; set => Set(() => StopReason, ref _stopReason, value); }

        public ObservableCollection<ChargingInvoiceRow> InvoiceRows { get => _invoiceRows; set => Set(() => InvoiceRows, ref _invoiceRows, value); }
        public float TotalGrossAmount { get => _totalGrossAmount; set => Set(() => TotalGrossAmount, ref _totalGrossAmount, value); }

        /// <summary>
        /// Asks the navigation service whether ChargingDetailsPage sits on the modal stack; any
        /// exception is reported to App Center and the property then reads false.
        /// </summary>
        public bool IsModal
        {
            get
            {
                bool isModal = false;
                try
                {
                    isModal = _navigationService.IsModal("ChargingDetailsPage");
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
                return isModal;
            }
        }

        public bool HasInvoiceRows { get => _hasInvoiceRows; set => Set(() => HasInvoiceRows, ref _hasInvoiceRows, value); }
        public bool IsCostBearedByCompany { get => _isCostBearedByCompany; set => Set(() => IsCostBearedByCompany, ref _isCostBearedByCompany, value); }
        public string CompanyName { get => _companyName; set => Set(() => CompanyName, ref _companyName, value); }

        /// <summary>
        /// Picks the pop that matches how the page was shown; when IsModal fell back to false after
        /// an error, the normal PopAsync is used.
        /// </summary>
        private async void CloseAction()
        {
            if (IsModal)
            {
                await _navigationService.PopModalAsync();
            }
            else
            {
                await _navigationService.PopAsync();
            }
        }

        /// <summary>
        /// Fills every display property from dto and rebuilds the invoice list; dto, dto.Charger
        /// and dto.Status must all be non-null or the calls throw.
        /// </summary>
        public void Init(ChargingProcessStatusResultDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto), "ChargingProcessDetails should not be null!");
            }

            ChargerId = dto.Charger.ChargerId;
            ChargerIdentification = dto.Charger.Identification;
            PositionIdentification = dto.Charger.PositionIdentification;
            ChargerMaxPower = dto.Charger.Power;
            TotalPower = dto.Status.TotalPower;
            ChargerPlugType = dto.Charger.PlugType.ToDisplayName();
            TotalPrice = dto.Status.CurrentPrice;
            ChargeStart = dto.Status.ChargeStart;
            // ChargeEnd must already hold a value, because reading Value on an empty nullable
            // throws InvalidOperationException, so only a finished session can be shown.
            ChargeEnd = dto.Status.ChargeEnd.Value;
            IsCableAttached = dto.Charger.IsCableAttached;
            StopReason = dto.Status.StopReason.ToDisplayName();

            // Total and rows are reset first so a second Init with another dto does not add onto
            // the previous session's figures.
            TotalGrossAmount = 0;
            InvoiceRows.Clear();
            // A null row list hides the invoice section, while an empty but non-null list still
            // sets HasInvoiceRows to true with a total of 0.
            if (dto.InvoiceRows != null) {
                HasInvoiceRows = true;
                foreach(var row in dto.InvoiceRows)
                {
                    // Each title gets its amount and unit appended, e.g. Title "Energy", Amount
                    // 12.5 and Unit "kWh" become "Energy (12.5 kWh)".
                    InvoiceRows.Add(new ChargingInvoiceRow
                    {
                        InvoiceRowId = row.InvoiceRowId, 
                        GrossAmount = row.GrossAmount,
                        Title = $"{row.Title} ({row.Amount} {row.Unit})"
                    });
                    // Gross amounts are summed as float, e.g. rows of 3.5 and 1.25 give a
                    // TotalGrossAmount of 4.75.
                    TotalGrossAmount += row.GrossAmount;
                }
            }
            else
            {
                HasInvoiceRows = false;
            }

            // The company is optional: CompanyName stays null when dto.Company is null.
            IsCostBearedByCompany = dto.PaymentMode == PaymentMode.COMPANY;
            CompanyName = dto.Company?.Name;
        }

        public void Activate()
        {
            // IsModal is computed on each read rather than stored, so its change is raised on
            // every activation to make bindings re-read it after navigation.
            RaisePropertyChanged(() => IsModal);
        }

        public void Deactivate()
        {
        }
    }
}
