namespace Talsalia.Service.Dto
{
    /// <summary>
    /// What the platform's Apple sign-in hands back; it is not read from the server.
    /// </summary>
    public class AppleAccountDto
    {
        public string UserId { get; set; }

        public string AuthCode { get; set; }
    }
}
