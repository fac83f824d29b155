// Part of the stand-in Talsalia server: sign-in, registration, phone verification, profile,
// payment data and cards, cars, coupons, registration status and terms (CredentialService and
// ProfileService).
namespace TalsaliaServer
{
    public static class AccountApi
    {
        public static void Map(WebApplication app, State s)
        {
            // Sign-in (CredentialService): a failure is an empty ticket with an errorCode.
            app.Post("/rest/login", s, r =>
            {
                var user = s.Users.FirstOrDefault(u => string.Equals(u.Email, r["email"], StringComparison.OrdinalIgnoreCase));
                // A user with no stored password, such as one made through register2, can never
                // sign in here, whatever password is sent.
                if (user == null || user.Password == null || user.Password != r["password"]) return AuthFailed(Errors.Authentication);
                // Auth still refuses a disabled user, but only after the password matched.
                return Auth(s, user);
            });
            // The stored OAuth id must be non-empty, so a request without oauthUserId cannot match
            // a user whose id is empty; no match gives Auth a null user, which it answers with the
            // authentication error.
            app.Post("/rest/login/facebook", s, r =>
                Auth(s, s.Users.FirstOrDefault(u => u.OAuthProvider == "facebook" && u.OAuthUserId == r["oauthUserId"] && !string.IsNullOrEmpty(u.OAuthUserId))));
            app.Post("/rest/login/apple", s, r =>
            {
                var user = s.Users.FirstOrDefault(u => u.OAuthProvider == "apple" && u.OAuthUserId == r["oauthUserId"] && !string.IsNullOrEmpty(u.OAuthUserId));
                // At sign-in the token is Apple's authorization code (any non-empty one is taken);
                // on auto-login it must be the access token issued last time.
                if (user == null || string.IsNullOrEmpty(r["accessToken"])
                    || r.Bool("autoLogin") && r["accessToken"] != user.AppleAccessToken) return AuthFailed(Errors.Authentication);
                // A new token is made only on a full sign-in; it replaces the old one, Auth
                // returns it, and the next auto-login must send exactly this value.
                if (!r.Bool("autoLogin")) user.AppleAccessToken = "apple-" + Guid.NewGuid().ToString("N");
                // The user must still pass Auth's disabled check even though the token was
                // accepted.
                return Auth(s, user);
            });
            // True only while the ticket still leads to a user through TryUser.
            app.Post("/rest/checkTicket", s, r => s.TryUser(r["ticket"]) != null);
            // Provider 1 is Facebook, whose tokens here are "fb-<user id>"; no Google users exist.
            app.Post("/rest/checkAccessToken", s, r =>
                r["providerId"] == "1" && r["accessToken"] == "fb-" + r["userId"]
                && s.Users.Any(u => u.OAuthProvider == "facebook" && u.OAuthUserId == r["userId"]));

            // Registration (ProfileService)
            app.Post("/rest/register", s, r => Register(s, r.Body<RegistrationRequest>(), oauth: false));
            // The OAuth path: no password is stored, and the provider and the provider's user id
            // are checked instead.
            app.Post("/rest/register2", s, r => Register(s, r.Body<RegistrationRequest>(), oauth: true));
            // Case is ignored here as at sign-in, so the answer agrees with the email duplicate
            // check in ValidatePerson.
            app.Post("/rest/checkEmailExists", s, r => s.Users.Any(u => string.Equals(u.Email, r["email"], StringComparison.OrdinalIgnoreCase)));
            app.Post("/rest/resetPassword", s, r =>
            {
                // Only users with a password can reset it, so an OAuth-only account answers false,
                // as an unknown email does.
                var user = s.Users.FirstOrDefault(u => string.Equals(u.Email, r["email"], StringComparison.OrdinalIgnoreCase) && u.Password != null);
                if (user != null) Console.WriteLine($"[mail] password reset link sent to {user.Email}");
                return user != null;
            });

            // Phone verification: the code is fixed per user, logged, and shown under /debug.
            app.Post("/rest/validatePhone", s, r =>
            {
                var user = s.UserOf(r);
                // The code must equal the user's SmsCode exactly; a wrong code leaves
                // PhoneValidated as it was and answers false.
                if (r["code"] != user.SmsCode) return false;
                user.PhoneValidated = true;
                return true;
            });
            app.Post("/rest/requestPhoneVerificationCode", s, r =>
            {
                var user = s.UserOf(r);
                // Sends the user's code again; the answer is always true.
                s.SendSms(user);
                return true;
            });
            app.Post("/rest/profile/updatePhone", s, r =>
            {
                var user = s.UserOf(r);
                var phone = r["phone"];
                // An invalid number is refused before anything changes, so the old number and its
                // verified state stay.
                if (!ValidPhone(phone)) return new { success = false, error = "error_invalid_phone_number", changed = false };
                // changed is false when the number equals the stored one; then no SMS goes out and
                // the verified state is kept.
                var changed = ChangePhone(s, user, phone);
                return new { success = true, error = (string)null, changed };
            });

            // Card registration: the page under payment/registercard (WebApi) registers the card,
            // these two tell the app where it ends and what came of it.
            app.Post("/rest/bankcard/registration/urls", s, r =>
            {
                s.UserOf(r);
                // The paths are appended to BaseUrl with no separator added; idParameter names the
                // query parameter that carries the registration id on the page's return.
                return new
                {
                    successUrl = r.BaseUrl + "payment/registercard/success",
                    failUrl = r.BaseUrl + "payment/registercard/fail",
                    abortUrl = r.BaseUrl + "payment/registercard/abort",
                    idParameter = "orderId"
                };
            });
            app.Post("/rest/bankcard/registration/poll", s, r =>
            {
                var user = s.UserOf(r);
                // A registration counts only if it belongs to the asking user, so another user's
                // id answers as unknown.
                var registration = s.CardRegistrations.FirstOrDefault(c => c.Id == r["id"] && c.User == user);
                // An unknown id still gets a full answer, with the id as sent and result Error,
                // rather than a failed request.
                return registration == null
                    ? new { registrationId = r["id"], result = CardRegistrationResult.Error, errorMessage = "unknown registration" }
                    : new { registrationId = registration.Id, result = registration.Result, errorMessage = registration.ErrorMessage };
            });

            // Profile
            app.Post("/rest/profile/personal", s, r =>
            {
                var u = s.UserOf(r);
                // emailValidated is always true, whatever the account.
                return new
                {
                    registeredUserId = u.Id, shortId = u.ShortId, email = u.Email, emailValidated = true, firstName = u.FirstName,
                    lastName = u.LastName, phoneNumber = u.Phone, phoneNumberValidated = u.PhoneValidated, oauthProvider = u.OAuthProvider,
                    oauthUserId = u.OAuthUserId, language = u.Language, currentBalance = u.Balance,
                    marketingMessagingEnabled = u.Marketing, talsaliaInformationMessagingEnabled = u.Information
                };
            });
            app.Post("/rest/profile/personal/save", s, r =>
            {
                var user = s.UserOf(r);
                var body = r.Body<PersonalSaveRequest>();
                // All checks run before any field is written, so a rejected save leaves the
                // profile as it was; the duplicate email check skips the user themselves.
                var errors = ValidatePerson(s, user, body.Email, body.FirstName, body.LastName, body.PhoneNumber);
                if (errors.Count > 0) return new { errors, success = false, phoneNumberChanged = false };
                user.Email = body.Email;
                user.FirstName = body.FirstName;
                user.LastName = body.LastName;
                // A missing language keeps the old one, while the two messaging flags are always
                // overwritten with the body's values.
                user.Language = body.Language ?? user.Language;
                user.Marketing = body.MarketingMessagingEnabled;
                user.Information = body.TalsaliaInformationMessagingEnabled;
                // The phone is changed last; a different number loses its verified state and a new
                // code is sent.
                return new { errors, success = true, phoneNumberChanged = ChangePhone(s, user, body.PhoneNumber) };
            });
            app.Post("/rest/profile/payment", s, r =>
            {
                var u = s.UserOf(r);
                // currentBankCardId is null when the user has no current card.
                return new
                {
                    registeredUserId = u.Id, invoiceRequired = u.InvoiceRequired, billingCompanyName = u.BillingName,
                    billingTaxNumber = u.BillingTax, currentBalance = u.Balance, currentBankCardId = u.CurrentCard?.Id,
                    billingCompanyAddress = u.BillingAddress, bankCards = u.Cards.Select(Dto.Card), paymentMode = u.PaymentMode,
                    company = Dto.Company(s.Company(u.CompanyId))
                };
            });
            // SavePayment decides which cards survive and when deleting is refused.
            app.Post("/rest/profile/payment/save", s, r => SavePayment(s, s.UserOf(r), r.Body<PaymentSaveRequest>()));
            app.Post("/rest/profile/cars", s, r =>
            {
                var u = s.UserOf(r);
                // currentCarId is null when the user has no current car.
                return new { registeredUserId = u.Id, currentCarId = u.CurrentCar?.Id, instantParkingEnabled = u.Instant, cars = u.Cars.Select(Dto.Car) };
            });
            app.Post("/rest/profile/cars/save", s, r => SaveCars(s, s.UserOf(r), r.Body<CarsSaveRequest>()));
            app.Post("/rest/profile/payDept", s, r =>
            {
                var user = s.UserOf(r);
                // Only a negative balance is a debt: -1500 is a debt of 1500, while 0 or more
                // answers error_no_debt, even for a user without a card.
                if (user.Balance >= 0) return Dto.Result("error_no_debt");
                // The current card must exist and not be expired at s.Now.
                if (user.CurrentCard == null || user.CurrentCard.ExpiredAt(s.Now)) return Dto.Result("error_no_bankcard");
                // A card that Declines fails the payment and the debt stays.
                if (user.CurrentCard.Declines) return Dto.Result("error_debt_payment_failed");
                Console.WriteLine($"[billing] debt of {-user.Balance} of {user.Email} settled on card {user.CurrentCard.Mask}");
                // The whole debt is cleared at once; there is no partial payment.
                user.Balance = 0;
                return Dto.Result(null);
            });

            // Coupons
            app.Post("/rest/profile/coupon/add", s, r =>
            {
                var user = s.UserOf(r);
                // AddCoupon's error code, or null on success, becomes the result.
                return Dto.Result(AddCoupon(s, user, r["code"]));
            });
            app.Post("/rest/profile/coupon/mycoupons", s, r =>
            {
                var u = s.UserOf(r);
                // Only coupons with value left and not past ValidTo are listed;
                // invitationCouponEnabled is always true and parkingRequired always false.
                return new
                {
                    myCouponCode = u.MyCouponCode, usersRegisteredWithMyCoupon = u.InvitedUsers,
                    myCoupons = u.Coupons.Where(c => c.Remaining > 0 && c.ValidTo > s.Now).Select(Dto.Coupon),
                    invitationCouponEnabled = true, invitationCouponSuccessAmount = s.Settings.InvitationCouponSuccessAmount,
                    invitationCouponSuccessThreshold = s.Settings.InvitationCouponThreshold,
                    invitationCouponAmount = s.Settings.InvitationCouponAmount, parkingRequired = false
                };
            });

            // Registration status and terms
            app.Post("/rest/profile/registrationStatusCheck", s, r =>
            {
                var u = s.UserOf(r);
                // expiredBankCard looks at the current card only, while validOrPendingBankCard is
                // true when any card is unexpired; the terms flags compare versions, so raising
                // TermsVersion makes every user who accepted an older one see it again.
                return new
                {
                    validOrPendingBankCard = u.Cards.Any(c => !c.ExpiredAt(s.Now)), phoneNumberValidated = u.PhoneValidated,
                    phoneNumber = u.Phone, balanceNegative = u.Balance < 0, expiredBankCard = u.CurrentCard?.ExpiredAt(s.Now) == true,
                    tosNotAccepted = u.TosVersion < s.Settings.TermsVersion, privacyNotAccepted = u.PrivacyVersion < s.Settings.PrivacyVersion,
                    companyParking = u.CompanyId != null
                };
            });
            app.Post("/rest/profile/acceptTerms", s, r =>
            {
                var user = s.UserOf(r);
                // A missing Types list counts as empty: nothing is accepted, but the call still
                // succeeds.
                var types = r.Body<AcceptTermsRequest>().Types ?? new List<TermsOfUseType>();
                // Accepting stores the server's current version, never one sent by the client.
                if (types.Contains(TermsOfUseType.TERMS_OF_SERVICE)) user.TosVersion = s.Settings.TermsVersion;
                if (types.Contains(TermsOfUseType.PRIVACY_POLICY)) user.PrivacyVersion = s.Settings.PrivacyVersion;
                return Dto.Result(null);
            });
        }

        /// <summary>
        /// A failure carries only the error code; user, ticket and access token are all null.
        /// </summary>
        static object AuthFailed(string error) => new { user = (object)null, errorCode = error, ticket = (string)null, accessToken = (string)null };

        /// <summary>
        /// Takes the possibly null result of the sign-in lookups, so an unknown user and a bad
        /// password give the same error.
        /// </summary>
        static object Auth(State s, User user)
        {
            if (user == null) return AuthFailed(Errors.Authentication);
            if (user.Disabled) return AuthFailed("error_user_disabled");
            // Each successful sign-in issues a new ticket; accessToken is null unless the user
            // holds an Apple token.
            return new { user = UserDto(s, user), errorCode = (string)null, ticket = s.IssueTicket(user), accessToken = user.AppleAccessToken };
        }

        /// <summary>
        /// validOrPendingBankCard is true when any card is unexpired at s.Now, not only the current
        /// one.
        /// </summary>
        public static object UserDto(State s, User u) => new
        {
            registeredUserId = u.Id, email = u.Email, emailValidated = true, firstName = u.FirstName, lastName = u.LastName,
            phoneNumber = u.Phone, phoneNumberValidated = u.PhoneValidated, oauthProvider = u.OAuthProvider, oauthUserId = u.OAuthUserId,
            language = u.Language, validOrPendingBankCard = u.Cards.Any(c => !c.ExpiredAt(s.Now)), currentBalance = u.Balance
        };

        /// <summary>7 to 15 digits, with an optional leading '+' and spaces, dashes or brackets between.</summary>
        static bool ValidPhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone)) return false;
            // Digits are counted anywhere: "+36 (1) 234-5678" has 10 and passes the 7 to 15 range.
            var digits = phone.Count(char.IsDigit);
            // A '+' is allowed only at the start; after it only digits, spaces, '-', '(', ')' and
            // '/' may appear, so any letter fails.
            return digits >= 7 && digits <= 15 && phone.TrimStart('+').All(c => char.IsDigit(c) || " -()/".Contains(c));
        }

        /// <summary>A new number must be verified again; its code goes out by SMS.</summary>
        static bool ChangePhone(State s, User user, string phone)
        {
            // The compare is exact, so "+36 1" and "+361" count as different numbers.
            if (user.Phone == phone) return false;
            user.Phone = phone;
            // A new number loses its verification, and its code goes out at once; the caller
            // reports true.
            user.PhoneValidated = false;
            s.SendSms(user);
            return true;
        }

        /// <summary>
        /// Collects every error instead of stopping at the first; self is null at registration, so
        /// any existing user with the same email is a duplicate.
        /// </summary>
        static List<string> ValidatePerson(State s, User self, string email, string firstName, string lastName, string phone)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(email)) errors.Add("error_email_required");
            else if (s.Users.Any(u => u != self && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))) errors.Add("error_email_duplicate");
            // One error covers either name being missing.
            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName)) errors.Add("error_fullname_required");
            if (string.IsNullOrWhiteSpace(phone)) errors.Add("error_phone_required");
            else if (!ValidPhone(phone)) errors.Add("error_invalid_phone_number");
            return errors;
        }

        /// <summary>Null when the plate is fine, else the error: missing, unknown country, or another user's.</summary>
        static string PlateError(State s, User self, string plate, string country)
        {
            if (string.IsNullOrWhiteSpace(plate)) return "error_plate_required";
            // The country must be in the seed's list; an unknown one gives the generic
            // Errors.Unknown, not a plate error.
            if (!s.Seed.PlateCountries.Contains(country)) return Errors.Unknown;
            // Only other users' cars count, so a user's own cars never clash with the plate.
            return s.Users.Any(u => u != self && u.Cars.Any(c => SamePlate(c, plate, country))) ? "error_license_plate_not_unique" : null;
        }

        /// <summary>
        /// Plates are compared after Normalize and ignoring case, countries exactly: "ab-123" and
        /// "AB 123" in the same country are the same plate.
        /// </summary>
        static bool SamePlate(Car car, string plate, string country) =>
            string.Equals(Normalize(car.Plate), Normalize(plate), StringComparison.OrdinalIgnoreCase) && car.Country == country;

        /// <summary>
        /// Keeps letters and digits only; a null plate becomes empty.
        /// </summary>
        static string Normalize(string plate) => new string((plate ?? "").Where(char.IsLetterOrDigit).ToArray());

        static object Register(State s, RegistrationRequest request, bool oauth)
        {
            var errors = ValidatePerson(s, null, request.Email, request.FirstName, request.LastName, request.PhoneNumber);
            if (oauth)
            {
                // Only facebook and apple are taken, and only with a non-empty id; the same
                // provider and id registered twice gives error_oauth_duplicate.
                if (request.OAuthProvider != "facebook" && request.OAuthProvider != "apple" || string.IsNullOrEmpty(request.OAuthUserId)) errors.Add(Errors.Authentication);
                else if (s.Users.Any(u => u.OAuthProvider == request.OAuthProvider && u.OAuthUserId == request.OAuthUserId)) errors.Add("error_oauth_duplicate");
            }
            else if (string.IsNullOrEmpty(request.Password)) errors.Add("error_password_required");
            // With no plate country given, the first seed country is used, both for the check and
            // for the stored car.
            var country = string.IsNullOrEmpty(request.PlateCountry) ? s.Seed.PlateCountries.FirstOrDefault() : request.PlateCountry;
            // Plate fields are checked only when a vehicle comes with the registration.
            if (request.WithVehicle && PlateError(s, null, request.PlateNumber, country) is string plateError) errors.Add(plateError);

            // The user is built before the outcome is known so that AddCoupon can attach a coupon
            // to it, but it joins s.Users only when no error was found; it starts with the current
            // terms and privacy versions accepted.
            var user = new User
            {
                Number = s.NextId(), Email = request.Email, Password = oauth ? null : request.Password, FirstName = request.FirstName, LastName = request.LastName,
                Phone = request.PhoneNumber, Language = string.IsNullOrEmpty(request.Language) ? "en" : request.Language,
                Marketing = request.MarketingMessagingEnabled, Information = request.TalsaliaInformationMessagingEnabled,
                Instant = request.InstantParkingEnabled, TosVersion = s.Settings.TermsVersion, PrivacyVersion = s.Settings.PrivacyVersion
            };
            if (oauth)
            {
                user.OAuthProvider = request.OAuthProvider;
                user.OAuthUserId = request.OAuthUserId;
                if (request.OAuthProvider == "apple") user.AppleAccessToken = "apple-" + Guid.NewGuid().ToString("N");
            }
            // The coupon is checked last, so a failed registration counts no invitation.
            if (errors.Count == 0 && !string.IsNullOrWhiteSpace(request.CouponCode) && AddCoupon(s, user, request.CouponCode.Trim()) is string couponError) errors.Add(couponError);
            // On failure nothing is stored and no ticket is issued.
            if (errors.Count > 0) return new { ticket = (string)null, userId = (string)null, errors, coupons = new List<object>() };

            // The car is made only after every check passed, and becomes the current car.
            if (request.WithVehicle)
            {
                var car = new Car { Id = s.NextId(), Plate = request.PlateNumber, Country = country, Type = request.CarType };
                user.Cars.Add(car);
                user.CurrentCarId = car.Id;
            }
            s.Users.Add(user);
            Console.WriteLine($"[register] {user.Email} (user {user.Id})");
            // A new account gets its phone verification code straight away.
            s.SendSms(user);
            // Registration adds at most one coupon, so at least one of coupon and invitationCoupon
            // is null; coupons lists every coupon held.
            return new
            {
                ticket = s.IssueTicket(user), userId = user.Id, errors,
                coupon = user.Coupons.Where(c => !c.Invitation).Select(Dto.Coupon).FirstOrDefault(),
                invitationCoupon = user.Coupons.Where(c => c.Invitation).Select(Dto.Coupon).FirstOrDefault(),
                coupons = user.Coupons.Select(Dto.Coupon), accessToken = user.AppleAccessToken
            };
        }

        /// <summary>
        /// Adds a seed coupon, or another driver's invitation code (worth InvitationCouponAmount
        /// for 90 days, counted for the inviter). Null on success, else the error code.
        /// </summary>
        static string AddCoupon(State s, User user, string code)
        {
            // Invitation codes are tried before seed codes, ignoring case; a user's own code never
            // counts, and a code that is both an inviter's and a seed's counts as the invitation.
            var inviter = s.Users.FirstOrDefault(u => u != user && string.Equals(u.MyCouponCode, code, StringComparison.OrdinalIgnoreCase));
            if (inviter != null)
            {
                // A user can hold one invitation coupon at most.
                if (user.Coupons.Any(c => c.Invitation)) return "error_invitation_coupon_already_added";
                user.Coupons.Add(new UserCoupon
                {
                    Coupon = new CouponSeed { Code = inviter.MyCouponCode, Value = s.Settings.InvitationCouponAmount },
                    ValidFrom = s.Now, ValidTo = s.Now.AddDays(90), Remaining = s.Settings.InvitationCouponAmount, Invitation = true
                });
                // The inviter's count rises only once the coupon is actually added.
                inviter.InvitedUsers++;
                return null;
            }
            var seed = s.Seed.Coupons.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
            if (seed == null) return "error_coupon_code_invalid";
            if (user.Coupons.Any(c => c.Coupon == seed)) return "error_coupon_already_added";
            // Seed windows are day offsets from the start of the day the server started: with
            // ValidFromDays 0 and ValidToDays 7, the coupon runs from that midnight to the
            // midnight seven days later.
            var from = s.Started.Date.AddDays(seed.ValidFromDays);
            var to = s.Started.Date.AddDays(seed.ValidToDays);
            if (s.Now < from) return "error_coupon_not_started";
            // The end is exclusive: at exactly the end time the coupon is already expired.
            if (s.Now >= to) return "error_coupon_expired";
            // The seed itself is kept on the coupon, which is how the already-added check above
            // finds it.
            user.Coupons.Add(new UserCoupon { Coupon = seed, ValidFrom = from, ValidTo = to, Remaining = seed.Value });
            return null;
        }

        /// <summary>A user with something running keeps at least one card and every car in use.</summary>
        public static bool HasRunning(State s, User user) =>
            s.Reservations.Any(r => r.User == user && (r.IsRunning || r.Pending != PendingGate.None))
            || s.StreetParkings.Any(p => p.User == user && p.End == null)
            || s.ChargingProcesses.Any(c => c.User == user && c.Completed == null);

        static object SavePayment(State s, User user, PaymentSaveRequest request)
        {
            var errors = new List<string>();
            var keep = (request.BankCards ?? new List<CardDto>()).Select(c => c.BankCardInfoId).ToHashSet();
            // Refused only when no card would be left while something is running: with cards 1 and
            // 2 and only 2 kept, the save passes even during a parking.
            if (user.Cards.Any(c => !keep.Contains(c.Id)) && !user.Cards.Any(c => keep.Contains(c.Id)) && HasRunning(s, user))
                errors.Add("error_bankcard_not_deletable");
            // Company payment needs a company.
            if (request.PaymentMode == PaymentMode.COMPANY && user.CompanyId == null) errors.Add("error_no_company_member");
            // Checks come first, so a refused save changes nothing.
            if (errors.Count > 0) return new { errors, success = false };

            // Cards not listed in the request are deleted; cards cannot be added here.
            user.Cards.RemoveAll(c => !keep.Contains(c.Id));
            // The requested current card is used when the user still has it, else the first
            // remaining card, or null when none is left.
            user.CurrentCardId = user.Cards.Any(c => c.Id == request.CurrentBankCardId) ? request.CurrentBankCardId : user.Cards.FirstOrDefault()?.Id;
            user.InvoiceRequired = request.InvoiceRequired;
            user.BillingName = request.BillingCompanyName;
            user.BillingTax = request.BillingTaxNumber;
            user.BillingAddress = request.BillingCompanyAddress;
            user.PaymentMode = request.PaymentMode;
            return new { errors, success = true };
        }

        static object SaveCars(State s, User user, CarsSaveRequest request)
        {
            var errors = new List<string>();
            var cars = request.Cars ?? new List<CarDto>();
            foreach (var car in cars)
            {
                // Each plate is checked against other users' cars.
                if (PlateError(s, user, car.LicensePlate, car.LicensePlateCountry) is string plateError) errors.Add(plateError);
                // A plate and country sent more than once is a duplicate; each copy adds the
                // error, and Distinct below reports it once.
                if (cars.Count(c => Normalize(c.LicensePlate) == Normalize(car.LicensePlate) && c.LicensePlateCountry == car.LicensePlateCountry) > 1) errors.Add("error_car_duplicate");
            }
            // Cars of running or pending reservations and of open street parkings are in use;
            // unlike HasRunning, charging processes are not counted here.
            var inUse = s.Reservations.Where(r => r.User == user && (r.IsRunning || r.Pending != PendingGate.None)).Select(r => r.Car)
                .Concat(s.StreetParkings.Where(p => p.User == user && p.End == null).Select(p => p.Car));
            // A car in use must stay in the request under its CarId.
            if (inUse.Any(c => c != null && cars.All(d => d.CarId != c.Id))) errors.Add("error_car_not_deletable");
            if (errors.Count > 0) return new { errors = errors.Distinct(), success = false };

            // The request is the whole new list: cars matched by a non-zero CarId are updated in
            // place, the rest get new ids, and cars left out are dropped; the order follows the
            // request.
            user.Cars = cars.Select(c => user.Cars.FirstOrDefault(old => old.Id == c.CarId && c.CarId != 0) is Car old
                ? Update(old, c) : Update(new Car { Id = s.NextId() }, c)).ToList();
            // The requested current car is kept when it still exists, else the first car, or null
            // with no cars.
            user.CurrentCarId = user.Cars.Any(c => c.Id == request.CurrentCarId) ? request.CurrentCarId : user.Cars.FirstOrDefault()?.Id;
            user.Instant = request.InstantParkingEnabled;
            return new { errors, success = true };
        }

        /// <summary>
        /// Overwrites all four fields from the request and returns the same car, so the Select
        /// above can use it for old and new cars alike.
        /// </summary>
        static Car Update(Car car, CarDto dto)
        {
            car.Plate = dto.LicensePlate;
            car.Country = dto.LicensePlateCountry;
            car.Type = dto.CarType;
            car.Remark = dto.Remark;
            return car;
        }

        // JSON bodies of the clients (RegistrationRequestDto, Profile*SaveRequestDto, AcceptTermsRequestDto).
        public class RegistrationRequest
        {
            public string Email, Password, FirstName, LastName, PhoneNumber, PlateNumber, PlateCountry, CouponCode;
            public string OAuthProvider, OAuthUserId, AccessToken, Language, Platform;
            /// <summary>
            /// WithVehicle decides whether the plate is checked and a car is made at registration.
            /// </summary>
            public bool WithVehicle, InstantParkingEnabled, MarketingMessagingEnabled, TalsaliaInformationMessagingEnabled;
            public CarType CarType;
        }

        public class PersonalSaveRequest
        {
            public string Ticket, Email, FirstName, LastName, PhoneNumber, Language;
            public bool MarketingMessagingEnabled, TalsaliaInformationMessagingEnabled;
        }

        /// <summary>
        /// Only the id: the save can keep or drop cards, never add them.
        /// </summary>
        public class CardDto { public long BankCardInfoId; }

        public class PaymentSaveRequest
        {
            public string Ticket, BillingCompanyName, BillingTaxNumber;
            public bool InvoiceRequired;
            /// <summary>
            /// Null, or an id the user no longer has, falls back to the first kept card.
            /// </summary>
            public long? CurrentBankCardId;
            public BillingAddress BillingCompanyAddress;
            public List<CardDto> BankCards;
            public PaymentMode PaymentMode;
        }

        /// <summary>
        /// A CarId of 0 always makes a new car.
        /// </summary>
        public class CarDto { public long CarId; public string LicensePlate, LicensePlateCountry, Remark; public CarType CarType; }

        public class CarsSaveRequest { public string Ticket; public long? CurrentCarId; public List<CarDto> Cars; public bool InstantParkingEnabled; }

        public class AcceptTermsRequest { public string Ticket; public List<TermsOfUseType> Types; }
    }
}
