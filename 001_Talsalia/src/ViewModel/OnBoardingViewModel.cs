/*
 * Loads onboarding slides for the user's language from the onboarding service on each activation,
 * turns each slide into a page model, and publishes the result as one list for the view to show.
 * IsBusy is raised around the load. Position holds the current slide index as set by the view or
 * by code. The close command records an analytics event and dismisses the modal page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class OnBoardingViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IOnBoardingService _onboardingService;

        private bool _isBusy;
        private List<OnBoardingPageModel> _onBoardingPages;
        private int _position;

        public ICommand CloseCommand { get; private set; }

        public OnBoardingViewModel(INavigationService navigationService,
            IOnBoardingService onboardingService)
        {
            _navigationService = navigationService;
            _onboardingService = onboardingService;

            // Starts with an empty list, so a view bound before the first load sees no pages
            // rather than null.
            _onBoardingPages = new List<OnBoardingPageModel>();

            CloseCommand = new RelayCommand(CloseAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(
                () => IsBusy,
                ref _isBusy,
                value
            );
        }

        public List<OnBoardingPageModel> OnBoardingPages
        {
            get => _onBoardingPages;
            private set => Set(
                () => OnBoardingPages,
                ref _onBoardingPages,
                value
            );
        }

        public int Position
        {
            get => _position;
            set => Set(
                () => Position,
                ref _position,
                value
            );
        }

        private void CloseAction()
        {
            Analytics.TrackEvent("Onboarding.Close");

            _navigationService.PopModalAsync();
        }

        /// <summary>
        /// Any failure in the fetch is reported to crash tracking and leaves the previous pages in
        /// place; the finally block clears IsBusy on both paths.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                IsBusy = true;

                var slides = await _onboardingService.GetOnboardingSlides(Settings.UserLanguage);

                // Builds a new list and assigns it once, because adding to the existing List would
                // not raise a change notification; an empty slide set yields an empty page list.
                var pages = new List<OnBoardingPageModel>();
                foreach (var slide in slides)
                {
                    pages.Add(new OnBoardingPageModel
                    {
                        Title = slide.Title,
                        Content = slide.Description,
                        Image = slide.ImageUrl
                    });
                }

                OnBoardingPages = pages;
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
        /// Reloads on every activation; nothing is cached, and Deactivate does nothing.
        /// </summary>
        public async void Activate()
        {
            await LoadDataAsync();
        }

        public void Deactivate()
        {
        }
    }
}
