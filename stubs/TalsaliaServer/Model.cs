// Part of the stand-in Talsalia server: the seed (read from seed.json), the in-memory state, and
// the rules several areas share: distance, opening hours, free positions, tariffs and billing.
using System.Globalization;

namespace TalsaliaServer
{
    // Enums with the member names (and order) of the app's DTO enums.
    public enum PaymentMode { BANK_CARD, COMPANY }
    public enum CarType { CAR, BUS, MOTOR, VAN, TRUCK, BIKE }
    public enum PlugType { Type1, Type2, CCS, CHAdeMO, TeslaSuperCharger }
    public enum PricingType { Minute, HalfHour, Hour, Daily, DailyDynamic }
    public enum PassType { Daily, Day7, Weekly, Day30, Monthly, Hour24, Day90, Day365 }
    public enum PassUsageRestriction { Time, Weekend }
    public enum PassIcon { Home, Work, Custom1, Custom2 }
    public enum ChargingStopReason { USER_STOP, VEHICLE_CHARGED, VEHICLE_NOT_CONNECTED, CHARGER_ERROR, UNKNOWN, CONNECTOR_LOCK_FAILURE }
    public enum InvoiceableType { Parking, Charging, StreetParking, Pass }
    public enum TermsOfUseType { TERMS_OF_SERVICE, PRIVACY_POLICY }
    public enum CardRegistrationResult { Successful, Error, InProgress }

    public static class Errors
    {
        public const string Authentication = "error_authentication";
        public const string Unknown = "error_unknown";
    }

    #region Seed

    public class Seed
    {
        public ServerSettings Settings = new ServerSettings();
        public List<LotService> Services = new();
        public List<Lot> Lots = new();
        public List<Charger> Chargers = new();
        public List<Zone> Zones = new();
        public List<PassOffer> Passes = new();
        public List<CouponSeed> Coupons = new();
        public List<string> PlateCountries = new();
        public List<Place> Addresses = new();
        public List<Company> Companies = new();
        public List<GuestReservation> GuestReservations = new();
        public List<Slide> Slides = new();
        public List<FacebookProfile> FacebookProfiles = new();
    }

    public class ServerSettings
    {
        public string MinVersion = "1.0.0";
        public string CurrentVersion = "1.0.0";
        /// <summary>Null: the server's own /store page.</summary>
        public string StoreUrl;
        /// <summary>How long a driver takes through an asynchronous gate.</summary>
        public int AsyncGateSeconds = 6;
        /// <summary>How long after a stop a charger with its own cable waits for the cable.</summary>
        public int CableWaitSeconds = 10;
        public int TicketLifetimeMinutes = 1440;
        public int TermsVersion = 1;
        public int PrivacyVersion = 1;
        /// <summary>A reservation cancelled later than this before its start costs the lot's minimum price.</summary>
        public int FreeCancellationMinutes = 60;
        public int OngoingNotificationMinutes = 60;
        public int InvitationCouponAmount = 500;
        public int InvitationCouponThreshold = 3;
        public int InvitationCouponSuccessAmount = 1000;
    }

    public class LotService { public long Id; public string Name; }

    public class Lot
    {
        public long Id;
        public string Name, Type, Description, PromoText, PromoLink;
        public string Street, HouseNumber, ZipCode, City, CountryCode;
        public double Lat, Lng;
        public PricingType PricingType = PricingType.Hour;
        public float HourlyRate, MinimumPrice, ServiceFee;
        public float? DailyPrice;
        public int FreeMins;
        public float Rating;
        public bool RatingEnabled = true, WalkOutEnabled, OnlyWithPass, BikeIntegration, UtilizationVisible;
        public long? CompanyId;
        public List<int> Services = new();
        public List<Opening> Opening = new();
        public List<Gate> Gates = new();
        public List<Position> Positions = new();

        public IEnumerable<Gate> EntryGates => Gates.Where(g => g.Direction != "out");
        public IEnumerable<Gate> ExitGates => Gates.Where(g => g.Direction != "in");
    }

    /// <summary>Days "Mon-Fri", "Sat", "Mon-Sun"; hours "07:00-22:00" ("24:00" is midnight).</summary>
    public class Opening { public string Days, Hours; }

    /// <summary>Direction "in", "out" or "both"; an asynchronous gate takes the driver AsyncGateSeconds.</summary>
    public class Gate { public string Id, Direction = "both"; public bool Async; }

    /// <summary>Kind "car", "charger" (a car position with a charger) or "bike" (SlotId typed by the rider).</summary>
    public class Position { public long Id; public string Identification, Description, Kind = "car", SlotId; public int? Floor; }

    public class Charger
    {
        public long Id, LotId;
        public string Identifier, PositionIdentification, MidMeasurerId;
        public DateTime? MidMeasurerCertifiedTo;
        public PlugType PlugType;
        public int Power;
        public bool CableAttached, Faulty;
        public float PricePerKwh, PricePerMinute;
    }

    public class Zone
    {
        public string ZoneCode, Name, Days = "Mon-Sat", Hours = "08:00-18:00";
        public double Tarif, MinimumCost;
        public float ServiceFee;
        public int MinimumLength;
        public double? MaxBillingCost;
        public int? MaxBillingLength, MaxParkingLength;
        public bool IsFixTicketZone;
        /// <summary>Empty: every car type may park.</summary>
        public List<CarType> CarTypes = new();
        /// <summary>Car type name to price multiplier.</summary>
        public Dictionary<string, float> Discounts = new();
        /// <summary>Each polygon a list of [lat, lng].</summary>
        public List<List<double[]>> Polygons = new();
    }

    public class PassOffer
    {
        public long Id, LotId;
        public PassType PassType;
        public float Price, ServiceFee;
        public PassUsageRestriction? Restriction;
        public int? FromHour, ToHour;
        public bool UnlimitedEntrance = true;
    }

    /// <summary>Validity in days relative to the server's start.</summary>
    public class CouponSeed
    {
        public string Code;
        public float Value;
        public int ValidFromDays, ValidToDays;
        public List<string> ParkingLotNames = new();
        public List<InvoiceableType> ServiceTypes = new();
    }

    public class Place { public string PlaceId, Name, Street, Number, ZipCode, City; public double Lat, Lng; }

    public class Company
    {
        public long Id;
        public string Name, SupportEmail, SupportPhone;
        public List<long> LotIds = new();
        public int BookingDaysAhead = 14;
        public bool HasBankCard = true;
        public float Balance;
        /// <summary>Status "open", "used" or "cancelled"; an open code is used up by its first member.</summary>
        public List<Invitation> Invitations = new();
    }

    public class Invitation { public string Code, Status = "open"; }

    /// <summary>Status "open", "accepted", "cancelled" or "expired"; the booking starts StartInMinutes after acceptance.</summary>
    public class GuestReservation { public string Id, Status = "open"; public long LotId; public int StartInMinutes, DurationMins; }

    public class Slide { public string Lang, Title, Description, Image; }

    public class FacebookProfile { public string Id, Email, FirstName, LastName; }

    #endregion

    #region Runtime state

    public class User
    {
        public long Number;
        public string Id => Number.ToString(CultureInfo.InvariantCulture);
        public string ShortId => "T" + (Number * 7919 % 1000003).ToString("X5");
        public string MyCouponCode => "INV-" + ShortId;
        /// <summary>The SMS code of this user: fixed per user, logged and shown under /debug.</summary>
        public string SmsCode => (1000 + Number * 7919 % 9000).ToString(CultureInfo.InvariantCulture);
        public string Email, Password, FirstName, LastName, Phone, Language = "en";
        public bool PhoneValidated, Marketing, Information, InvoiceRequired, Instant, Disabled;
        public string OAuthProvider, OAuthUserId, AppleAccessToken;
        public float Balance;
        public List<Card> Cards = new();
        public long? CurrentCardId, CurrentCarId, CompanyId;
        public List<Car> Cars = new();
        public string BillingName, BillingTax;
        public BillingAddress BillingAddress;
        public PaymentMode PaymentMode;
        public int TosVersion, PrivacyVersion;
        public List<UserCoupon> Coupons = new();
        public int InvitedUsers;
        public List<HistoryEntry> History = new();

        public Card CurrentCard => Cards.FirstOrDefault(c => c.Id == CurrentCardId) ?? Cards.FirstOrDefault();
        public Car CurrentCar => Cars.FirstOrDefault(c => c.Id == CurrentCarId) ?? Cars.FirstOrDefault();
    }

    public class Card
    {
        public long Id;
        public string Mask;
        public short Year, Month;
        /// <summary>The test card 4000 0000 0000 0002 registers, but every payment on it fails.</summary>
        public bool Declines;
        public bool ExpiredAt(DateTime now) => new DateTime(Year, Month, 1).AddMonths(1) <= now;
    }

    public class Car { public long Id; public string Plate, Country, Remark; public CarType Type; }

    public class BillingAddress { public long AddressId; public string City, Comment, HouseNumber, StreetName, ZipCode, CountryCode; public double? GeoLat, GeoLng; }

    public class UserCoupon { public CouponSeed Coupon; public DateTime ValidFrom, ValidTo; public float Remaining; public bool Invitation; }

    public class HistoryEntry { public string Address, Address2; public double Lat, Lng; public int Count; }

    public class Session { public string Ticket; public User User; public DateTime LastUsed; }

    public class CardRegistration { public string Id; public User User; public CardRegistrationResult Result = CardRegistrationResult.InProgress; public string ErrorMessage; }

    public enum PendingGate { None, Entry, Exit }

    /// <summary>Every parking on a lot: planned reservation, open-ended, pass, bike or company booking.</summary>
    public class Reservation
    {
        public long Id;
        public User User;
        public Lot Lot;
        public Position Position;
        public Car Car;
        public DateTime PlannedStart;
        /// <summary>Null: open-ended (also pass and bike parking).</summary>
        public DateTime? PlannedEnd, Start, End, Cancelled;
        public int? AlertBeforeMin, Rating;
        public long? PassId;
        public PaymentMode PaymentMode;
        public Company Company;
        public float? TotalGrossPrice;
        public PendingGate Pending;
        public DateTime GateOpened;

        public bool IsOpenEnded => PlannedEnd == null;
        public bool IsRunning => Start != null && End == null;
        /// <summary>The span it holds its position: from its (planned) start until it ends, was cancelled, or its planned end.</summary>
        public bool Holds(DateTime from, DateTime to) =>
            Cancelled == null && End == null && (Start ?? PlannedStart) < to && (PlannedEnd == null || Start != null || PlannedEnd > from);
    }

    public class Pass
    {
        public long Id;
        public User User;
        public PassOffer Offer;
        public Lot Lot;
        public DateTime ValidFrom;
        public DateTime? ValidTo, Pinned;
        public PassIcon Icon = PassIcon.Custom1;
        public bool Used;
        public Company Company;
    }

    public class StreetParking
    {
        public long Id;
        public User User;
        public Zone Zone;
        public Car Car;
        public DateTime Start;
        public DateTime? End, Notification;
        public bool Renew, RenewNextDay;
        public PaymentMode PaymentMode;
        public Company Company;
        public float? TotalGrossPrice;
    }

    public class ChargingProcess
    {
        public long Id;
        public User User;
        public Charger Charger;
        public Lot Lot;
        public Car Car;
        public DateTime Start;
        public DateTime? End, Completed;
        public ChargingStopReason? StopReason;
        public PaymentMode PaymentMode;
        public Company Company;
        public float? TotalGrossPrice;
    }

    #endregion

    public class State
    {
        public readonly object Lock = new object();
        public readonly Seed Seed;
        public readonly DateTime Started = DateTime.Now;
        public readonly List<User> Users = new();
        public readonly Dictionary<string, Session> Sessions = new();
        public readonly List<CardRegistration> CardRegistrations = new();
        public readonly List<Reservation> Reservations = new();
        public readonly List<Pass> Passes = new();
        public readonly List<StreetParking> StreetParkings = new();
        public readonly List<ChargingProcess> ChargingProcesses = new();
        long _nextId = 1000;

        public State(Seed seed) => Seed = seed;

        public ServerSettings Settings => Seed.Settings;
        public DateTime Now => DateTime.Now;
        public long NextId() => ++_nextId;

        public Lot Lot(long id) => Seed.Lots.FirstOrDefault(l => l.Id == id);
        public Company Company(long? id) => Seed.Companies.FirstOrDefault(c => c.Id == id);
        public Lot LotOf(Position position) => Seed.Lots.First(l => l.Positions.Contains(position));
        public Position Position(long id) => Seed.Lots.SelectMany(l => l.Positions).FirstOrDefault(p => p.Id == id);

        /// <summary>The user of a valid ticket (its lifetime starts again), else 401.</summary>
        public User UserOf(Req r) => TryUser(r["ticket"]) ?? throw new Unauthorized();

        public User TryUser(string ticket)
        {
            if (string.IsNullOrEmpty(ticket) || !Sessions.TryGetValue(ticket, out var session)) return null;
            if (session.LastUsed.AddMinutes(Settings.TicketLifetimeMinutes) < Now)
            {
                Sessions.Remove(ticket);
                return null;
            }
            session.LastUsed = Now;
            return session.User;
        }

        public string IssueTicket(User user)
        {
            var ticket = Guid.NewGuid().ToString("N");
            Sessions[ticket] = new Session { Ticket = ticket, User = user, LastUsed = Now };
            return ticket;
        }

        public void SendSms(User user) =>
            Console.WriteLine($"[sms] to {user.Phone} ({user.Email}): your Talsalia verification code is {user.SmsCode}");

        /// <summary>
        /// Moves time-driven state forward: drivers through asynchronous gates, chargers whose
        /// cable was removed or whose car is full, street parkings at their limits.
        /// </summary>
        public void Tick()
        {
            var now = Now;
            foreach (var r in Reservations.Where(r => r.Pending != PendingGate.None && r.GateOpened.AddSeconds(Settings.AsyncGateSeconds) <= now))
            {
                var through = r.GateOpened.AddSeconds(Settings.AsyncGateSeconds);
                if (r.Pending == PendingGate.Entry) r.Start = through;
                else Parking.Finish(this, r, through);
                r.Pending = PendingGate.None;
            }
            foreach (var c in ChargingProcesses.Where(c => c.Completed == null))
            {
                if (c.End == null && ChargerApi.Energy(c, now) >= ChargerApi.BatteryKwh)
                {
                    c.End = c.Start.AddHours(ChargerApi.BatteryKwh / ChargerApi.Throughput(c));
                    c.StopReason = ChargingStopReason.VEHICLE_CHARGED;
                }
                if (c.End != null && (!c.Charger.CableAttached || c.End.Value.AddSeconds(Settings.CableWaitSeconds) <= now))
                {
                    ChargerApi.Complete(this, c);
                }
            }
            StreetApi.Tick(this, now);
        }

        #region Shared rules

        public static double DistanceMeters(double lat1, double lng1, double lat2, double lng2)
        {
            const double R = 6371000;
            double ToRad(double d) => d * Math.PI / 180;
            var dLat = ToRad(lat2 - lat1);
            var dLng = ToRad(lng2 - lng1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRad(lat1)) * Math.Cos(ToRad(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * R * Math.Asin(Math.Sqrt(a));
        }

        static readonly string[] DayNames = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        public static bool DayMatches(string days, DayOfWeek day)
        {
            var parts = days.Split('-');
            var from = Array.IndexOf(DayNames, parts[0]);
            var to = Array.IndexOf(DayNames, parts[^1]);
            var d = (int)day;
            // Monday-based, so "Mon-Sun" covers the whole week.
            int MondayBased(int weekday) => (weekday + 6) % 7;
            return MondayBased(from) <= MondayBased(d) && MondayBased(d) <= MondayBased(to);
        }

        /// <summary>The opening period ("07:00-22:00") of a day as times on that day; null when closed.</summary>
        public static (DateTime open, DateTime close)? Period(string days, string hours, DateTime day)
        {
            if (!DayMatches(days, day.DayOfWeek)) return null;
            var parts = hours.Split('-');
            TimeSpan T(string s) => s == "24:00" ? TimeSpan.FromDays(1) : TimeSpan.ParseExact(s, @"hh\:mm", CultureInfo.InvariantCulture);
            return (day.Date + T(parts[0]), day.Date + T(parts[1]));
        }

        public static bool IsOpen(Lot lot, DateTime at) =>
            lot.Opening.Any(o => Period(o.Days, o.Hours, at) is var p && p != null && p.Value.open <= at && at < p.Value.close);

        /// <summary>Open for the whole of [from, to), checked every five minutes.</summary>
        public static bool IsOpen(Lot lot, DateTime from, DateTime to)
        {
            for (var t = from; t < to; t = t.AddMinutes(5))
            {
                if (!IsOpen(lot, t)) return false;
            }
            return IsOpen(lot, to.AddMinutes(-1));
        }

        /// <summary>When the lot next closes after 'from', looking a week ahead; null if it never does.</summary>
        public static DateTime? ClosesAt(Lot lot, DateTime from)
        {
            for (var t = from; t < from.AddDays(7); t = t.AddMinutes(5))
            {
                if (!IsOpen(lot, t)) return t;
            }
            return null;
        }

        public bool IsFree(Position position, DateTime from, DateTime to) =>
            !Reservations.Any(r => r.Position == position && r.Holds(from, to));

        public IEnumerable<Position> FreePositions(Lot lot, DateTime from, DateTime to, string kind = "car") =>
            lot.Positions.Where(p => (p.Kind == kind || kind == "car" && p.Kind == "charger") && IsFree(p, from, to));

        /// <summary>The first reservation start after 'from' on the position, which ends an open-ended stay there.</summary>
        public DateTime? AvailableUntil(Position position, DateTime from) =>
            Reservations.Where(r => r.Position == position && r.Cancelled == null && r.End == null && r.Start == null && r.PlannedStart > from)
                .Select(r => (DateTime?)r.PlannedStart).Min();

        /// <summary>
        /// Parking price for a stay of the given minutes: free within FreeMins, else whole
        /// billing units (minute, half hour, hour or day) at the hourly rate (DailyPrice a day),
        /// never less than MinimumPrice. The service fee comes on top.
        /// </summary>
        public static float Price(Lot lot, double minutes)
        {
            if (minutes <= lot.FreeMins) return 0;
            double Units(double m, double unit) => Math.Ceiling(m / unit);
            double ByUnits(double m) => lot.PricingType switch
            {
                PricingType.Minute => Units(m, 1) * lot.HourlyRate / 60,
                PricingType.HalfHour => Units(m, 30) * lot.HourlyRate / 2,
                PricingType.Hour => Units(m, 60) * lot.HourlyRate,
                _ => Units(m, 1440) * (lot.DailyPrice ?? lot.HourlyRate * 24),
            };
            var price = ByUnits(minutes);
            if (lot.DailyPrice != null && lot.PricingType < PricingType.Daily)
            {
                // A day never costs more than the daily price.
                var days = Math.Floor(minutes / 1440);
                var rest = minutes - days * 1440;
                price = days * lot.DailyPrice.Value + (rest > 0 ? Math.Min(ByUnits(rest), lot.DailyPrice.Value) : 0);
            }
            return (float)Math.Round(Math.Max(price, lot.MinimumPrice));
        }

        /// <summary>
        /// Settles an amount: a company pays from its balance; a driver's coupons are used first,
        /// the rest goes on the registered card (recorded only: the stand-in charges nothing),
        /// and without a usable card, or on the declining test card, it becomes debt (a negative
        /// balance).
        /// </summary>
        public void Bill(User user, Company company, float amount, InvoiceableType type, string lotName)
        {
            if (amount <= 0) return;
            if (company != null)
            {
                company.Balance -= amount;
                Console.WriteLine($"[billing] {company.Name} billed {amount} for {type} ({user.Email})");
                return;
            }
            foreach (var coupon in user.Coupons.Where(c => c.Remaining > 0 && c.ValidFrom <= Now && Now < c.ValidTo
                && (c.Coupon.ServiceTypes.Count == 0 || c.Coupon.ServiceTypes.Contains(type))
                && (c.Coupon.ParkingLotNames.Count == 0 || c.Coupon.ParkingLotNames.Contains(lotName))))
            {
                var used = Math.Min(coupon.Remaining, amount);
                coupon.Remaining -= used;
                amount -= used;
                if (amount <= 0) return;
            }
            var card = user.CurrentCard;
            if (card != null && !card.ExpiredAt(Now) && !card.Declines)
            {
                Console.WriteLine($"[billing] {amount} for {type} recorded on card {card.Mask} of {user.Email}");
            }
            else
            {
                user.Balance -= amount;
                Console.WriteLine($"[billing] {amount} for {type} not paid, added to the debt of {user.Email}");
            }
        }

        /// <summary>
        /// Why the user may not start something paid, or null: a company payment needs
        /// membership and a company card; a private one a valid card and no debt.
        /// </summary>
        public string PaymentBlocker(User user, PaymentMode mode)
        {
            if (mode == PaymentMode.COMPANY)
            {
                var company = Company(user.CompanyId);
                if (company == null) return "error_no_company_member";
                if (!company.HasBankCard) return "error_no_company_bankcard";
                return company.Balance < 0 ? "error_company_balance_negative" : null;
            }
            if (user.Balance < 0) return "error_balance_negative";
            if (user.CurrentCard == null) return "error_no_bankcard";
            return user.CurrentCard.ExpiredAt(Now) ? "error_bankcard_expired" : null;
        }

        #endregion
    }

    /// <summary>Shapes shared by several areas, with the client DTOs' keys.</summary>
    public static class Dto
    {
        public static object Address(Lot lot) => new
        {
            addressId = lot.Id, city = lot.City, comment = (string)null, geoLat = lot.Lat, geoLng = lot.Lng,
            houseNumber = lot.HouseNumber, streetName = lot.Street, zipCode = lot.ZipCode, countryCode = lot.CountryCode
        };

        public static object Car(Car car) => car == null ? null : new
        {
            carId = car.Id, licensePlate = car.Plate, licensePlateCountry = car.Country, carType = car.Type, remark = car.Remark
        };

        public static object Company(Company company) => company == null ? null : new
        {
            customerCompanyId = company.Id, name = company.Name, supportEmail = company.SupportEmail, supportPhone = company.SupportPhone
        };

        public static object Card(Card card) => new
        {
            bankCardInfoId = card.Id, cardNumberMask = card.Mask, expirationDateYear = card.Year, expirationDateMonth = card.Month
        };

        public static object Coupon(UserCoupon c) => new
        {
            code = c.Coupon.Code, value = c.Remaining, validFrom = c.ValidFrom, validTo = c.ValidTo,
            parkingLotNames = c.Coupon.ParkingLotNames, serviceTypes = c.Coupon.ServiceTypes
        };

        public static object Result(string error) => new { success = error == null, error };
    }
}
