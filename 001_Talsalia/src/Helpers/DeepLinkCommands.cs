/*
 * Holds three lowercase string constants; because they are const, their values are compiled into
 * every caller.
 */
namespace Talsalia.Helpers
{
    public static class DeepLinkCommands
    {
        public const string Reservation = "reservation";

        public const string AcceptInvitation = "acceptinvitation";

        public const string AppleSignin = "applesignin";
    }
}
