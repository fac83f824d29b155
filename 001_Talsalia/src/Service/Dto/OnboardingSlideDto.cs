/*
 * One onboarding slide: a title, a description and an image URL kept as a plain string.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class OnboardingSlideDto
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "imageUrl")]
        public string ImageUrl { get; set; }
    }
}
