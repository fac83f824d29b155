/*
 * Holds two lower-case string constants, one for Facebook and one for Apple.
 */
namespace Talsalia.Helpers {
	public class OAuthPlatforms {
		public const string Facebook = "facebook";
		public const string Apple = "apple";
	}
}
