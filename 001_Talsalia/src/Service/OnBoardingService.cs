using System.Collections.Generic;
using System.Threading.Tasks;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for the onboarding slides. They are shown before anyone signs in, so no ticket is
    /// sent.
    /// </summary>
    public class OnBoardingService : BaseService, IOnBoardingService
    {
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);

        public async Task<List<OnboardingSlideDto>> GetOnboardingSlides(string lang)
        {
            var requestUri = new Uri(_baseUri, "/rest/onboarding/slides");

            var values = new Dictionary<string, string>
            {
                { "lang", lang },
            };

            var result = await PostAsync<List<OnboardingSlideDto>>(requestUri, values);

            // Callers always get a list, possibly empty, never null.
            if (result == null)
            {
                result = new List<OnboardingSlideDto>();
            }

            return result;
        }
    }
}
