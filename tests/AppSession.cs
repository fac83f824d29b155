using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.StandIn;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Talsalia.Droid;
using Talsalia.Helpers;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Talsalia.ViewModel;
using TalsaliaServer;
using WindowsAzure.Messaging;
using Xamarin.Forms;

namespace Talsalia.Tests
{
    /// <summary>
    /// The app as a user starts it, one per test: the stand-in server in-process on a free loopback
    /// port (fresh state), a fresh settings file that points the app at it, the app's static state
    /// as a new process has it, and a new stand-in phone with the Android head installed.
    ///
    ///   using var app = new AppSession();          // server up; new AppSession(serverUp: false, s => s.MinVersion = "9.0")
    ///   Settings.SessionTicket = app.SignUp().Ticket; // anything stored before the launch
    ///   app.Launch();                              // taps the launcher icon: MainActivity boots the app
    ///   app.Phone.Tap("Retry"); app.Phone.Answer("OK"); app.Phone.Back(); app.Phone.Do("type E-mail = a@b.c");
    ///   Assert.Contains("== SignupOrLoginPage", app.Screen);
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        static readonly CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
        readonly Action<ServerSettings> configure;
        readonly string folder = Directory.CreateTempSubdirectory("talsalia-").FullName;

        public AppSession(bool serverUp = true, Action<ServerSettings> server = null)
        {
            configure = server;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ServerUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            if (serverUp)
                StartServer();

            CrossSettings.UseFile(Path.Combine(folder, "settings.json"));
            Settings.ServerUrl = Settings.GoogleMapsApiUrl = Settings.FacebookGraphUrl = ServerUrl;
            // The phone's GPS fix: by City Hall of the seed's town (the Geolocator stand-in reads it).
            CrossSettings.Current.AddOrUpdateValue("DevicePosition", "47.1005,19.4998");
            NewProcess();
            Phone = new Phone();
            Phone.Install(typeof(MainActivity).Assembly);
        }

        public Phone Phone { get; }
        public string ServerUrl { get; }
        /// <summary>The running server, null while it is down.</summary>
        public WebApplication Server { get; private set; }
        /// <summary>The page shown, any open alert, and what the last step brought.</summary>
        public string Screen => Phone.Screen;

        /// <summary>Taps the launcher icon and waits until the app is idle.</summary>
        public AppSession Launch()
        {
            Phone.Launch();
            return this;
        }

        /// <summary>Starts the server at ServerUrl, with fresh state.</summary>
        public void StartServer() => Server = TalsaliaServerHost.Start(new Uri(ServerUrl).Port, null, configure);

        public void StopServer()
        {
            Server?.StopAsync().GetAwaiter().GetResult();
            Server = null;
        }

        /// <summary>
        /// Registers a driver through the app's own client and (unless verifyPhone is false)
        /// verifies the phone number with the code the server texts; the terms are accepted at
        /// registration. A plate gives a car (H).
        /// </summary>
        public (string UserId, string Ticket) SignUp(string email = "driver@example.com", string password = "Secret123", bool verifyPhone = true, string plate = null)
        {
            return Task.Run(async () =>
            {
                var profile = new ProfileService();
                var user = await profile.RegisterUserAsync(new RegistrationRequestDto
                {
                    Email = email, Password = password, FirstName = "Test", LastName = "Driver",
                    PhoneNumber = "+36 30 123 4567", Language = "en", Platform = "android",
                    WithVehicle = plate != null, PlateNumber = plate, LicensePlateCountry = "H",
                });
                if (verifyPhone)
                    await profile.ValidatePhoneNumberAsync(user.Ticket, SmsCode(email));
                return (user.UserId, user.Ticket);
            }).GetAwaiter().GetResult();
        }

        /// <summary>The verification code the server texted to the driver with this e-mail address (its /debug page).</summary>
        public string SmsCode(string email)
        {
            using var http = new HttpClient();
            return (string)JObject.Parse(http.GetStringAsync($"{ServerUrl}debug/sms?email={Uri.EscapeDataString(email)}").GetAwaiter().GetResult())["code"];
        }

        /// <summary>Registers a bank card on the server's card page, as the driver submits it there.</summary>
        public void AddCard(string ticket, string number = "4111 1111 1111 1111")
        {
            using var http = new HttpClient();
            var page = http.GetStringAsync($"{ServerUrl}payment/registercard?ticket={ticket}").GetAwaiter().GetResult();
            var orderId = Regex.Match(page, "name=\"orderId\" value=\"([^\"]+)\"").Groups[1].Value;
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["orderId"] = orderId, ["cardNumber"] = number, ["owner"] = "Test Driver", ["month"] = "12", ["year"] = "2099", ["cvc"] = "123",
            });
            http.PostAsync($"{ServerUrl}payment/registercard", form).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        /// <summary>A driver with a car (ABC123) and a card, signed in on the phone before the launch.</summary>
        public string SignInDriver()
        {
            string ticket;
            (Settings.UserId, ticket) = SignUp(plate: "ABC123");
            AddCard(ticket);
            return Settings.SessionTicket = ticket;
        }

        /// <summary>
        /// What a new process starts with: MVVM Light's container with only the locator's
        /// registrations, no messenger or MessagingCenter subscribers (the phone subscribes again),
        /// the network on, location allowed, the system culture, and a hub with no registrations.
        /// </summary>
        static void NewProcess()
        {
            // The locator's static constructor once more (the runtime runs it only once per process).
            RuntimeHelpers.RunClassConstructor(typeof(ViewModelLocator).TypeHandle);
            SimpleIoc.Default.Reset();
            unsafe { ((delegate*<void>)typeof(ViewModelLocator).TypeInitializer.MethodHandle.GetFunctionPointer())(); }
            // The OAuth addresses as a new process reads them from the settings (this test's server).
            RuntimeHelpers.RunClassConstructor(typeof(Settings.OAuthSettings).TypeHandle);
            unsafe { ((delegate*<void>)typeof(Settings.OAuthSettings).TypeInitializer.MethodHandle.GetFunctionPointer())(); }
            Messenger.Reset();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            typeof(Phone).GetField("subscribed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            CrossConnectivity.SetConnected(true);
            CrossPermissions.Status = PermissionStatus.Granted;
            NotificationHub.Registrations.Clear();
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
        }

        public void Dispose()
        {
            StopServer();
            try { Directory.Delete(folder, true); }
            catch (IOException) { }
        }
    }
}
