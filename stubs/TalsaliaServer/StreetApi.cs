// Part of the stand-in Talsalia server: street parking zones, their tariffs and street parking
// sessions with renewal and reminders (StreetParkingService).
namespace TalsaliaServer
{
    public static class StreetApi
    {
        /// <summary>Zones with a corner this close to the search point are listed.</summary>
        const double ZoneSearchMeters = 10000;

        public static void Map(WebApplication app, State s)
        {
            app.Post("/rest/street/parkingZones", s, r =>
            {
                double lat = r.Double("lat"), lng = r.Double("lng");
                return new
                {
                    success = true, error = (string)null,
                    zones = s.Seed.Zones.Where(z => z.Polygons.Any(p => p.Any(c => State.DistanceMeters(lat, lng, c[0], c[1]) <= ZoneSearchMeters)))
                        .Select(z => new { name = z.Name, zoneCode = z.ZoneCode, polygons = z.Polygons.Select(p => new { bounds = p.Select(c => new { lat = c[0], lng = c[1] }) }) })
                };
            });
            app.Post("/rest/street/parkingZoneProfile/v2", s, r =>
            {
                var zone = Zone(s, r["zoneCode"]);
                if (zone == null) return Dto.Result(Errors.Unknown);
                var carType = string.IsNullOrEmpty(r["carType"]) ? (CarType?)null : r.Enum<CarType>("carType");
                if (carType != null && !Allowed(zone, carType.Value)) return Dto.Result("error_street_parking_not_available_for_type");
                var user = s.TryUser(r["ticket"]);
                var car = user?.CurrentCar;
                // A company member's company (the profile offers its switch); the user's own choice preselected.
                var company = s.Company(user?.CompanyId);
                return new
                {
                    success = true, error = (string)null,
                    zoneInfo = new
                    {
                        // The hourly price is the one for the car type asked (else the current car's).
                        zoneProfile = Profile(zone, s.Now, carType ?? car?.Type),
                        // A guest may tap start: the app then asks them to sign up.
                        isStartable = user == null || car != null && Allowed(zone, car.Type) && !s.StreetParkings.Any(p => p.Car == car && p.End == null),
                        availableCars = (user?.Cars ?? new List<Car>()).Select(Dto.Car), car = Dto.Car(car), company = Dto.Company(company),
                        paymentMode = company != null ? user.PaymentMode : PaymentMode.BANK_CARD
                    }
                };
            });
            app.Post("/rest/street/streetParkingDetails", s, r => Own(s, r) is StreetParking p ? Details(s, p) : null);
            app.Post("/rest/street/streetParkingCurrentPrice", s, r =>
            {
                var p = Own(s, r);
                if (p == null) return Dto.Result(Errors.Unknown);
                return new { success = true, error = (string)null, currentPrice = p.TotalGrossPrice ?? Price(p, s.Now), isRunning = p.End == null, isStoppable = Stoppable(p) };
            });
            app.Post("/rest/street/startStreetParking", s, r =>
            {
                var user = s.UserOf(r);
                var zone = Zone(s, r["zoneCode"]);
                if (zone == null) return Dto.Result(Errors.Unknown);
                var car = r.OptLong("carId") is long carId ? user.Cars.FirstOrDefault(c => c.Id == carId) : user.CurrentCar;
                if (car == null) return Dto.Result("error_no_car");
                if (!Allowed(zone, car.Type)) return Dto.Result("error_street_parking_not_available_for_type");
                var mode = r.Enum<PaymentMode>("paymentMode");
                var blocker = !user.PhoneValidated ? "error_phone_not_validated" : s.PaymentBlocker(user, mode);
                if (blocker != null) return Dto.Result(blocker);
                if (s.StreetParkings.Any(p => p.Car == car && p.End == null)) return Dto.Result("error_car_street_parking_multiple");
                var notification = r.OptDate("ongoingNotificationDate") ?? (r.OptInt("ongoingNotificationMinutes") is int mins ? s.Now.AddMinutes(mins) : null);
                if (notification <= s.Now) return Dto.Result("error_street_parking_ongoing_notification_invalid_date");
                var parking = Begin(s, new StreetParking
                {
                    User = user, Zone = zone, Car = car, Renew = r.Bool("renew"), RenewNextDay = r.Bool("renewNextDay"), Notification = notification,
                    PaymentMode = mode, Company = mode == PaymentMode.COMPANY ? s.Company(user.CompanyId) : null
                }, s.Now);
                return new { success = true, error = (string)null, streetParkingId = (long?)parking.Id };
            });
            app.Post("/rest/street/stopStreetParking", s, r =>
            {
                var p = Own(s, r);
                if (p == null) return Dto.Result(Errors.Unknown);
                if (p.End != null) return Dto.Result("error_street_parking_already_ended");
                if (!Stoppable(p)) return Dto.Result("error_street_parking_not_stoppable");
                Finish(s, p, s.Now);
                return Dto.Result(null);
            });
            app.Post("/rest/street/saveRenewal", s, r =>
            {
                var p = Own(s, r);
                if (p == null) return Dto.Result(Errors.Unknown);
                if (p.End != null) return Dto.Result("error_street_parking_already_ended");
                p.Renew = r.Bool("renew");
                p.RenewNextDay = r.Bool("renewNextDay");
                return Dto.Result(null);
            });
            app.Post("/rest/street/restartStreetParking", s, r =>
            {
                var p = Own(s, r);
                if (p == null) return Dto.Result(Errors.Unknown);
                if (s.StreetParkings.Any(x => x.Car == p.Car && x.End == null)) return Dto.Result("error_car_street_parking_multiple");
                var blocker = s.PaymentBlocker(p.User, p.PaymentMode);
                if (blocker != null) return Dto.Result(blocker);
                var again = Begin(s, Copy(p), s.Now);
                return new { success = true, error = (string)null, streetParkingId = (long?)again.Id };
            });
            app.Post("/rest/street/disableOngoingNotification", s, r =>
            {
                var p = Own(s, r);
                if (p == null) return Dto.Result(Errors.Unknown);
                p.Notification = null;
                return Dto.Result(null);
            });
            app.Post("/rest/street/postponeNotification", s, r =>
            {
                var p = Own(s, r);
                if (p == null) return Dto.Result(Errors.Unknown);
                if (p.End != null) return Dto.Result("error_street_parking_already_ended");
                p.Notification = s.Now.AddMinutes(r.Int("postponeByMinutes"));
                return new { success = true, error = (string)null, newNotificationDate = p.Notification.Value };
            });
        }

        static Zone Zone(State s, string code) => s.Seed.Zones.FirstOrDefault(z => string.Equals(z.ZoneCode, code, StringComparison.OrdinalIgnoreCase));

        static bool Allowed(Zone zone, CarType type) => zone.CarTypes.Count == 0 || zone.CarTypes.Contains(type);

        static bool Stoppable(StreetParking p) => p.End == null && !p.Zone.IsFixTicketZone;

        static StreetParking Own(State s, Req r)
        {
            var user = s.UserOf(r);
            return s.StreetParkings.FirstOrDefault(p => p.Id == r.Long("streetParkingId") && p.User == user);
        }

        static StreetParking Begin(State s, StreetParking p, DateTime start)
        {
            p.Id = s.NextId();
            p.Start = start;
            s.StreetParkings.Add(p);
            return p;
        }

        static StreetParking Copy(StreetParking p) => new StreetParking
        {
            User = p.User, Zone = p.Zone, Car = p.Car, Renew = p.Renew, RenewNextDay = p.RenewNextDay, PaymentMode = p.PaymentMode, Company = p.Company
        };

        static void Finish(State s, StreetParking p, DateTime end)
        {
            p.End = end;
            p.TotalGrossPrice = Price(p, end);
            s.Bill(p.User, p.Company, p.TotalGrossPrice.Value, InvoiceableType.StreetParking, p.Zone.Name);
        }

        /// <summary>The zone's operation period running at 'at', else the next one (a week ahead at most).</summary>
        static (DateTime open, DateTime close)? Operation(Zone zone, DateTime at)
        {
            for (var day = at.Date; day < at.Date.AddDays(8); day = day.AddDays(1))
            {
                if (State.Period(zone.Days, zone.Hours, day) is var p && p != null && p.Value.close > at) return p;
            }
            return null;
        }

        static float? Discount(StreetParking p) => p.Zone.Discounts.TryGetValue(p.Car.Type.ToString(), out var m) ? m : null;

        /// <summary>
        /// A fix-ticket zone costs its minimum; otherwise the minutes inside operation hours at
        /// the hourly tarif (at least MinimumLength, at most MaxBillingLength), times a car-type
        /// discount, between MinimumCost and MaxBillingCost; the service fee on top.
        /// </summary>
        public static float Price(StreetParking p, DateTime end)
        {
            var zone = p.Zone;
            double cost;
            if (zone.IsFixTicketZone)
            {
                cost = zone.MinimumCost;
            }
            else
            {
                double minutes = 0;
                for (var day = p.Start.Date; day <= end.Date; day = day.AddDays(1))
                {
                    if (State.Period(zone.Days, zone.Hours, day) is var o && o != null)
                    {
                        var from = o.Value.open > p.Start ? o.Value.open : p.Start;
                        var to = o.Value.close < end ? o.Value.close : end;
                        if (to > from) minutes += (to - from).TotalMinutes;
                    }
                }
                minutes = Math.Max(Math.Ceiling(minutes), zone.MinimumLength);
                if (zone.MaxBillingLength != null) minutes = Math.Min(minutes, zone.MaxBillingLength.Value);
                cost = Math.Max(minutes / 60 * zone.Tarif * (Discount(p) ?? 1), zone.MinimumCost);
                if (zone.MaxBillingCost != null) cost = Math.Min(cost, zone.MaxBillingCost.Value);
            }
            return (float)Math.Round(cost + zone.ServiceFee);
        }

        /// <summary>
        /// Ends parkings at their limits: a fix ticket after MinimumLength, any parking after
        /// MaxParkingLength (both continue as a new parking when renewal is on), and a parking
        /// at the end of operation hours unless it renews on the next day.
        /// </summary>
        public static void Tick(State s, DateTime now)
        {
            for (var changed = true; changed;)
            {
                changed = false;
                foreach (var p in s.StreetParkings.Where(p => p.End == null).ToList())
                {
                    var zone = p.Zone;
                    var limit = zone.IsFixTicketZone ? zone.MinimumLength : zone.MaxParkingLength;
                    if (limit is int mins && p.Start.AddMinutes(mins) <= now)
                    {
                        var end = p.Start.AddMinutes(mins);
                        Finish(s, p, end);
                        if (p.Renew) Begin(s, Copy(p), end);
                        changed = true;
                    }
                    else if (!p.RenewNextDay && Operation(zone, p.Start) is var o && o != null && o.Value.close <= now)
                    {
                        Finish(s, p, o.Value.close);
                        changed = true;
                    }
                }
            }
        }

        static object Profile(Zone z, DateTime now, CarType? type = null)
        {
            var operation = Operation(z, now);
            var discount = type != null && z.Discounts.TryGetValue(type.ToString(), out var m) ? m : 1;
            return new
            {
                zoneCode = z.ZoneCode, name = z.Name, operationStart = operation?.open, operationEnd = operation?.close, tarif = z.Tarif * discount,
                serviceFee = z.ServiceFee, minimumCost = z.MinimumCost, minimumLength = z.MinimumLength, maxBillingCost = z.MaxBillingCost,
                maxBillingLength = z.MaxBillingLength, maxParkingLength = z.MaxParkingLength, isFixTicketZone = z.IsFixTicketZone
            };
        }

        public static object Details(State s, StreetParking p) => new
        {
            streetParkingId = p.Id, start = p.Start, end = p.End, totalGrossPrice = p.TotalGrossPrice ?? Price(p, s.Now), isRunning = p.End == null,
            isStoppable = Stoppable(p), isAutomaticRenewal = p.Renew, isAutomaticRenewalNextDay = p.RenewNextDay, ongoingNotificationDate = p.Notification,
            zoneProfile = Profile(p.Zone, p.End ?? s.Now),
            discount = Discount(p) is float m ? new { discountType = p.Car.Type.ToString(), discountMultiplier = (float?)m } : null
        };
    }
}
