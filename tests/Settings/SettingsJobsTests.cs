/*
 * Drives the Settings and help screens of the phone app through AppSession, then checks both what
 * the screen shows and what the server holds afterwards. Every test first signs up a fresh driver
 * with SignIn, which writes the user id and session ticket into the static Settings before Launch.
 * It then reaches a page with OpenSettings by tapping through the menu. Server reads the saved
 * profile back through ProfileService, blocking on the async call. ParkOnStreet bills a short
 * street parking so that the payment pages have a debt to show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Share;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Xunit;
using Errors = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.Tests.SettingsAndHelp
{
    /// <summary>
    /// Settings and help jobs (J1-J8, K1, K2): a signed-in driver opens Settings from the menu,
    /// acts on its pages, and the server holds what was saved.
    /// </summary>
    public class SettingsJobsTests
    {
        /// <summary>
        /// Card numbers used by SignIn and AddCardOnItsPage. J3 shows a debt payment with
        /// DecliningCard failing, so J1 and J3 use it to leave the billed parking unpaid.
        /// </summary>
        const string GoodCard = "4111 1111 1111 1111", DecliningCard = "4000 0000 0000 0002";

        /// <summary>Signs a driver up (with a car and card if given) and stores the session, as a returning user has it.</summary>
        static string SignIn(AppSession app, string plate = null, string card = null, string email = "driver@example.com")
        {
            string ticket;
            (Settings.UserId, ticket) = app.SignUp(email, plate: plate);
            // Without a card argument the driver has no card, as most of the tests below use them.
            if (card != null)
                app.AddCard(ticket, card);
            // Returns the assigned value, so callers get the same ticket the app reads, for
            // example to pass on to ParkOnStreet.
            return Settings.SessionTicket = ticket;
        }

        /// <summary>
        /// Runs a ProfileService call on a thread-pool thread and blocks for its result, so a test
        /// can assert on server state synchronously. GetAwaiter().GetResult() rethrows the call's
        /// own exception instead of wrapping it in an AggregateException.
        /// </summary>
        static T Server<T>(Func<ProfileService, Task<T>> call) => Task.Run(() => call(new ProfileService())).GetAwaiter().GetResult();

        /// <summary>A street parking in A101 started and stopped at once: at least its minimum cost (150 Ft) is billed.</summary>
        static void ParkOnStreet(string ticket) => Task.Run(async () =>
        {
            var street = new StreetParkingService();
            // Starts in A101 with bank-card payment and no extra options. Value throws if the
            // server returns no id.
            var started = await street.StartParkingAsync(ticket, "A101", false, false, null, PaymentMode.BANK_CARD, null, null);
            // Ending right away makes the charge the zone's minimum. With DecliningCard that
            // charge stays unpaid, which J1 shows as a 150 Ft debt.
            await street.EndParkingAsync(ticket, started.StreetParkingId.Value);
        }).GetAwaiter().GetResult();

        /// <summary>
        /// Taps menu, then Settings, then the named entry if one is given. Returning the session
        /// lets tests write OpenSettings(app.Launch(), page).
        /// </summary>
        static AppSession OpenSettings(AppSession app, string page = null)
        {
            app.Phone.Tap("menu");
            app.Phone.Tap("Settings");
            if (page != null)
                app.Phone.Tap(page);
            return app;
        }

        static void AddCardOnItsPage(AppSession app, string number)
        {
            app.Phone.Tap(TalsaliaResources.AddCreditCardButtonText);
            // Fills the card form by field name with a fixed owner, an expiry of 12/2030 and a
            // CVC, so only the number varies between calls. The mask shown afterwards ends in the
            // number's last four digits.
            app.Phone.Submit(new Dictionary<string, string> { ["cardNumber"] = number, ["owner"] = "Test Driver", ["month"] = "12", ["year"] = "2030", ["cvc"] = "123" });
        }

        [Fact]
        public void J1_SettingsListsTheEntriesAndAnUnpaidDebt()
        {
            using var app = new AppSession();
            // The parking is billed before Launch, so the debt already exists when the Settings
            // page loads.
            ParkOnStreet(SignIn(app, "ABC123", DecliningCard));
            app.Launch();

            OpenSettings(app);

            Assert.Contains("== SettingsMainPage", app.Screen);
            Assert.Contains("Test Driver", app.Screen);
            // The payment entry carries the debt label and amount inside its brackets; once the
            // debt is paid, J3 finds the entry bare.
            Assert.Contains($"[{TalsaliaResources.SettingsPaymentPageTitle} {TalsaliaResources.ProfileDebtAmountText} 150 Ft]", app.Screen);
            // Each entry must show as its own bracketed item, the log-out item included.
            foreach (var entry in new[] { TalsaliaResources.SettingsPersonalPageTitle, TalsaliaResources.SettingsCouponsPageTitle, TalsaliaResources.SettingsCarPageTitle,
                TalsaliaResources.SettingsAboutPageTitle, TalsaliaResources.AboutMessageUsOnFacebookLinkTitle, TalsaliaResources.SettingsLegalPageTitle, TalsaliaResources.LogoutMenuItemText })
                Assert.Contains($"[{entry}]", app.Screen);
        }

        [Fact]
        public void J2_SavedNamesReachTheServerAndANewPhoneIsVerified()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPersonalPageTitle);

            app.Phone.Type("FirstName", "Anna");
            // The new phone number sends the save through VerifyMobilePage before it returns to
            // Settings.
            app.Phone.Type("PhoneNumber", "+36 30 999 8888");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);
            Assert.Contains("== VerifyMobilePage", app.Screen);
            using (var http = new HttpClient())
            {
                // Reads the code the test server sent for this account from its debug endpoint.
                // The @ of the email is percent-encoded as %40 in the query.
                var code = (string)JObject.Parse(http.GetStringAsync($"{app.ServerUrl}debug/sms?email=driver%40example.com").Result)["code"];
                // Types one character per box, Char01 to Char04. A code shorter than four
                // characters would make Substring throw.
                for (var i = 0; i < 4; i++)
                    app.Phone.Type($"Char0{i + 1}", code.Substring(i, 1));
            }
            app.Phone.Tap(TalsaliaResources.NextButtonText);

            Assert.Contains("== SettingsMainPage", app.Screen);
            // The header joins the new first name with the family name kept from sign-up.
            Assert.Contains("Anna Driver", app.Screen);
            var profile = Server(p => p.GetProfilePersonalAsync(Settings.SessionTicket));
            // Comparing a tuple checks the saved first name, the phone number and the validated
            // flag in one assert.
            Assert.Equal(("Anna", "+36 30 999 8888", true), (profile.FirstName, profile.PhoneNumber, profile.IsPhoneValidated));
        }

        [Fact]
        public void J2_CopyPutsTheShortIdOnTheClipboardWithAToast()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPersonalPageTitle);

            app.Phone.Tap(TalsaliaResources.CopyText);

            // The clipboard must hold exactly the short id that the server reports for this
            // profile.
            Assert.Equal(Server(p => p.GetProfilePersonalAsync(Settings.SessionTicket)).ShortId, CrossShare.ClipboardText);
            // Single also fails if any other toast appeared.
            Assert.Equal(TalsaliaResources.TalsaliaIdentifierCopiedToTheClipboardText, app.Phone.Toasts.Single());
        }

        [Fact]
        public void J2_AnotherLanguageRebuildsTheAppInIt()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPersonalPageTitle);

            // Picks Hungarian by its resource text in the culture still current at this point.
            app.Phone.Pick(TalsaliaResources.ProfileLanguageLabelText, TalsaliaResources.LanguageHu);
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            // Saving a new language lands on the map page, not on Settings.
            Assert.Contains("== SearchOnMapPage", app.Screen);
            // The language is stored both on the phone and in the server profile.
            Assert.Equal("hu", Settings.UserLanguage);
            Assert.Equal("hu", Server(p => p.GetProfilePersonalAsync(Settings.SessionTicket)).Language);
            // What the user does next runs in the new culture and its texts, Hungarian puts the family
            // name first, and the server's refusals read in Hungarian too.
            app.Phone.Tap("menu");
            // The menu entry now has to be tapped by its Hungarian text.
            app.Phone.Tap("Beállítások");
            Assert.Equal("hu", CultureInfo.CurrentCulture.Name);
            Assert.Contains("Driver Test", app.Screen);
            Assert.Contains("[Személyes adatok]", app.Screen);
            app.Phone.Tap("Kuponok");
            // The server refuses this code, so the error shown comes from the server's side in the
            // new language.
            app.Phone.Type("CouponCode", "NOPE999");
            app.Phone.Tap("Kupon hozzáadása");
            Assert.Contains("A kuponkód érvénytelen.", app.Screen);
        }

        [Fact]
        public void J2_InvalidFieldsShowTheirMessagesAndATakenEmailTheServersError()
        {
            using var app = new AppSession();
            // Another account is signed up first without storing its session, so its email is
            // already taken when this driver tries it below.
            app.SignUp("other@example.com");
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPersonalPageTitle);

            // Three fields are invalid at once, and one save must show a separate message for each
            // of them.
            app.Phone.Type("FirstName", "");
            app.Phone.Type("Email", "not-an-address");
            app.Phone.Type("PhoneNumber", "12ab");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);
            Assert.Contains(TalsaliaResources.ValidationMessageRequired, app.Screen);
            Assert.Contains(TalsaliaResources.ValidationMessageEmailIsInvalid, app.Screen);
            Assert.Contains(TalsaliaResources.ValidationMessagePhoneNumberInvalid, app.Screen);

            app.Phone.Type("FirstName", "Test");
            // This email passes the format check but belongs to the first account, so the refusal
            // comes from the server.
            app.Phone.Type("Email", "other@example.com");
            app.Phone.Type("PhoneNumber", "+36 30 123 4567");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            // After the refusal the personal page stays open with the server's localized error.
            Assert.Contains("== SettingsPersonalPage", app.Screen);
            Assert.Contains(Errors.GetLocalizedMessage("error_email_duplicate"), app.Screen);
            // The server still holds the sign-up email, so nothing from the refused save was
            // stored.
            Assert.Equal("driver@example.com", Server(p => p.GetProfilePersonalAsync(Settings.SessionTicket)).Email);
        }

        [Fact]
        public void J3_AnAddedCardIsSelectedAndTheDefaultCardAndBillingDataAreSaved()
        {
            using var app = new AppSession();
            SignIn(app, card: GoodCard);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPaymentPageTitle);

            // A newly added card becomes the picker's selection, shown by its mask.
            AddCardOnItsPage(app, "5555 5555 5555 4444");
            Assert.Contains("picker " + TalsaliaResources.ProfileBankCardNumberLabelText + ": **** **** **** 4444", app.Screen);
            // Picks the sign-up card back as the default.
            app.Phone.Pick(TalsaliaResources.ProfileBankCardNumberLabelText, "**** **** **** 1111");
            // Requiring an invoice makes the billing fields mandatory, so the first save stops on
            // a required-field message.
            app.Phone.Toggle(TalsaliaResources.ProfileInvoiceRequiredLabelText);
            app.Phone.Tap(TalsaliaResources.SaveCommandText);
            Assert.Contains(TalsaliaResources.ValidationMessageRequired, app.Screen);
            // Fills the five billing fields the save needs.
            foreach (var (field, text) in new[] { ("BillingCompanyName", "Acme Kft"), ("BillingCompanyTaxNumber", "12345678-2-42"),
                ("BillingAddressZipCode", "6000"), ("BillingAddressCity", "Alderford"), ("BillingAddressStreetName", "Main Street") })
                app.Phone.Type(field, text);
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            Assert.Contains("== SettingsMainPage", app.Screen);
            var payment = Server(p => p.GetProfilePaymentAsync(Settings.SessionTicket));
            // The server lists the sign-up card first and the added card second.
            Assert.Equal(new[] { "**** **** **** 1111", "**** **** **** 4444" }, payment.BankCards.Select(c => c.CardNumberMask));
            // The saved default is the first card, the one picked before saving.
            Assert.Equal(payment.BankCards[0].BankCardInfoId, payment.CurrentBankCardId);
            Assert.Equal(("Acme Kft", "Main Street"), (payment.BillingCompanyName, payment.BillingCompanyAddress.StreetName));
        }

        [Fact]
        public void J3_ADeletedCardLeavesTheOthersToPickAndIsGoneOnceSaved()
        {
            using var app = new AppSession();
            SignIn(app, card: GoodCard);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPaymentPageTitle);
            AddCardOnItsPage(app, "5555 5555 5555 4444");

            // Delete acts on the selected card, which is the one just added, and its confirmation
            // names it by mask.
            app.Phone.Tap(TalsaliaResources.DeleteCreditCardLabelText);
            Assert.Contains("**** **** **** 4444", app.Screen);
            app.Phone.Answer("OK");
            // With the deleted card gone, the sign-up card is picked before saving.
            app.Phone.Pick(TalsaliaResources.ProfileBankCardNumberLabelText, "**** **** **** 1111");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            var payment = Server(p => p.GetProfilePaymentAsync(Settings.SessionTicket));
            // Single proves the deleted card is gone on the server, not only from the picker.
            Assert.Equal("**** **** **** 1111", payment.BankCards.Single().CardNumberMask);
            Assert.Equal(payment.BankCards[0].BankCardInfoId, payment.CurrentBankCardId);
        }

        [Fact]
        public void J3_TheDebtIsPaidWithANewlyAddedCardOnceTheDecliningOneFails()
        {
            using var app = new AppSession();
            ParkOnStreet(SignIn(app, "ABC123", DecliningCard));
            OpenSettings(app.Launch(), TalsaliaResources.SettingsPaymentPageTitle);
            // The debt from ParkOnStreet shows on the payment page.
            Assert.Contains("150 Ft", app.Screen);

            // Paying asks for confirmation and names the card to be charged, here the declining
            // one.
            app.Phone.Tap(TalsaliaResources.ProfilePayOutDebtButtonText);
            Assert.Contains("**** **** **** 0002", app.Screen);
            app.Phone.Answer("OK");
            // The charge fails and the server's localized error shows. The next Answer dismisses
            // it.
            Assert.Contains(Errors.GetLocalizedMessage("error_debt_payment_failed"), app.Screen);
            app.Phone.Answer("OK");

            // The added card becomes the selected one, so the next payment uses it.
            AddCardOnItsPage(app, GoodCard);
            app.Phone.Tap(TalsaliaResources.ProfilePayOutDebtButtonText);
            Assert.Contains("**** **** **** 1111", app.Screen);
            app.Phone.Answer("OK");
            // A started settlement is reported as a message, which must also be dismissed.
            Assert.Contains(TalsaliaResources.PaymentDebtSettleStartedMessageText, app.Screen);
            app.Phone.Answer("OK");

            // The server's balance is zero afterwards.
            Assert.Equal(0, Server(p => p.GetProfilePaymentAsync(Settings.SessionTicket)).CurrentBalance);
            app.Phone.Back();
            // Back on the main page the payment entry has no debt text left in its brackets,
            // unlike in J1.
            Assert.Contains($"[{TalsaliaResources.SettingsPaymentPageTitle}]", app.Screen);
        }

        [Fact]
        public void J4_ACarWithAPlateCountryAndInstantParkingIsSaved()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsCarPageTitle);

            app.Phone.Tap(TalsaliaResources.ProfileAddNewCarTitle);
            app.Phone.Type("LicensePlate", "PO12345");
            // Opens the country picker from the current country's tile, then narrows the list with
            // a search before selecting.
            app.Phone.Tap("Country H");
            app.Phone.Type("Search", "Pol");
            app.Phone.Tap("Poland");
            app.Phone.Tap("Select");
            // Add puts the car into the page's list; the server only sees it on Save, as the
            // refusal in the TAKEN1 test shows.
            app.Phone.Tap("Add");
            // Turns instant parking on for the profile.
            app.Phone.Toggle(TalsaliaResources.EnableDisableServiceLabelText);
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            Assert.Contains("== SettingsMainPage", app.Screen);
            var cars = Server(p => p.GetProfileCarsAsync(Settings.SessionTicket));
            var car = cars.Cars.Single();
            // The car is saved with its plate and the country's two-letter code. As the only car
            // it becomes the current car, and instant parking is on.
            Assert.Equal(("PO12345", "PL", car.CarId, true), (car.LicensePlate, car.LicensePlateCountry, cars.CurrentCarId.Value, cars.IsInstantParkingEnabled));
        }

        [Fact]
        public void J4_CarsAreEditedDeletedAndTheDefaultPickedAllSavedTogether()
        {
            using var app = new AppSession();
            // Starts with the sign-up car ABC123.
            SignIn(app, "ABC123");
            OpenSettings(app.Launch(), TalsaliaResources.SettingsCarPageTitle);

            app.Phone.Tap(TalsaliaResources.ProfileAddNewCarTitle);
            app.Phone.Type("LicensePlate", "XYZ789");
            app.Phone.Tap("Add");
            // Edit acts on the selected car, the one just added, so XYZ789 becomes XYZ790.
            app.Phone.Tap(TalsaliaResources.ProfileEditCarTitle);
            app.Phone.Type("LicensePlate", "XYZ790");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);
            app.Phone.Pick(TalsaliaResources.ProfileLicensePlateLabelText, "ABC123 (H)");
            // ABC123 was picked just before, so it is the car deleted.
            app.Phone.Tap(TalsaliaResources.DeleteCarLabelText);
            app.Phone.Answer("OK");
            app.Phone.Tap(TalsaliaResources.ProfileAddNewCarTitle);
            app.Phone.Type("LicensePlate", "DEF456");
            app.Phone.Tap("Add");
            // XYZ790 is made the default before the single Save, which sends all the changes
            // together.
            app.Phone.Pick(TalsaliaResources.ProfileLicensePlateLabelText, "XYZ790 (H)");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            var cars = Server(p => p.GetProfileCarsAsync(Settings.SessionTicket));
            // The server keeps the edited car and the later addition, in that order, and no longer
            // has ABC123.
            Assert.Equal(new[] { "XYZ790", "DEF456" }, cars.Cars.Select(c => c.LicensePlate));
            Assert.Equal(cars.Cars[0].CarId, cars.CurrentCarId);
        }

        [Fact]
        public void J4_AShortPlateAndAnotherDriversPlateAreRefused()
        {
            using var app = new AppSession();
            // Another account owns plate TAKEN1, so the server refuses it for this driver.
            app.SignUp("other@example.com", plate: "TAKEN1");
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsCarPageTitle);

            app.Phone.Tap(TalsaliaResources.ProfileAddNewCarTitle);
            // A one-letter plate is refused on AddNewCarPage before it reaches the list.
            app.Phone.Type("LicensePlate", "A");
            app.Phone.Tap("Add");
            Assert.Contains("== AddNewCarPage", app.Screen);
            Assert.Contains(TalsaliaResources.LicensePlateTooShortValidationMessage, app.Screen);

            // TAKEN1 passes the page's check, so the refusal only comes when Save reaches the
            // server.
            app.Phone.Type("LicensePlate", "TAKEN1");
            app.Phone.Tap("Add");
            app.Phone.Tap(TalsaliaResources.SaveCommandText);

            Assert.Contains("== SettingsCarPage", app.Screen);
            Assert.Contains(Errors.GetLocalizedMessage("error_license_plate_not_unique"), app.Screen);
            // The refused save leaves the driver with no cars at all.
            Assert.Empty(Server(p => p.GetProfileCarsAsync(Settings.SessionTicket)).Cars);
        }

        [Fact]
        public void J5_AWrongCodeShowsTheErrorAndAnAddedCouponIsListedAndOpens()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsCouponsPageTitle);

            app.Phone.Type("CouponCode", "NOPE");
            // An unknown code shows the server's localized error as an alert, which is dismissed
            // before the next try.
            app.Phone.Tap(TalsaliaResources.AddCouponCodeButtonText);
            Assert.Contains(Errors.GetLocalizedMessage("error_coupon_code_invalid"), app.Screen);
            app.Phone.Answer("OK");
            app.Phone.Type("CouponCode", "WELCOME500");
            app.Phone.Tap(TalsaliaResources.AddCouponCodeButtonText);
            Assert.Contains(TalsaliaResources.AddCouponSuccessMessage, app.Screen);
            app.Phone.Answer("OK");
            // The added coupon is listed with its code and amount.
            Assert.Contains("[WELCOME500 500 Ft", app.Screen);

            app.Phone.Tap("WELCOME500");

            Assert.Contains("== SettingsCouponDetailsPage", app.Screen);
            var coupon = Server(p => p.GetProfileCouponsAsync(Settings.SessionTicket)).MyCoupons.Single();
            // The expected dates are formatted in the current culture, as the app formats them.
            // The validity start is followed by a line break.
            Assert.Contains(string.Format("{0:d} {0:HH:mm}\n", coupon.ValidFrom), app.Screen);
            Assert.Contains(string.Format("{0:d} {0:HH:mm}", coupon.ValidTo), app.Screen);
        }

        [Fact]
        public void J5_TheOwnCodeIsSharedAndCopied()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsCouponsPageTitle);
            // The driver's own code is read from the server before it is shared.
            var code = Server(p => p.GetProfileCouponsAsync(Settings.SessionTicket)).MyCouponCode;

            // Tapping the image shares the code, and the copy button puts it on the clipboard.
            app.Phone.Tap("image");
            app.Phone.Tap(TalsaliaResources.CopyText);

            // The last shared message must carry the code in its text and the server's coupon page
            // as its link.
            var shared = CrossShare.SharedMessages.Last();
            Assert.Contains(code, shared.Text);
            Assert.Equal(app.ServerUrl + "mobile/coupon", shared.Url);
            Assert.Equal(code, CrossShare.ClipboardText);
            Assert.Equal(TalsaliaResources.CouponCodeCopiedToTheClipboardText, app.Phone.Toasts.Single());
        }

        [Fact]
        public void J6_LegalOpensTheTermsAndThePrivacyPolicyInTheAppsLanguage()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsLegalPageTitle);

            app.Phone.Tap("Terms of Service");
            app.Phone.Tap("Privacy Policy");

            // Both documents open outside the app in tap order, each with lang=en for the app's
            // English language.
            Assert.Equal(new[] { app.ServerUrl + "mobile/terms?lang=en", app.ServerUrl + "mobile/privacy?lang=en" }, app.Phone.Opened);
        }

        [Fact]
        public void J7_AboutShowsTheOnboardingAndHelpAndOpensItsAddresses()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.SettingsAboutPageTitle);

            app.Phone.Tap(TalsaliaResources.WhatIsThisText);
            // What is this opens the onboarding pages, which Close shuts again.
            Assert.Contains("== OnBoardingPage", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            app.Phone.Tap(TalsaliaResources.AboutHelpLinkTitle);
            // Help opens inside the app as a web item showing the server's Android help page.
            Assert.Contains($"web {app.ServerUrl}help/android?lang=en", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            // Each of these links opens an address outside the app and leaves the About page in
            // place.
            foreach (var link in new[] { TalsaliaResources.MailToCustomerServiceLinkTitle, TalsaliaResources.AboutTalsaliaNetLinkTitle,
                TalsaliaResources.LegalCopyrightsLinkTitle, TalsaliaResources.RequestReviewTitle })
                app.Phone.Tap(link);

            Assert.Contains("== SettingsAboutPage", app.Screen);
            Assert.Equal(new[] { "mailto:" + Settings.CustomerServiceEmail, app.ServerUrl, app.ServerUrl + "mobile/copyright?lang=en",
                "market://details?id=" + Settings.AndroidPackageId }, app.Phone.Opened);
        }

        [Fact]
        public void J8_MessageUsOnFacebookOpensTheMessenger()
        {
            using var app = new AppSession();
            SignIn(app);
            OpenSettings(app.Launch(), TalsaliaResources.AboutMessageUsOnFacebookLinkTitle);

            // Tapping the entry on the main Settings page opens the messenger address and nothing
            // else.
            Assert.Equal(Settings.MessengerUrl, app.Phone.Opened.Single());
        }

        [Fact]
        public void K1_TheHelpPageOpensAtItsSection()
        {
            using var app = new AppSession();
            SignIn(app, "ABC123");
            OpenSettings(app.Launch(), TalsaliaResources.SettingsCarPageTitle);

            app.Phone.Tap(TalsaliaResources.WhatIsThisText);

            // Help opens at the instant parking section: the address carries that anchor and the
            // screen shows the section's heading.
            Assert.Contains($"web {app.ServerUrl}help/android?lang=en#WhatIsInstantParking\n  Instant parking", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            // Closing help returns to the car page it was opened from.
            Assert.Contains("== SettingsCarPage", app.Screen);
        }

        [Fact]
        public void K2_HelpOptionsDuringParkingOpenTheirSectionAndCallUsDials()
        {
            using var app = new AppSession();
            // A car and a working card let the driver start a parking.
            SignIn(app, "ABC123", GoodCard);
            app.Launch();
            // Starts a parking at a garage from its map pin, then reopens it from the map's banner
            // to reach the help options.
            app.Phone.Tap("Pin Central Garage");
            app.Phone.Tap(TalsaliaResources.StartParkingButtonText);
            app.Phone.Tap("IN-1");
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            app.Phone.Tap("Tap here to see your parking");
            app.Phone.Tap(TalsaliaResources.HelpOptionsPageTitle);

            app.Phone.Tap(TalsaliaResources.HelpOptionICanNotOpenTheGate);
            // The gate option opens help at its own anchor, under its heading.
            Assert.Contains($"#ICanNotOpenTheGate\n  I cannot open the gate", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);
            // Call us dials a number rather than navigating, so the help options page stays open.
            app.Phone.Tap(TalsaliaResources.HelpOptionCallAsButtonText);

            Assert.Contains("== HelpOptionsPage", app.Screen);
            // Exactly one number is dialled, and it is the customer service number from Settings.
            Assert.Equal(Settings.CustomerServicePhoneNumber, app.Phone.Dialled.Single());
        }
    }
}
