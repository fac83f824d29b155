/*
 * Lets the user pick a license-plate country from a searchable list and reports the choice by
 * message. Init fills Countries and preselects the given code. SearchAction rebuilds the list from
 * all countries on each query and keeps the current selection if it still appears.
 * SelectLicensePlateCountryAction pops the page and then sends a LicensePlateCountrySelected
 * message with the chosen code. IsBusy and SelectedLicensePlateCountry both feed the select
 * command's CanExecute, so their setters raise its change notice.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class LicensePlateCountryPickerViewModel : ViewModelBase
    {
        public ICommand SelectLicensePlateCountryCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                // The notice is raised only on a real change, so the select button disables while
                // a selection is running and enables again afterwards.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SelectLicensePlateCountryCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        private ObservableCollection<LicensePlateCountryItemModel> _countries;
        public ObservableCollection<LicensePlateCountryItemModel> Countries
        {
            get
            {
                return _countries;
            }
            set
            {
                Set(() => Countries, ref _countries, value);
            }
        }

        private LicensePlateCountryItemModel _selectedLicensePlateCountry;
        public LicensePlateCountryItemModel SelectedLicensePlateCountry
        {
            get
            {
                return _selectedLicensePlateCountry;
            }
            set
            {
                if(Set(() => SelectedLicensePlateCountry, ref _selectedLicensePlateCountry, value))
                    SelectLicensePlateCountryCommand.RaiseCanExecuteChangedOnCommand();
            }
        }
        private string _filter;
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                Set(() => Filter, ref _filter, value);
            }
        }

        private readonly INavigationService _navigationService;
        private readonly ILocalize _localizeService;

        public LicensePlateCountryPickerViewModel(INavigationService navigationService, ILocalize localizeService)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            // Countries starts empty here, and Init adds to it without clearing it first.
            _countries = new ObservableCollection<LicensePlateCountryItemModel>();

            // Enabled only when no selection is running and a country is chosen.
            SelectLicensePlateCountryCommand = new RelayCommand(SelectLicensePlateCountryAction,
                () => !IsBusy && SelectedLicensePlateCountry != null);

            SearchCommand = new RelayCommand<string>(SearchAction);
        }

        public void Init(string selectedCountryCode)
        {
            var countries = GetAllCountries();
            foreach (var country in countries)
            {
                Countries.Add(country);
            }

            if (!string.IsNullOrWhiteSpace(selectedCountryCode))
            {
                // The code match ignores case, so "d" selects an entry whose code is "D". A code
                // with no match leaves nothing selected.
                var selectedCountry = Countries.FirstOrDefault(c => c.LicensePlateCode.ToUpperInvariant() == selectedCountryCode.ToUpperInvariant());
                if (selectedCountry != null)
                {
                    SelectedLicensePlateCountry = selectedCountry;
                }
            }
        }

        /// <summary>
        /// Builds one item per entry of LicensePlateCodes.Codes. The entry's value becomes the
        /// plate code, and its key looks up the country name in the CountryCodes resources for the
        /// current UI culture, falling back to parent cultures.
        /// </summary>
        private IList<LicensePlateCountryItemModel> GetAllCountries()
        {
            var result = new List<LicensePlateCountryItemModel>();
            ResourceManager rManager = new ResourceManager(typeof(Resource.CountryCodes));
            ResourceSet resourceSet = rManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
            foreach (KeyValuePair<string, string> entry in LicensePlateCodes.Codes)
            {
                result.Add(new LicensePlateCountryItemModel(entry.Value, resourceSet.GetString(entry.Key)));
            }
            return result;
        }

        /// <summary>
        /// Always filters the full list rather than the current one, so both narrowing and widening
        /// a query work. The match is case-insensitive on name or code: a query "an" keeps any
        /// country whose name or code contains "an". An empty or whitespace query restores all
        /// countries.
        /// </summary>
        private void SearchAction(string searchParameter)
        {
            // The code is captured here because the selection is set to null further down, before
            // the list is rebuilt.
            var selectedCountryCode = SelectedLicensePlateCountry?.LicensePlateCode;

            var allCountries = GetAllCountries();
            IEnumerable<LicensePlateCountryItemModel> filteredCountries = null;
            if (!string.IsNullOrWhiteSpace(searchParameter))
            {
                filteredCountries = allCountries.Where(c => c.CountryName.ToLowerInvariant().Contains(searchParameter.ToLowerInvariant()) || 
                c.LicensePlateCode.ToLowerInvariant().Contains(searchParameter.ToLowerInvariant()));
            }
            else
            {
                filteredCountries = allCountries;
            }
            Countries.Clear();
            SelectedLicensePlateCountry = null;
            foreach (var country in filteredCountries)
            {
                Countries.Add(country);
                // This is an exact, case-sensitive code match. The country is reselected only if
                // it survives the filter; otherwise the selection stays null and the select
                // command stays disabled.
                if (country.LicensePlateCode == selectedCountryCode)
                {
                    SelectedLicensePlateCountry = country;
                }
            }
        }

        private async void SelectLicensePlateCountryAction()
        {
            try
            {
                IsBusy = true;
                if (SelectedLicensePlateCountry != null)
                {
                    // The message is sent only after the pop completes, and the code is read from
                    // SelectedLicensePlateCountry after the await.
                    await _navigationService.PopAsync();
                    MessagingCenter.Send(
                        new LicensePlateCountrySelectedMessage() { CountryCode = SelectedLicensePlateCountry.LicensePlateCode },
                        "LicensePlateCountrySelected");
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
