using Talsalia.Service.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Slides come from the admin configuration and are fetched per language, not bundled with the
    /// app.
    /// </summary>
    public interface IOnBoardingService
    {
        /// <summary>
        /// Gets the onboarding slides configured in the admin
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <returns>onboarding slides</returns>
        Task<List<OnboardingSlideDto>> GetOnboardingSlides(string lang);
    }
}
