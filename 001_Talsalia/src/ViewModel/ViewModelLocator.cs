/*
 * Sets up the app's dependency container and exposes its view models to XAML bindings. The static
 * constructor runs once, before the locator is first used. It registers these in MVVM Light's
 * shared SimpleIoc.Default: platform services fetched through Xamarin.Forms DependencyService, a
 * navigation service with its page keys, a dialog service, the app's service interfaces with their
 * implementations, and the view model classes. Each instance property then resolves its view model
 * from that container, which creates it on first request and hands back the same instance
 * afterwards. ResetViewModel swaps one view model for a fresh instance, and Cleanup calls Cleanup
 * across the whole set; both act on the same process-wide container.
 */
using System.Collections.Generic;
using System.Text;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Talsalia.Service;
using Talsalia.Service.Interface;
using Talsalia.View;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {

        }

        /// <summary>
        /// All the properties below follow one pattern: the locator keeps no field, and each getter
        /// asks SimpleIoc.Default for the type, so the value is whatever instance the container
        /// currently holds. The first read creates the view model and fills its constructor
        /// parameters from the services registered in the static constructor. Later reads return
        /// that same object until ResetViewModel replaces it. A type with no registration makes
        /// GetInstance throw, so adding a property also needs a matching Register call in the
        /// static constructor.
        /// </summary>
        public SignupOrLoginViewModel SignupOrLoginVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SignupOrLoginViewModel>();
            }
        }

        public SignupViewModel SignupVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SignupViewModel>();
            }
        }

        public LoginViewModel LoginVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<LoginViewModel>();
            }
        }

        public VerifyMobileViewModel VerifyMobileVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<VerifyMobileViewModel>();
            }
        }

        public AddCreditCardViewModel AddCreditCardVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<AddCreditCardViewModel>();
            }
        }

        public SearchOnMapViewModel SearchOnMapVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();
            }
        }

        public HelpViewModel HelpVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<HelpViewModel>();
            }
        }

        public ResetPasswordViewModel ResetPasswordVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ResetPasswordViewModel>();
            }
        }

        public MyBookingsViewModel MyBookingsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<MyBookingsViewModel>();
            }
        }

        public ParkingLotProfileViewModel ParkingLotProfileVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ParkingLotProfileViewModel>();
            }
        }

        public ParkingSearchParametersViewModel ParkingSearchParametersVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ParkingSearchParametersViewModel>();
            }
        }

        public BookingDetailsViewModel BookingDetailsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<BookingDetailsViewModel>();
            }
        }

        public OngoingParkingViewModel OngoingParkingVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OngoingParkingViewModel>();
            }
        }

        public StartParkingPickGateViewModel StartParkingPickGateVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<StartParkingPickGateViewModel>();
            }
        }

        public EndParkingPickGateViewModel EndParkingPickGateVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<EndParkingPickGateViewModel>();
            }
        }

        public PositionInfoViewModel PositionInfoVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
            }
        }

        public OpenGatePickGateViewModel OpenGatePickGateVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OpenGatePickGateViewModel>();
            }
        }

		public ExtendParkingViewModel ExtendParkingVM
		{
			get
			{
                return SimpleIoc.Default.GetInstance<ExtendParkingViewModel>();
			}
		}

        public SettingsMainViewModel SettingsMainVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsMainViewModel>();
            }
        }

        public SettingsPaymentsViewModel SettingsPaymentsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
            }
        }

        public SettingsPersonalViewModel SettingsPersonalVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsPersonalViewModel>();
            }
        }

        public SettingsCarViewModel SettingsCarVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsCarViewModel>();
            }
        }

        public SettingsAboutViewModel SettingsAboutVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsAboutViewModel>();
            }
        }

        public SettingsLegalViewModel SettingsLegalVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsLegalViewModel>();
            }
        }

        public HelpOptionsViewModel HelpOptionsVM
        {
            get
            {
               return SimpleIoc.Default.GetInstance<HelpOptionsViewModel>();
            }
        }

        public AddNewCarViewModel AddNewCarVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<AddNewCarViewModel>();
            }
        }


        /// <summary>
        /// The property name is plural while the view model type is singular; XAML bindings must
        /// use SettingsCouponsVM exactly as written here.
        /// </summary>
        public SettingsCouponViewModel SettingsCouponsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsCouponViewModel>();
            }
        }

        public SettingsCouponDetailsViewModel SettingsCouponDetailsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SettingsCouponDetailsViewModel>();
            }
        }

        public ServerUnavailableViewModel ServerUnavailableVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ServerUnavailableViewModel>();
            }
        }

        public OnBoardingViewModel OnBoardingVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OnBoardingViewModel>();
            }
        }

        public OpenEndedParkingLotProfileViewModel OpenEndedParkingLotProfileVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OpenEndedParkingLotProfileViewModel>();
            }
        }

        public OpenEndedOngoingParkingViewModel OpenEndedOngoingParkingVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OpenEndedOngoingParkingViewModel>();
            }
        }

        public OpenEndedBookingDetailsViewModel OpenEndedBookingDetailsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
            }
        }

        public PassDetailsViewModel PassDetailsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<PassDetailsViewModel>();
            }
        }

        public PassOpenGateViewModel PassOpenGateVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<PassOpenGateViewModel>();
            }
        }

		public PickChargerViewModel PickChargerVM
		{
			get
			{
				return SimpleIoc.Default.GetInstance<PickChargerViewModel>();
			}
		}

		public OngoingChargingViewModel OngoingChargingVM
		{
			get
			{
				return SimpleIoc.Default.GetInstance<OngoingChargingViewModel>();
			}
		}

		public ChargingDetailsViewModel ChargingDetailsVM
		{
			get
			{
				return SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>();
			}
		}

		public PassPurchaseViewModel PassPurchaseVM
		{
			get
			{
				return SimpleIoc.Default.GetInstance<PassPurchaseViewModel>();
			}
		}


		public PassOngoingParkingViewModel PassOngoingParkingVM
		{
			get
			{
				return SimpleIoc.Default.GetInstance<PassOngoingParkingViewModel>();
			}
		}

        public PassBookingDetailsViewModel PassBookingDetailsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<PassBookingDetailsViewModel>();
            }
        }

        public LicensePlateCountryPickerViewModel LicensePlateCountryPickerVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<LicensePlateCountryPickerViewModel>();
            }
        }

        public EditCarViewModel EditCarVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<EditCarViewModel>();
            }
        }

        public StreetParkingZoneProfileViewModel StreetParkingZoneProfileVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<StreetParkingZoneProfileViewModel>();
            }
        }

        public StreetParkingOngoingParkingViewModel StreetParkingOngoingParkingVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<StreetParkingOngoingParkingViewModel>();
            }
        }

        public StreetParkingDetailsViewModel StreetParkingDetailsVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<StreetParkingDetailsViewModel>();
            }
        }

        public WaitingToFinishChargingViewModel WaitingToFinishChargingVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<WaitingToFinishChargingViewModel>();
            }
        }

        public WaitingToDriveThroughGateViewModel WaitingToDriveThroughGateVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
            }
        }

        public AcceptLatestTOSAndPrivacyPolicyViewModel AcceptLatestTOSAndPrivacyPolicyVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<AcceptLatestTOSAndPrivacyPolicyViewModel>();
            }
        }

        public CompanyReservationViewModel CompanyReservationVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<CompanyReservationViewModel>();
            }
        }

        public BikeParkingEnterSlotIdViewModel BikeParkingEnterSlotIdVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<BikeParkingEnterSlotIdViewModel>();
            }
        }

        public OngoingBikeParkingViewModel OngoingBikeParkingVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<OngoingBikeParkingViewModel>();
            }
        }

        #region extra methods

        /// <summary>
        /// Replaces the container's instance of one view model type with a fresh one, for example
        /// to drop state left over from a previous visit to a screen.
        /// </summary>
        public static void ResetViewModel< T >() where T : ViewModelBase
        {
           // A type that was never registered is left alone: no Cleanup runs and nothing is
           // thrown.
           if (SimpleIoc.Default.IsRegistered<T>())
           {
                // GetInstance builds the instance if none exists yet, so Cleanup may run on an
                // object created just for this call; the base ViewModelBase.Cleanup unregisters
                // the instance from its Messenger, and subclasses may override it.
                SimpleIoc.Default.GetInstance<T>().Cleanup();
                // Unregister removes the registration together with its cached instance, so the
                // old object is no longer handed out by the container.
                SimpleIoc.Default.Unregister<T>();
                // Registering again without creating an instance means the next GetInstance, such
                // as the next read of the matching locator property, builds a new object lazily. A
                // view that already holds the old instance keeps it, because the locator raises no
                // change notification.
                SimpleIoc.Default.Register<T>();
           }
        }

        #endregion


        // Use this method to clean up any resources, stop tasks and so on
        public static void Cleanup()
        {
            // Each call asks the container for the instance, so any view model not yet created is
            // constructed here just to be cleaned. Unlike ResetViewModel, the instances stay
            // registered and cached, and later reads return these same cleaned objects. Calls run
            // in list order; if one GetInstance or Cleanup throws, the remaining view models are
            // skipped. A view model added to the registrations must also be added here, or it is
            // never cleaned by this method.
            SimpleIoc.Default.GetInstance<SignupOrLoginViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<LoginViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SignupViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<VerifyMobileViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<AddCreditCardViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SearchOnMapViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<HelpViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<ResetPasswordViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<MyBookingsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<ParkingLotProfileViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<ParkingSearchParametersViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<BookingDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OngoingParkingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<StartParkingPickGateViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<EndParkingPickGateViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PositionInfoViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OpenGatePickGateViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<ExtendParkingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsMainViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsPersonalViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsCarViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsAboutViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsLegalViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<AddNewCarViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsCouponViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<SettingsCouponDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<HelpOptionsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<ServerUnavailableViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OnBoardingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OpenEndedParkingLotProfileViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OpenEndedOngoingParkingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PassDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PassOpenGateViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PassPurchaseViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PassOngoingParkingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PassBookingDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<PickChargerViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OngoingChargingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<WaitingToFinishChargingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<LicensePlateCountryPickerViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<EditCarViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<StreetParkingZoneProfileViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<StreetParkingOngoingParkingViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<StreetParkingDetailsViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<AcceptLatestTOSAndPrivacyPolicyViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<CompanyReservationViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<BikeParkingEnterSlotIdViewModel>().Cleanup();
            SimpleIoc.Default.GetInstance<OngoingBikeParkingViewModel>().Cleanup();
        }

        /// <summary>
        /// A static constructor runs once per process, before the first instance is created or any
        /// static member is used. This guarantees the registrations exist before a property getter,
        /// ResetViewModel or Cleanup touches the container.
        /// </summary>
        static ViewModelLocator()
		{
            // These factories defer each DependencyService lookup until the interface is first
            // requested, so the platform implementation only has to be available by then.
            // SimpleIoc keeps whatever the factory returned and serves it to later requests.
            SimpleIoc.Default.Register<ILocalize>(() => DependencyService.Get<ILocalize>());
            SimpleIoc.Default.Register<INotificationHubService>(() => DependencyService.Get<INotificationHubService>());
            SimpleIoc.Default.Register<IDialer>(() => DependencyService.Get<IDialer>());
            SimpleIoc.Default.Register<ICloseApplication>(() => DependencyService.Get<ICloseApplication>());
            SimpleIoc.Default.Register<IToastService>(() => DependencyService.Get<IToastService>());
            SimpleIoc.Default.Register<IAppleSignInService>(() => DependencyService.Get<IAppleSignInService>());

            // Built once and captured by the lambda below, so every resolution of the interface
            // gets this same configured object with its page keys.
            var navService = BuildNavigationService();
            // Registered under the app's own INavigationService interface, not MVVM Light's, so
            // view models must depend on the Talsalia.Service.Interface type.
            SimpleIoc.Default.Register<Talsalia.Service.Interface.INavigationService>(() => navService);

            // Built eagerly like the navigation service, then registered under MVVM Light's
            // IDialogService, which is named in full to avoid confusion with any app interface of
            // the same name.
            var dialogService = BuildDialogService();
            SimpleIoc.Default.Register<GalaSoft.MvvmLight.Views.IDialogService>(() => dialogService);

            // Interface-to-class registrations: SimpleIoc builds each class on first request,
            // filling its constructor from the other registrations. The order of these lines
            // therefore does not matter for dependencies, as long as everything is registered
            // before the first resolve.
            SimpleIoc.Default.Register<ICredentialService, CredentialService>();
            SimpleIoc.Default.Register<IProfileService, ProfileService>();
			SimpleIoc.Default.Register<IParkingService, ParkingService>();
			SimpleIoc.Default.Register<IOpenEndedParkingService, OpenEndedParkingService>();
            SimpleIoc.Default.Register<IGeocodingService, GoogleGeocodingService>();
            SimpleIoc.Default.Register<IPlacesService, GooglePlacesService>();
            SimpleIoc.Default.Register<IPassService, PassService>();
			SimpleIoc.Default.Register<IVersionCheck, VersionCheckService>();
			SimpleIoc.Default.Register<IChargerService, ChargerService>();
            SimpleIoc.Default.Register<IStreetParkingService, StreetParkingService>();
            SimpleIoc.Default.Register<IInternetService, InternetService>();
            SimpleIoc.Default.Register<ICompanyService, CompanyService>();
            SimpleIoc.Default.Register<IOnBoardingService, OnBoardingService>();
            SimpleIoc.Default.Register<IBikeParkingService, BikeParkingService>();

            // View models are registered by concrete class only and are reached through the
            // locator properties. Every constructor parameter they take must be one of the types
            // registered above.
            SimpleIoc.Default.Register<SignupOrLoginViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<VerifyMobileViewModel>();
            SimpleIoc.Default.Register<AddCreditCardViewModel>();
            SimpleIoc.Default.Register<SearchOnMapViewModel>();
            SimpleIoc.Default.Register<SignupViewModel>();
            SimpleIoc.Default.Register<HelpViewModel>();
            SimpleIoc.Default.Register<ResetPasswordViewModel>();
            SimpleIoc.Default.Register<MyBookingsViewModel>();
            SimpleIoc.Default.Register<ParkingLotProfileViewModel>();
            SimpleIoc.Default.Register<ParkingSearchParametersViewModel>();
            SimpleIoc.Default.Register<BookingDetailsViewModel>();
            SimpleIoc.Default.Register<OngoingParkingViewModel>();
            SimpleIoc.Default.Register<StartParkingPickGateViewModel>();
            SimpleIoc.Default.Register<EndParkingPickGateViewModel>();
            SimpleIoc.Default.Register<PositionInfoViewModel>();
            SimpleIoc.Default.Register<OpenGatePickGateViewModel>();
			SimpleIoc.Default.Register<ExtendParkingViewModel>();
			SimpleIoc.Default.Register<SettingsMainViewModel>();
            SimpleIoc.Default.Register<SettingsPaymentsViewModel>();
            SimpleIoc.Default.Register<SettingsPersonalViewModel>();
            SimpleIoc.Default.Register<SettingsCarViewModel>();
            SimpleIoc.Default.Register<SettingsAboutViewModel>();
            SimpleIoc.Default.Register<SettingsLegalViewModel>();
            SimpleIoc.Default.Register<AddNewCarViewModel>();
            SimpleIoc.Default.Register<SettingsCouponViewModel>();
            SimpleIoc.Default.Register<SettingsCouponDetailsViewModel>();
            SimpleIoc.Default.Register<HelpOptionsViewModel>();
            SimpleIoc.Default.Register<ServerUnavailableViewModel>();
            SimpleIoc.Default.Register<OnBoardingViewModel>();
            SimpleIoc.Default.Register<OpenEndedParkingLotProfileViewModel>();
            SimpleIoc.Default.Register<OpenEndedOngoingParkingViewModel>();
            SimpleIoc.Default.Register<OpenEndedBookingDetailsViewModel>();
            SimpleIoc.Default.Register<PassDetailsViewModel>();
            SimpleIoc.Default.Register<PassOpenGateViewModel>();
			SimpleIoc.Default.Register<PassPurchaseViewModel>();
			SimpleIoc.Default.Register<PassOngoingParkingViewModel>();
            SimpleIoc.Default.Register<PassBookingDetailsViewModel>();
            SimpleIoc.Default.Register<PickChargerViewModel>();
			SimpleIoc.Default.Register<OngoingChargingViewModel>();
			SimpleIoc.Default.Register<ChargingDetailsViewModel>();
			SimpleIoc.Default.Register<WaitingToFinishChargingViewModel>();
            SimpleIoc.Default.Register<LicensePlateCountryPickerViewModel>();
            SimpleIoc.Default.Register<EditCarViewModel>();
            SimpleIoc.Default.Register<StreetParkingZoneProfileViewModel>();
            SimpleIoc.Default.Register<StreetParkingOngoingParkingViewModel>();
            SimpleIoc.Default.Register<StreetParkingDetailsViewModel>();
            SimpleIoc.Default.Register<WaitingToDriveThroughGateViewModel>();
            SimpleIoc.Default.Register<AcceptLatestTOSAndPrivacyPolicyViewModel>();
            SimpleIoc.Default.Register<CompanyReservationViewModel>();
            SimpleIoc.Default.Register<BikeParkingEnterSlotIdViewModel>();
            SimpleIoc.Default.Register<OngoingBikeParkingViewModel>();
        }

        /// <summary>
        /// Creates the navigation service and maps each string page key to the page type it
        /// constructs.
        /// </summary>
        private static XamarinNavigationService BuildNavigationService()
        {
            // This delegate picks which INavigation pages are pushed onto. Because it is a
            // delegate rather than a stored INavigation, it reads Application.Current.MainPage
            // each time it is invoked and follows any replacement of the main page. MainPage must
            // be set by then, or the else branch dereferences null.
            var navService = new XamarinNavigationService(() => {

                if (Application.Current.MainPage is TalsaliaMasterDetailPage)
                {
                    var masterDetail = (TalsaliaMasterDetailPage)Application.Current.MainPage;
                    // With a TalsaliaMasterDetailPage as main page, navigation goes through its
                    // Detail, so pushed pages land on the detail's stack rather than on the
                    // master-detail page's own stack.
                    return masterDetail.Detail.Navigation;
                }
                else
                {
                    return Application.Current.MainPage.Navigation;
                }
            });


            // The first argument is the key callers pass when navigating. It must match exactly
            // and need not equal the type name.
            navService.RegisterPage("LoginPage", typeof(LoginPage));
            navService.RegisterPage("AddCreditCardPage", typeof(AddCreditCardPage));
            navService.RegisterPage("SignupPermissionsPage", typeof(SignupPermissionsPage));
            navService.RegisterPage("SignupDetailsPage", typeof(SignupDetailsPage));
            navService.RegisterPage("SignupOrLoginPage", typeof(SignupOrLoginPage));
            navService.RegisterPage("SignupStartPage", typeof(SignupStartPage));
            navService.RegisterPage("SplashPage", typeof(SplashPage));
            navService.RegisterPage("VerifyMobilePage", typeof(VerifyMobilePage));
            navService.RegisterPage("HelpPage", typeof(HelpPage));
            navService.RegisterPage("ResetPasswordPage", typeof(ResetPasswordPage));
            navService.RegisterPage("MyBookingsPage", typeof(MyBookingsPage));
            navService.RegisterPage("MainPage", typeof(MainPage));
            navService.RegisterPage("SearchOnMapPage", typeof(SearchOnMapPage));
            navService.RegisterPage("ParkingSearchParametersPage", typeof(ParkingSearchParametersPage));
            navService.RegisterPage("ParkingLotProfilePage", typeof(ParkingLotProfilePage));
            navService.RegisterPage("BookingDetailsPage", typeof(BookingDetailsPage));
            navService.RegisterPage("OngoingParkingPage", typeof(OngoingParkingPage));
            navService.RegisterPage("StartParkingPickGatePage", typeof(StartParkingPickGatePage));
            navService.RegisterPage("PositionInfoPage", typeof(PositionInfoPage));
            navService.RegisterPage("EndParkingPickGatePage", typeof(EndParkingPickGatePage));
            navService.RegisterPage("OpenGatePickGatePage", typeof(OpenGatePickGatePage));
			navService.RegisterPage("ExtendParkingPage", typeof(ExtendParkingPage));
			navService.RegisterPage("SettingsMainPage", typeof(SettingsMainPage));
            // The key is singular "SettingsPaymentPage" while the type is SettingsPaymentsPage;
            // navigation calls must use the key as registered.
            navService.RegisterPage("SettingsPaymentPage", typeof(SettingsPaymentsPage));
            navService.RegisterPage("SettingsCarPage", typeof(SettingsCarPage));
            navService.RegisterPage("SettingsPersonalPage", typeof(SettingsPersonalPage));
            navService.RegisterPage("SettingsLegalPage", typeof(SettingsLegalPage));
            navService.RegisterPage("SettingsAboutPage", typeof(SettingsAboutPage));
            navService.RegisterPage("AddNewCarPage", typeof(AddNewCarPage));
            navService.RegisterPage("SettingsCouponsPage", typeof(SettingsCouponsPage));
            navService.RegisterPage("SettingsCouponDetailsPage", typeof(SettingsCouponDetailsPage));
            navService.RegisterPage("HelpOptionsPage", typeof(HelpOptionsPage));
            navService.RegisterPage("ServerUnavailablePage", typeof(ServerUnavailablePage));
            navService.RegisterPage("OnBoardingPage", typeof(OnBoardingPage));
            navService.RegisterPage("OpenEndedParkingLotProfilePage", typeof(OpenEndedParkingLotProfilePage));
            navService.RegisterPage("OpenEndedOngoingParkingPage", typeof(OpenEndedOngoingParkingPage));
            navService.RegisterPage("OpenEndedBookingDetailsPage", typeof(OpenEndedBookingDetailsPage));
            // The key "PassDetailsDetailsPage" maps to PassDetailsPage, so callers must pass this
            // exact string to reach that page.
            navService.RegisterPage("PassDetailsDetailsPage", typeof(PassDetailsPage));
            navService.RegisterPage("PassOpenGatePage", typeof(PassOpenGatePage));
            navService.RegisterPage("PassOngoingParkingPage", typeof(PassOngoingParkingPage));
            navService.RegisterPage("PassBookingDetailsPage", typeof(PassBookingDetailsPage));
            navService.RegisterPage("PassPurchasePage", typeof(PassPurchasePage));
			navService.RegisterPage("WaitingToFinishChargingPage", typeof(WaitingToFinishChargingPage));
			navService.RegisterPage("OngoingChargingPage", typeof(OngoingChargingPage));
			navService.RegisterPage("PickChargerPage", typeof(PickChargerPage));
			navService.RegisterPage("ChargingDetailsPage", typeof(ChargingDetailsPage));
            navService.RegisterPage("LicensePlateCountryPickerPage", typeof(LicensePlateCountryPickerPage));
            navService.RegisterPage("EditCarPage", typeof(EditCarPage));
            navService.RegisterPage("StreetParkingZoneProfilePage", typeof(StreetParkingZoneProfilePage));
            navService.RegisterPage("StreetParkingOngoingParkingPage", typeof(StreetParkingOngoingParkingPage));
            navService.RegisterPage("StreetParkingDetailsPage", typeof(StreetParkingDetailsPage));
            navService.RegisterPage("WaitingToDriveThroughGatePage", typeof(WaitingToDriveThroughGatePage));
            navService.RegisterPage("AcceptLatestTOSAndPrivacyPolicyPage", typeof(AcceptLatestTOSAndPrivacyPolicyPage));
            navService.RegisterPage("CompanyReservationPage", typeof(CompanyReservationPage));
            navService.RegisterPage("BikeParkingEnterSlotIdPage", typeof(BikeParkingEnterSlotIdPage));
            navService.RegisterPage("OngoingBikeParkingPage", typeof(OngoingBikeParkingPage));

            return navService;
        }

        /// <summary>
        /// Builds a text listing of the pages on the given navigation's stack, followed by its
        /// modal stack. One counter is passed by ref to both loops, so modal entries continue the
        /// numbering and indentation where the normal stack left off.
        /// </summary>
        static void DumpNavigationTree(Xamarin.Forms.INavigation nav)
        {
            StringBuilder pageStack = new StringBuilder();
            int stackIndex = 0;

            var stack = nav.NavigationStack;

            pageStack.AppendLine("NavigationStack:");
            LoopThroughStack(pageStack, stack, ref stackIndex, false);

            stack = nav.ModalStack;
            // The modal header and section are added only when at least one modal page is present.
            // With an empty modal stack, the text holds just the navigation stack part.
            if (stack.Count > 0)
            {
                pageStack.AppendLine("ModalStack:");
                LoopThroughStack(pageStack, stack, ref stackIndex, true);
            }
        }

        /// <summary>
        /// Appends one line per page and advances the shared index. Example: a stack of
        /// [NavigationPage, MainPage, HelpPage] starting at index 0 yields two lines, for MainPage
        /// at 0 and HelpPage at 1, and leaves index at 2.
        /// </summary>
        static void LoopThroughStack(StringBuilder pageStack, IReadOnlyList<Xamarin.Forms.Page> stack, ref int index, bool isModal)
        {
            foreach (var item in stack)
            {
                // NavigationPage wrappers are skipped without consuming an index, so numbering
                // counts only content pages.
                if (item is Xamarin.Forms.NavigationPage)
                    continue;

                // The indent is one space per page already listed, followed by the full type name,
                // the index and the modal flag. Example: index 2 and isModal true give two spaces,
                // then the type name, then "2 True".
                pageStack.AppendFormat("{0}{1} {2} {3}", new string(' ', index), item.GetType().ToString(), index, isModal);
                pageStack.AppendLine();
                index += 1;
            }
        }

        /// <summary>
        /// Creates the dialog service with a delegate that chooses the page dialogs are shown on,
        /// evaluated each time the delegate is invoked.
        /// </summary>
        private static XamarinDialogService BuildDialogService()
        {
            return new XamarinDialogService(() => {

                Xamarin.Forms.Page mainPage;

                // When the main page is a NavigationPage, its CurrentPage is the top of its stack,
                // so dialogs attach to the visible page. Unlike the navigation delegate, there is
                // no case for TalsaliaMasterDetailPage here: any other main page is returned
                // itself.
                if (Application.Current.MainPage is NavigationPage)
                {
                    mainPage = ((NavigationPage)Application.Current.MainPage).CurrentPage;
                }
                else
                {
                    mainPage = Application.Current.MainPage;
                }

                return mainPage;
            });
        }
    }
}
