/*
 * Loads the user's bank cards, balance, payment mode and billing data from a ProfilePaymentDto.
 * The settings page edits the card choice and the billing fields through bindable properties. The
 * model then checks those fields and builds the save request. Each checked billing field has a
 * paired validation message property that ValidatePaymentData fills for the page to show. The
 * billing address's id and country code sit in private fields the page cannot change, so ToDto
 * sends them back as loaded. ToDto checks nothing itself, so the data should be validated before
 * it is called.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Model;

namespace Talsalia.Model
{
    /// <summary>
    /// The user's bank cards and billing data as edited on the payment settings page. A negative
    /// balance is the user's unpaid debt.
    /// </summary>
    public class ProfilePaymentModel : ObservableObject
    {
        private ObservableCollection<BankCard> _bankCardList;
        private BankCard _currentBankCard;
        private BankCard _originalCurrentBankCard;
        private bool _invoiceRequired;
        private string _billingCompanyName;
        /// <summary>
        /// Each of these message fields is null while its field is valid and holds the required
        /// text otherwise.
        /// </summary>
        private string _billingCompanyNameValidationMessage;
        private string _billingTaxNumber;
        private string _billingTaxNumberValidationMessage;
        private string _billingAddressZipCode;
        private string _billingAddressZipCodeValidationMessage;
        private string _billingAddressCity;
        private string _billingAddressCityValidationMessage;
        private string _billingAddressStreetName;
        private string _billingAddressStreetNameValidationMessage;
        private string _billingAddressHouseNumber;

        /// <summary>
        /// Not bound to the page. They keep the loaded address's id and country code, or 0 and null
        /// when the profile had no address, so the saved address carries them unchanged.
        /// </summary>
        private long _billingAddressId;
        private string _billingAddressCountryCode;

        /// <summary>
        /// Set only by the DTO constructor and returned as is by ToDto.
        /// </summary>
        public float CurrentBalance { get; private set; }
        public PaymentMode PaymentMode { get; private set; }

        public ObservableCollection<BankCard> BankCardList
        {
            get { return _bankCardList; }
            set { Set(() => BankCardList, ref _bankCardList, value); }
        }

        public BankCard CurrentBankCard
        {
            get { return _currentBankCard; }
            set { Set(() => CurrentBankCard, ref _currentBankCard, value); }
        }

        /// <summary>
        /// The card the server has as current, which is the one charged; CurrentBankCard is the
        /// choice on the page until it is saved.
        /// </summary>
        public BankCard OriginalCurrentBankCard
        {
            get { return _originalCurrentBankCard; }
            set { Set(() => OriginalCurrentBankCard, ref _originalCurrentBankCard, value); }
        }

        /// <summary>
        /// Changing this does not rerun validation; messages already shown stay until
        /// ValidatePaymentData runs again.
        /// </summary>
        public bool InvoiceRequired
        {
            get { return _invoiceRequired; }
            set { Set(() => InvoiceRequired, ref _invoiceRequired, value); }
        }

        public string BillingCompanyName
        {
            get { return _billingCompanyName; }
            set { Set(() => BillingCompanyName, ref _billingCompanyName, value); }
        }

        public string BillingCompanyNameValidationMessage
        {
            get { return _billingCompanyNameValidationMessage; }
            set { Set(() => BillingCompanyNameValidationMessage, ref _billingCompanyNameValidationMessage, value); }
        }

        public string BillingTaxNumber
        {
            get { return _billingTaxNumber; }
            set { Set(() => BillingTaxNumber, ref _billingTaxNumber, value); }
        }

        public string BillingTaxNumberValidationMessage
        {
            get { return _billingTaxNumberValidationMessage; }
            set { Set(() => BillingTaxNumberValidationMessage, ref _billingTaxNumberValidationMessage, value); }
        }

        public string BillingAddressZipCode
        {
            get { return _billingAddressZipCode; }
            set { Set(() => BillingAddressZipCode, ref _billingAddressZipCode, value); }
        }

        public string BillingAddressZipCodeValidationMessage
        {
            get { return _billingAddressZipCodeValidationMessage; }
            set { Set(() => BillingAddressZipCodeValidationMessage, ref _billingAddressZipCodeValidationMessage, value); }
        }

        public string BillingAddressCity
        {
            get { return _billingAddressCity; }
            set { Set(() => BillingAddressCity, ref _billingAddressCity, value); }
        }

        public string BillingAddressCityValidationMessage
        {
            get { return _billingAddressCityValidationMessage; }
            set { Set(() => BillingAddressCityValidationMessage, ref _billingAddressCityValidationMessage, value); }
        }

        public string BillingAddressStreetName
        {
            get { return _billingAddressStreetName; }
            set { Set(() => BillingAddressStreetName, ref _billingAddressStreetName, value); }
        }

        public string BillingAddressStreetNameValidationMessage
        {
            get { return _billingAddressStreetNameValidationMessage; }
            set { Set(() => BillingAddressStreetNameValidationMessage, ref _billingAddressStreetNameValidationMessage, value); }
        }

        public string BillingAddressHouseNumber
        {
            get { return _billingAddressHouseNumber; }
            set { Set(() => BillingAddressHouseNumber, ref _billingAddressHouseNumber, value); }
        }

        /// <summary>
        /// Example: a balance of -1500 gives 1500 unpaid; a balance of 0 or 200 gives 0.
        /// </summary>
        public float UnpaidDebts => CurrentBalance < 0 ? -CurrentBalance : 0;

        public ProfilePaymentModel()
        {
            _bankCardList = new ObservableCollection<BankCard>();
        }

        /// <summary>
        /// The card the profile names as current is selected on the page; none is when it names
        /// no listed card.
        /// </summary>
        public ProfilePaymentModel(ProfilePaymentDto payment) : this()
        {
            CurrentBalance = payment.CurrentBalance;
            PaymentMode = payment.PaymentMode;

            if (payment.BankCards != null)
            {
                foreach (var bankCard in payment.BankCards)
                {
                    BankCardList.Add(new BankCard(bankCard));
                }
            }

            // The card is matched by id, so the selection is one of the listed card objects. When
            // no listed card has that id, nothing is selected.
            CurrentBankCard = BankCardList.FirstOrDefault(b => b.BankCardInfoId == payment.CurrentBankCardId);
            // Both properties start out as the same object. A later choice on the page changes
            // only CurrentBankCard, so the two can be compared to see whether the card was
            // switched.
            OriginalCurrentBankCard = CurrentBankCard;

            InvoiceRequired = payment.InvoiceRequired;
            BillingCompanyName = payment.BillingCompanyName;
            BillingTaxNumber = payment.BillingTaxNumber;
            // Without an address, the visible address fields stay null and the id stays 0. ToDto
            // still sends an address object built from those values.
            if (payment.BillingCompanyAddress != null)
            {
                _billingAddressId = payment.BillingCompanyAddress.AddressId;
                _billingAddressCountryCode = payment.BillingCompanyAddress.CountryCode;
                BillingAddressZipCode = payment.BillingCompanyAddress.ZipCode;
                BillingAddressCity = payment.BillingCompanyAddress.City;
                BillingAddressStreetName = payment.BillingCompanyAddress.StreetName;
                BillingAddressHouseNumber = payment.BillingCompanyAddress.HouseNumber;
            }
        }

        /// <summary>
        /// An invoice needs the company's name, tax number and address (zip code, city and
        /// street); without an invoice nothing is required. Each field shows its own message.
        /// </summary>
        public bool ValidatePaymentData()
        {
            // Every field is checked even after one fails, so all messages appear at once. When no
            // invoice is required, Required returns null for each field and every message is
            // cleared.
            BillingCompanyNameValidationMessage = Required(BillingCompanyName);
            BillingTaxNumberValidationMessage = Required(BillingTaxNumber);
            BillingAddressZipCodeValidationMessage = Required(BillingAddressZipCode);
            BillingAddressCityValidationMessage = Required(BillingAddressCity);
            BillingAddressStreetNameValidationMessage = Required(BillingAddressStreetName);

            // The data is valid only when none of the five fields has a message; the house number
            // is not among them.
            return BillingCompanyNameValidationMessage == null
                && BillingTaxNumberValidationMessage == null
                && BillingAddressZipCodeValidationMessage == null
                && BillingAddressCityValidationMessage == null
                && BillingAddressStreetNameValidationMessage == null;
        }

        public ProfilePaymentSaveRequestDto ToDto()
        {
            // Text fields are trimmed, with nulls kept as null. The address object is always
            // included, even when InvoiceRequired is false, and every card goes back through its
            // own ToDto.
            return new ProfilePaymentSaveRequestDto
            {
                InvoiceRequired = InvoiceRequired,
                BillingCompanyName = BillingCompanyName?.Trim(),
                BillingTaxNumber = BillingTaxNumber?.Trim(),
                CurrentBankCardId = CurrentBankCard?.BankCardInfoId,
                BillingCompanyAddress = new AddressDto
                {
                    AddressId = _billingAddressId,
                    CountryCode = _billingAddressCountryCode,
                    ZipCode = BillingAddressZipCode?.Trim(),
                    City = BillingAddressCity?.Trim(),
                    StreetName = BillingAddressStreetName?.Trim(),
                    HouseNumber = BillingAddressHouseNumber?.Trim()
                },
                BankCards = BankCardList.Select(b => b.ToDto()).ToList(),
                PaymentMode = PaymentMode
            };
        }

        /// <summary>
        /// Example: with InvoiceRequired true, a null, empty or all-space value gives the required
        /// message and any other text gives null. With it false, every value gives null.
        /// </summary>
        private string Required(string value)
        {
            return InvoiceRequired && string.IsNullOrWhiteSpace(value) ? TalsaliaResources.ValidationMessageRequired : null;
        }
    }
}
