/*
 * Holds the user's editable personal profile for data binding, and every stored property raises
 * change notifications through MvvmLight's Set, which returns true only when the value actually
 * changes. An instance is either empty, from the parameterless constructor, or filled from a
 * ProfilePersonalDto, which also sets the read-only identity and balance fields. Pages edit the
 * properties, call ValidateProfilePersonalData to fill the per-field messages, and call ToDto for
 * the save request once it returns true. FullName, UnpaidDebts, HasUnpaidDebts and IsEmailEditable
 * have no fields and are recomputed from the stored values on each read.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// The user's personal data as edited on the personal settings page. A negative balance is the
    /// user's unpaid debt.
    /// </summary>
    public class ProfilePersonalModel : ObservableObject
    {
        /// <summary>
        /// A null validation message means the field passed its last check;
        /// ValidateProfilePersonalData sets all four of these on every call.
        /// </summary>
        private string _firstName;
        private string _firstNameValidationMessage;
        private string _lastName;
        private string _lastNameValidationMessage;
        private string _email;
        private string _emailValidationMessage;
        private string _phoneNumber;
        private string _phoneNumberValidationMessage;
        private bool _isPhoneValidated;
        private LanguageItemModel _selectedLanguage;
        private bool _isMarketingMessagingEnabled;
        private bool _isTalsaliaInformationMessagingEnabled;

        /// <summary>
        /// These three have private setters and are set only by the DTO constructor, so an empty
        /// model has null ids and a zero balance.
        /// </summary>
        public string ShortId { get; private set; }
        public string OAuthProvider { get; private set; }
        public float CurrentBalance { get; private set; }

        /// <summary>
        /// The languages the app is translated to.
        /// </summary>
        public List<LanguageItemModel> Languages { get; private set; }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // FullName has no setter of its own, so it is re-announced here when a name really
                // changes; without this, bindings to FullName would keep showing the old name.
                if (Set(() => FirstName, ref _firstName, value))
                {
                    RaisePropertyChanged(() => FullName);
                }
            }
        }

        public string FirstNameValidationMessage
        {
            get { return _firstNameValidationMessage; }
            set { Set(() => FirstNameValidationMessage, ref _firstNameValidationMessage, value); }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (Set(() => LastName, ref _lastName, value))
                {
                    RaisePropertyChanged(() => FullName);
                }
            }
        }

        public string LastNameValidationMessage
        {
            get { return _lastNameValidationMessage; }
            set { Set(() => LastNameValidationMessage, ref _lastNameValidationMessage, value); }
        }

        public string Email
        {
            get { return _email; }
            set { Set(() => Email, ref _email, value); }
        }

        public string EmailValidationMessage
        {
            get { return _emailValidationMessage; }
            set { Set(() => EmailValidationMessage, ref _emailValidationMessage, value); }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { Set(() => PhoneNumber, ref _phoneNumber, value); }
        }

        public string PhoneNumberValidationMessage
        {
            get { return _phoneNumberValidationMessage; }
            set { Set(() => PhoneNumberValidationMessage, ref _phoneNumberValidationMessage, value); }
        }

        /// <summary>
        /// Copied from the profile; neither the validation nor ToDto reads or changes it.
        /// </summary>
        public bool IsPhoneValidated
        {
            get { return _isPhoneValidated; }
            set { Set(() => IsPhoneValidated, ref _isPhoneValidated, value); }
        }

        public LanguageItemModel SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { Set(() => SelectedLanguage, ref _selectedLanguage, value); }
        }

        public bool IsMarketingMessagingEnabled
        {
            get { return _isMarketingMessagingEnabled; }
            set { Set(() => IsMarketingMessagingEnabled, ref _isMarketingMessagingEnabled, value); }
        }

        public bool IsTalsaliaInformationMessagingEnabled
        {
            get { return _isTalsaliaInformationMessagingEnabled; }
            set { Set(() => IsTalsaliaInformationMessagingEnabled, ref _isTalsaliaInformationMessagingEnabled, value); }
        }

        /// <summary>
        /// Users who signed up through Facebook or Apple keep the e-mail address of that account.
        /// </summary>
        public bool IsEmailEditable => string.IsNullOrWhiteSpace(OAuthProvider);

        /// <summary>
        /// In Hungarian the family name comes first.
        /// </summary>
        public string FullName => Settings.UserLanguage == "hu"
            ? $"{LastName} {FirstName}".Trim()
            : $"{FirstName} {LastName}".Trim();

        /// <summary>
        /// Turns a negative balance into a positive debt amount: a balance of -12.5 gives 12.5,
        /// while 30 or 0 gives 0.
        /// </summary>
        public float UnpaidDebts => CurrentBalance < 0 ? -CurrentBalance : 0;

        /// <summary>
        /// True only when the balance is strictly below zero.
        /// </summary>
        public bool HasUnpaidDebts => UnpaidDebts > 0;

        public ProfilePersonalModel()
        {
            // Each instance builds its own list, and "en" comes first because the DTO constructor
            // falls back to the first entry; SelectedLanguage is always taken from this list, so
            // it is one of these same instances.
            Languages = new List<LanguageItemModel>
            {
                new LanguageItemModel("en", TalsaliaResources.LanguageEn),
                new LanguageItemModel("hu", TalsaliaResources.LanguageHu)
            };
        }

        /// <summary>
        /// The profile's language is selected; without one, the app's language; else English.
        /// </summary>
        public ProfilePersonalModel(ProfilePersonalDto profile) : this()
        {
            // These use the property setters, so the two name assignments also raise FullName
            // notifications.
            ShortId = profile.ShortId;
            OAuthProvider = profile.OAuthProvider;
            CurrentBalance = profile.CurrentBalance;
            FirstName = profile.FirstName;
            LastName = profile.LastName;
            Email = profile.Email;
            PhoneNumber = profile.PhoneNumber;
            IsPhoneValidated = profile.IsPhoneValidated;
            IsMarketingMessagingEnabled = profile.IsMarketingMessagingEnabled;
            IsTalsaliaInformationMessagingEnabled = profile.IsTalsaliaInformationMessagingEnabled;

            // A null language falls back to Settings.UserLanguage and then to "en", and the code
            // is lower-cased before the lookup. For example, "HU" becomes "hu" and picks the
            // Hungarian entry. An unknown code such as "de", or an empty string (which ?? does not
            // replace), matches nothing and falls to Languages.First(), which is English.
            var language = (profile.Language ?? Settings.UserLanguage ?? "en").ToLowerInvariant();
            SelectedLanguage = Languages.FirstOrDefault(l => l.Code == language) ?? Languages.First();
        }

        /// <summary>
        /// Names, e-mail and phone number are required, and the e-mail and the phone number must
        /// be well formed. Each field shows its own message; a valid field clears it.
        /// </summary>
        public bool ValidateProfilePersonalData()
        {
            // The four checks run one after another with no early return, so every message is
            // refreshed even when an earlier field fails. A value made only of whitespace counts
            // as missing.
            FirstNameValidationMessage = string.IsNullOrWhiteSpace(FirstName) ? TalsaliaResources.ValidationMessageRequired : null;
            LastNameValidationMessage = string.IsNullOrWhiteSpace(LastName) ? TalsaliaResources.ValidationMessageRequired : null;

            // The format check runs only on a non-blank value, so a blank e-mail shows the
            // "required" message rather than the "invalid" one.
            if (string.IsNullOrWhiteSpace(Email))
            {
                EmailValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else
            {
                EmailValidationMessage = ValidatorHelper.IsValidEmail(Email) ? null : TalsaliaResources.ValidationMessageEmailIsInvalid;
            }

            // The phone number follows the same pattern: "required" when blank, and the format
            // message only when something was typed.
            if (string.IsNullOrWhiteSpace(PhoneNumber))
            {
                PhoneNumberValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else
            {
                PhoneNumberValidationMessage = ValidatorHelper.IsValidPhoneNumber(PhoneNumber) ? null : TalsaliaResources.ValidationMessagePhoneNumberInvalid;
            }

            // Reads back the messages just set, so the result is true only when all four fields
            // passed.
            return FirstNameValidationMessage == null
                && LastNameValidationMessage == null
                && EmailValidationMessage == null
                && PhoneNumberValidationMessage == null;
        }

        /// <summary>
        /// Trimming happens only here, and a null value stays null through ?.; a null
        /// SelectedLanguage sends a null Language. ShortId, OAuthProvider, CurrentBalance and
        /// IsPhoneValidated are not part of the request.
        /// </summary>
        public ProfilePersonalSaveRequestDto ToDto()
        {
            return new ProfilePersonalSaveRequestDto
            {
                FirstName = FirstName?.Trim(),
                LastName = LastName?.Trim(),
                Email = Email?.Trim(),
                PhoneNumber = PhoneNumber?.Trim(),
                Language = SelectedLanguage?.Code,
                IsMarketingMessagingEnabled = IsMarketingMessagingEnabled,
                IsTalsaliaInformationMessagingEnabled = IsTalsaliaInformationMessagingEnabled
            };
        }
    }
}
