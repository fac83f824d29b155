/*
 * Edits the user's list of cars in settings and saves it to the server. CarData holds the list and
 * the selected car, and property changes on it or on its current car set IsDirty. IsDirty and
 * IsBusy together decide whether SaveCommand can run. Adding and editing push a separate page and
 * then subscribe to a MessagingCenter message; its handler applies the result to CarData.CarList
 * locally and gives new cars negative temporary ids. Deleting asks for confirmation and removes
 * the car locally. SaveAction sends the whole list through IProfileService and leaves the page on
 * success, and Cleanup drops both message subscriptions.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Exceptions;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    public class SettingsCarViewModel : ViewModelBase, INavigable
    {
        #region fields
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly GalaSoft.MvvmLight.Views.IDialogService _dialogService;

        private bool _isBusy;
        private bool _isDirty;

        private ProfileCarsModel _carData;

        private string _errorMessage;
        #endregion

        #region Constructor
        public SettingsCarViewModel(INavigationService navigationService, IProfileService profileService, GalaSoft.MvvmLight.Views.IDialogService dialogService)
            {
            // The service instances are provided by through IoC and are already initilalised

            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            // Save needs both "not busy" and unsaved changes; the other commands need only "not
            // busy". The IsBusy and IsDirty setters raise CanExecuteChanged so that bound controls
            // refresh.
            SaveCommand = new RelayCommand(SaveAction, () => !IsBusy && IsDirty, false);

            AddNewCarCommand = new RelayCommand(AddNewCarAction, () => !IsBusy, false);
            EditCarCommand = new RelayCommand(EditCarAction, () => !IsBusy, false);
            DeleteCarCommand = new RelayCommand(DeleteCarAction, () => !IsBusy, false);

            DisplayHelpCommand = new RelayCommand<string>(DisplayHelpAction, _ => !IsBusy, false);
        }

        #endregion

        #region Properties: IsBusy & IsDirty & Etc.

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changed, so CanExecuteChanged is
                // raised only on real transitions.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SaveCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(AddNewCarCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(DeleteCarCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(DisplayHelpCommand);
                }
            }
        }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (Set(() => IsDirty, ref _isDirty, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SaveCommand);
                }
            }
        }

        public ProfileCarsModel CarData
        {
            get => _carData;
            set
            {
                // The old model is unhooked before Set replaces the field. Otherwise its handlers
                // would stay attached, and changes to a model no longer shown would still mark
                // this view model dirty.
                if (_carData != null)
                {
                    _carData.PropertyChanged -= CarData_PropertyChanged;

                    if (_carData.CurrentCar != null)
                    {
                        // Unhook any car properties as well.
                        _carData.CurrentCar.PropertyChanged -= CarData_PropertyChanged;
                    }
                }

                Set(() => CarData, ref _carData, value);

                if (_carData != null)
                {
                    // Hooks both the model and the car that is current at the moment of
                    // assignment, so an edit to either one marks the screen dirty.
                    _carData.PropertyChanged += CarData_PropertyChanged;

                    if (_carData.CurrentCar != null)
                    {
                        // Hook up changes to any car properties as well.
                        _carData.CurrentCar.PropertyChanged += CarData_PropertyChanged;
                    }
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }
        #endregion

        #region PropertyChanged Methods

        private void CarData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change sets IsDirty, whatever the property's name. Within this class
            // the flag goes back to false only after a successful save.
            IsDirty = true;
        }
        #endregion

        #region Bindable Commands

        public ICommand SaveCommand { get; private set; }

        public ICommand AddNewCarCommand { get; private set; }

        public ICommand EditCarCommand { get; private set; }

        public ICommand DeleteCarCommand { get; private set; }

        public ICommand DisplayHelpCommand { get; private set; }

        private async void AddNewCarAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCarAdd);

            // Returns early if another action is still running, since async void actions can
            // overlap.
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // Evil hack!!!! set the view model on the page to be pushed 

                ViewModelLocator.ResetViewModel<AddNewCarViewModel>();
                var vm = SimpleIoc.Default.GetInstance<AddNewCarViewModel>();
                vm.Init(CarData.CarList);

                await _navigationService.PushAsync("AddNewCarPage");

                // Unsubscribing first keeps exactly one handler for this instance even when Add is
                // used repeatedly. Without it, each use would add another handler, and a single
                // message would add the car several times.
                MessagingCenter.Unsubscribe<CarRegistrationMessage>(this, "CarRegistrationComplete");
                // The handler runs later, when the message arrives, and takes busy again while it
                // changes the list. The plate and country code from the message are upper-cased
                // with the invariant culture.
                MessagingCenter.Subscribe<CarRegistrationMessage>(this, "CarRegistrationComplete", m =>
                {
                    try
                    {
                        IsBusy = true;

                        var newCar = new Car();

                        // Has to be negative because this represents a temp Id.
                        long idToUse = -1;
                        // Temporary ids count down from -1. With ids 12, -1 and -2 in the list,
                        // the minimum is -2 and the new car gets -3; with no negative id present,
                        // the new car gets -1.
                        if (CarData.CarList.Any(c => c.CarId < 0))
                        {
                            // find first negativeId minus 1
                            idToUse = CarData.CarList.Min(c => c.CarId) - 1;
                        }

                        newCar.CarId = idToUse;

                        newCar.LicensePlate = m.LicensePlate.ToUpperInvariant();
                        newCar.LicensePlateCountry = m.LicensePlateCountryCode.ToUpperInvariant();
                        newCar.CarType = m.CarType;

                        CarData.CarList.Add(newCar);
                        CarData.CurrentCar = newCar;

                        // Clear old error messages
                        ErrorMessage = null;
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Busy is released once the push call has returned, not when the add page closes.
                // The later message handler sets and clears busy on its own.
                IsBusy = false;
            }
        }

        private async void EditCarAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCarEdit);

            // The null-conditional access makes the action return quietly when there is no model
            // or no selected car.
            var currentCar = CarData?.CurrentCar;
            if (IsBusy || currentCar == null) return;

            try
            {
                IsBusy = true;

                // Evil hack!!!! set the view model on the page to be pushed 
                ViewModelLocator.ResetViewModel<EditCarViewModel>();

                var vm = SimpleIoc.Default.GetInstance<EditCarViewModel>();

                // The edit view model receives a new Car built from the current one, not the
                // instance held in the list.
                var carClone = new Car(CarData.CurrentCar);
                vm.Init(carClone, CarData.CarList);

                await _navigationService.PushAsync("EditCarPage");

                // Uses the same unsubscribe-then-subscribe pattern as adding, so one message
                // updates the list only once.
                MessagingCenter.Unsubscribe<CarEditMessage>(this, "CarEditComplete");
                MessagingCenter.Subscribe<CarEditMessage>(this, "CarEditComplete", m =>
                {
                    try
                    {
                        IsBusy = true;

                        // The edited car is found by the id carried in the message; if no car in
                        // the list has that id, the message has no effect.
                        var selectedToEdit = CarData.CarList.FirstOrDefault(c => c.CarId == m.CarId);
                        if (selectedToEdit != null)
                        {
                            // Inserting the rebuilt car at its old index keeps the list order. A
                            // new Car is built from the message rather than the old one being
                            // changed, and it becomes the current car.
                            int existingIndex = CarData.CarList.IndexOf(selectedToEdit);
                            CarData.CarList.Remove(selectedToEdit);

                            var editCar = new Car
                            {
                                CarId = m.CarId,
                                LicensePlate = m.LicensePlate,
                                LicensePlateCountry = m.LicensePlateCountryCode,
                                CarType = m.CarType,
                            };

                            CarData.CarList.Insert(existingIndex, editCar);
                            CarData.CurrentCar = editCar;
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
                });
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

        private async void DeleteCarAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCarDelete);

            if (IsBusy) return;
            // Delete needs a selected car; with none selected, the command does nothing and busy
            // is never set.
            var carToDelete = CarData.CurrentCar;
            if (carToDelete != null)
            {
                IsBusy = true;
                try
                {
                    // MvvmLight's dialog returns true only when the confirm button is pressed, so
                    // cancelling leaves the list unchanged. The message text is formatted with the
                    // car's display name.
                    var confirmed = await _dialogService.ShowMessage(
                        string.Format(TalsaliaResources.DeleteCarConfirmationText, carToDelete.DisplayName ),
                        TalsaliaResources.ConfirmationText,
                        buttonConfirmText: "OK",
                        buttonCancelText: TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                        afterHideCallback: c => { });

                    // On confirmation the car is looked up in the list again by id; Single throws
                    // if no car, or more than one car, has that id. The removal stays local until
                    // Save sends the list.
                    if (confirmed)
                    {
                        // Deselect the car that is to be deleted.
                        CarData.CurrentCar = null;
                        // Car to be deleted
                        CarData.CarList.Remove(CarData.CarList.Single(c => c.CarId == carToDelete.CarId));
                    }
                }
                finally
                {
                    // Busy is released whether or not the car was removed.
                    IsBusy = false;
                }
            }
        }

        private async void SaveAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCarSave);

            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // Clears the previous error before the request so that an old message is not shown
                // while saving.
                ErrorMessage = String.Empty;

                // Sends the whole list, as converted by ToDto, with the current session ticket;
                // new cars still carry their negative temporary ids.
                ProfileCarsSaveResponseDto response =
                    await _profileService.SaveProfileCarsAsync(Settings.SessionTicket, CarData.ToDto());

                if (response.Success)
                {
                    // Only a successful response clears the dirty flag and leaves the page. On
                    // failure the user stays here, and the server's errors are localized into
                    // ErrorMessage.
                    IsDirty = false;
                    await _navigationService.PopAsync();
                }
                else
                {
                    ErrorMessage = ServerErrorMessages.GetLocalizedMessage(response.Errors);
                }
            }
            catch (Exception e)
            {
                // Any exception shows a generic error instead of server-provided text and is
                // reported to Crashes.
                ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void DisplayHelpAction(string helpSection)
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCarInstantParkingHelp);

            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // Evil hack!!!! set the view model on the help page 
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                // Follows the same reset-then-fetch sequence as the About screen's help action,
                // but the command parameter is passed as the help section when the URL is built.
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                // Determine the current help URL
                var helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, helpSection);

                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");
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

        #endregion

        #region Cleanup

        /// <summary>
        /// Removes both message subscriptions so that a discarded view model no longer receives add
        /// or edit results.
        /// </summary>
        public override void Cleanup()
        {
            MessagingCenter.Unsubscribe<CarRegistrationMessage>(this, "CarRegistrationComplete");
            MessagingCenter.Unsubscribe<CarEditMessage>(this, "CarEditComplete");
            base.Cleanup();
        }
        #endregion

        #region Implementation - INavigable

        // ===========================================================================================
        // INavigable implementation
        public void Activate()
        {
        }

        public void Deactivate()
        {
        }
        #endregion
    }
}
