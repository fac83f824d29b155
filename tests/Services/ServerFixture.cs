using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Plugin.Settings;
using Talsalia.Helpers;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;

namespace Talsalia.Tests.Services
{
    /// <summary>
    /// The stand-in server in-process on a free loopback port, with the app's settings in a fresh
    /// file pointing the server and Google addresses at it. Services read Settings.ServerUrl when
    /// they are built, so tests build them after this fixture.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        readonly string _settingsFile = Path.Combine(Path.GetTempPath(), $"talsalia-tests-{Guid.NewGuid():N}.json");

        public WebApplication Server { get; }
        public string BaseUrl { get; }

        public ServerFixture()
        {
            CrossSettings.UseFile(_settingsFile);
            Server = TalsaliaServer.TalsaliaServerHost.Start(0);
            BaseUrl = TalsaliaServer.TalsaliaServerHost.BaseUrl(Server);
            Settings.ServerUrl = BaseUrl;
            Settings.GoogleMapsApiUrl = BaseUrl;
            Settings.FacebookGraphUrl = BaseUrl;
        }

        /// <summary>Registers a new driver with a car through the app's own client.</summary>
        public async Task<(string email, RegistrationResponseDto result)> RegisterAsync(string oauthProvider = null, string oauthUserId = null)
        {
            var email = $"driver-{Guid.NewGuid():N}@example.com";
            var request = new RegistrationRequestDto
            {
                Email = email, Password = oauthProvider == null ? "secret" : null, FirstName = "Test", LastName = "Driver",
                PhoneNumber = "+15550100" + new Random().Next(100, 999), WithVehicle = true,
                PlateNumber = "T" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(), LicensePlateCountry = "H",
                CarType = CarType.CAR, OAuthProvider = oauthProvider, OAuthUserId = oauthUserId, Language = "en"
            };
            var profile = new ProfileService();
            var result = oauthProvider == null ? await profile.RegisterUserAsync(request) : await profile.RegisterOAuthUserAsync(request);
            Assert.Empty(result.Errors);
            return (email, result);
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            File.Delete(_settingsFile);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
