// Part of the stand-in Talsalia server: lot search, reservations, parking through gates,
// extensions, open-ended and bike parking, guest and company bookings, search history
// (ParkingService, OpenEndedParkingService, BikeParkingService, CompanyService).
namespace TalsaliaServer
{
    public static class ParkingApi
    {
        static readonly int[] PriceInfoHours = { 1, 2, 3, 4, 6, 12, 24 };

        public static void Map(WebApplication app, State s)
        {
            // Search
            app.Post("/rest/search", s, r =>
            {
                var from = r.OptDate("from") ?? s.Now;
                var to = from.AddMinutes(r.Long("durationMins"));
                return Nearby(s, r).Where(l => l.Positions.Any(p => p.Kind != "bike"))
                    .Select(l => LotDto(s, r.BaseUrl, l, State.IsOpen(l, from, to) ? s.FreePositions(l, from, to).Count() : 0, State.Price(l, (to - from).TotalMinutes)));
            });
            app.Post("/rest/searchPosition", s, r =>
            {
                var lot = s.Lot(r.Long("lotId"));
                if (lot == null) return null;
                var user = s.TryUser(r["ticket"]);
                var from = r.OptDate("from") ?? s.Now;
                var to = from.AddMinutes(r.Long("durationMins"));
                var position = State.IsOpen(lot, from, to) ? Pick(s, lot, from, to, r.Ints("requiredServices")) : null;
                var price = State.Price(lot, (to - from).TotalMinutes);
                return new
                {
                    parkingLotInformation = LotDto(s, r.BaseUrl, lot, State.IsOpen(lot, from, to) ? s.FreePositions(lot, from, to).Count() : 0, price),
                    parkingPositionInformation = PositionDto(r.BaseUrl, lot, position, price),
                    availabilityRows = lot.Opening.Select(o => new { day = o.Days, hours = o.Hours }),
                    licensePlate = user?.CurrentCar?.Plate, serviceFee = lot.ServiceFee, utilizationVisible = lot.UtilizationVisible
                };
            });
            app.Post("/rest/openEnded/search", s, r =>
                Nearby(s, r).Where(l => l.Services.Contains(2) || l.BikeIntegration)
                    .Select(l => LotDto(s, r.BaseUrl, l, State.IsOpen(l, s.Now) ? s.FreePositions(l, s.Now, s.Now.AddMinutes(1), Kind(l)).Count() : 0, null)));
            app.Post("/rest/openEnded/searchPosition", s, r =>
            {
                var lot = s.Lot(r.Long("lotId"));
                if (lot == null) return null;
                var user = s.TryUser(r["ticket"]);
                var now = s.Now;
                var position = State.IsOpen(lot, now) ? Pick(s, lot, now, now.AddMinutes(1), r.Ints("requiredServices")) : null;
                var until = new[] { position == null ? null : s.AvailableUntil(position, now), State.ClosesAt(lot, now) }.Where(d => d != null).Min();
                // A company member's company (the profile offers its credit); the user's own choice preselected.
                var company = s.Company(user?.CompanyId);
                return new
                {
                    parkingLotInformation = LotDto(s, r.BaseUrl, lot, s.FreePositions(lot, now, now.AddMinutes(1), Kind(lot)).Count(), null),
                    parkingPositionInformation = PositionDto(r.BaseUrl, lot, position, null),
                    availabilityRows = lot.Opening.Select(o => new { day = o.Days, hours = o.Hours }),
                    licensePlate = user?.CurrentCar?.Plate, licensePlateCountryCode = user?.CurrentCar?.Country, availableUntil = until,
                    priceInfo = PriceInfo(lot), pricingType = lot.PricingType, serviceFee = lot.ServiceFee,
                    passId = user == null ? null : s.Passes.Where(p => p.User == user && p.Lot == lot && PassApi.IsValid(p, now)).Select(p => (long?)p.Id).FirstOrDefault(),
                    paymentMode = company != null ? user.PaymentMode : PaymentMode.BANK_CARD,
                    availableCars = (user?.Cars ?? new List<Car>()).Select(Dto.Car), selectedCarId = user?.CurrentCar?.Id,
                    company = Dto.Company(company), utilizationVisible = lot.UtilizationVisible
                };
            });

            // Search history
            app.Post("/rest/saveAddressSearch", s, r =>
            {
                var user = s.UserOf(r);
                var entry = user.History.FirstOrDefault(h => h.Address == r["address"] && h.Address2 == r["address2"]);
                if (entry == null) user.History.Add(entry = new HistoryEntry { Address = r["address"], Address2 = r["address2"] });
                entry.Lat = r.Double("lat");
                entry.Lng = r.Double("lng");
                entry.Count++;
                return true;
            });
            app.Post("/rest/searchAddressHistory", s, r =>
            {
                var user = s.UserOf(r);
                var term = r["term"] ?? "";
                return user.History.Where(h => Contains(h.Address, term) || Contains(h.Address2, term)).OrderByDescending(h => h.Count).Take(r.Int("max"))
                    .Select(h => new { address = h.Address, address2 = h.Address2, lat = h.Lat, lng = h.Lng, count = h.Count });
            });
            app.Post("/rest/searchReservationLots", s, r =>
            {
                var user = s.UserOf(r);
                var term = r["term"] ?? "";
                return s.Reservations.Where(x => x.User == user).Select(x => x.Lot).Distinct()
                    .Where(l => Contains(l.Name, term) || Contains(l.Street, term) || Contains(l.City, term)).Take(r.Int("max"))
                    .Select(l => new
                    {
                        parkingLotId = l.Id, parkingLotName = l.Name, address = $"{l.Street} {l.HouseNumber}, {l.ZipCode} {l.City}",
                        defaultImageUrl = Image(r.BaseUrl, l), latitude = l.Lat, longitude = l.Lng
                    });
            });

            // Reservations
            app.Post("/rest/reservations", s, r =>
            {
                var user = s.UserOf(r);
                return s.Reservations.Where(x => x.User == user).Select(x => Base(x));
            });
            app.Post("/rest/reservationDetail", s, r => Own(s, r, "id") is Reservation x ? Details(r.BaseUrl, x) : null);
            app.Post("/rest/reservation", s, r => Reserve(s, s.UserOf(r), r));
            app.Post("/rest/cancellationFee", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null || x.Start != null || x.Cancelled != null || x.End != null) return Dto.Result("error_not_cancellable");
                return new { success = true, error = (string)null, estimatedPrice = CancellationFee(s, x) };
            });
            app.Post("/rest/cancelReservation", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null || x.Cancelled != null || x.End != null) return Dto.Result("error_not_cancellable");
                if (x.Start != null || x.Pending != PendingGate.None) return Dto.Result("error_cancel_after_start");
                var fee = CancellationFee(s, x);
                x.Cancelled = s.Now;
                x.TotalGrossPrice = fee;
                s.Bill(x.User, x.Company, fee, InvoiceableType.Parking, x.Lot.Name);
                return new { success = true, error = (string)null, reservationId = x.Id };
            });
            app.Post("/rest/startParking", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null || x.Cancelled != null) return Dto.Result("error_reservation_not_startable");
                if (x.End != null) return Dto.Result("error_reservation_already_ended");
                if (x.Start != null || x.Pending != PendingGate.None) return Dto.Result("error_reservation_already_started");
                if (s.Now < x.PlannedStart.AddMinutes(-15) || x.PlannedEnd <= s.Now) return Dto.Result("error_reservation_not_startable");
                return Enter(s, x, r["gateIdentification"]);
            });
            app.Post("/rest/endParking", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null || x.Cancelled != null) return Dto.Result(Errors.Unknown);
                if (x.End != null) return Dto.Result("error_reservation_already_ended");
                if (x.Start == null) return Dto.Result("error_reservation_not_startable");
                return Leave(s, x, r["gateIdentification"]);
            });
            app.Post("/rest/openGate", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null || !x.IsRunning) return Dto.Result("error_reservation_not_startable");
                var gateId = r["gateIdentification"];
                if (gateId == null) return new { success = true, error = (string)null, reservationId = x.Id, gateIdentifications = x.Lot.Gates.Select(g => g.Id) };
                if (x.Lot.Gates.All(g => g.Id != gateId)) return Dto.Result("error_invalid_gate_identification");
                Console.WriteLine($"[gate] {x.Lot.Name} gate {gateId} opened for reservation {x.Id}");
                return new { success = true, error = (string)null, reservationId = x.Id, gateIdentifications = new List<string>() };
            });
            app.Post("/rest/rate", s, r =>
            {
                var x = Own(s, r, "reservationId");
                var rating = r.Int("rating");
                if (x?.End == null || !x.Lot.RatingEnabled || rating < 1 || rating > 5) return false;
                x.Rating = rating;
                return true;
            });

            // Extensions of a planned reservation
            app.Post("/rest/maxExtensionDate", s, r =>
            {
                var x = Own(s, r, "reservationId");
                var until = x == null ? null : ExtendableUntil(s, x);
                if (until == null) return Dto.Result("error_parking_not_extendable");
                return new { success = true, error = (string)null, estimatedPrice = Estimated(x), extendableUntil = until };
            });
            app.Post("/rest/extensionFee", s, r =>
            {
                var x = Own(s, r, "reservationId");
                var quote = x == null ? null : Quote(s, x, r.Int("extendWithMins"));
                if (quote == null) return Dto.Result("error_parking_not_extendable");
                return new { success = true, error = (string)null, newEstimatedPrice = quote.Value.price, extraCost = quote.Value.extra };
            });
            app.Post("/rest/extensionFeeMulti", s, r =>
            {
                var body = r.Body<ExtensionFeeMultiRequest>();
                var user = s.UserOf(r);
                var x = s.Reservations.FirstOrDefault(y => y.Id == body.ReservationId && y.User == user);
                var prices = (body.ExtendWithMins ?? new List<int>()).Select(m => (mins: m, quote: x == null ? null : Quote(s, x, m)))
                    .Where(q => q.quote != null).Select(q => new { extendWithMins = q.mins, newEstimatedPrice = q.quote.Value.price, extraCost = q.quote.Value.extra }).ToList();
                if (prices.Count == 0) return Dto.Result("error_parking_not_extendable");
                return new { success = true, error = (string)null, prices };
            });
            app.Post("/rest/extend", s, r =>
            {
                var x = Own(s, r, "reservationId");
                var mins = r.Int("extendWithMins");
                if (x == null || Quote(s, x, mins) == null) return Dto.Result("error_parking_not_extendable");
                x.PlannedEnd = x.PlannedEnd.Value.AddMinutes(mins);
                return Dto.Result(null);
            });
            app.Post("/rest/reservationCurrentPrice", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null) return Dto.Result(Errors.Unknown);
                return new { success = true, error = (string)null, currentPrice = x.TotalGrossPrice ?? (x.IsRunning ? Cost(s, x, s.Now) : Estimated(x)) };
            });

            // What the user has now
            app.Post("/rest/currentReservation", s, r => Current(s, s.UserOf(r)));
            app.Post("/rest/currentActivities", s, r =>
            {
                var user = s.UserOf(r);
                var charging = s.ChargingProcesses.Where(c => c.User == user && c.Completed == null).OrderBy(c => c.Start).FirstOrDefault();
                var street = s.StreetParkings.Where(p => p.User == user && p.End == null).OrderBy(p => p.Start).FirstOrDefault();
                return new
                {
                    currentCharging = charging == null ? null : new { chargingProcessId = charging.Id, chargeStart = charging.Start },
                    currentReservation = Current(s, user),
                    currentStreetParking = street == null ? null : new { streetParkingId = street.Id, start = street.Start }
                };
            });
            app.Post("/rest/reservationsAndPasses", s, r =>
            {
                var user = s.UserOf(r);
                return new
                {
                    reservations = s.Reservations.Where(x => x.User == user).Select(x => Base(x)),
                    streetParkings = s.StreetParkings.Where(p => p.User == user).Select(p => StreetApi.Details(s, p)),
                    chargingProcesses = s.ChargingProcesses.Where(c => c.User == user).Select(c => ChargerApi.ProcessDto(s, c)),
                    passes = s.Passes.Where(p => p.User == user).Select(p => PassApi.PassDto(s, r.BaseUrl, p))
                };
            });
            app.Post("/rest/guest/accept", s, r => AcceptGuest(s, s.UserOf(r), r["id"]));

            // Open-ended parking: started here, ended through /rest/endParking.
            app.Post("/rest/openEnded/startParking", s, r => StartOpenEnded(s, s.UserOf(r), r));
            app.Post("/rest/openEnded/isParkingStarted", s, r =>
            {
                var user = s.UserOf(r);
                var x = s.Reservations.Where(y => y.User == user && y.Position.Id == r.Long("positionId") && y.Cancelled == null).OrderByDescending(y => y.Id).FirstOrDefault();
                if (x == null) return Dto.Result("error_invalid_position_id");
                if (x.Start == null) return new { success = true, error = (string)null, reservationId = x.Id, async = true, started = false, gateIdentifications = new List<string>() };
                return Started(x, async: x.Lot.Gates.Any(g => g.Async));
            });
            app.Post("/rest/openEnded/reservationDetail", s, r => Own(s, r, "id") is Reservation x ? OpenEndedDetails(s, r.BaseUrl, x) : null);
            app.Post("/rest/openEnded/isParkingEnded", s, r =>
                Own(s, r, "id") is Reservation x ? new { success = true, error = (string)null, finished = x.End != null } : Dto.Result(Errors.Unknown));

            // Bike slots
            app.Post("/rest/bike/start", s, r =>
            {
                var user = s.UserOf(r);
                var lot = s.Lot(r.Long("parkingLotId"));
                var slot = lot?.Positions.FirstOrDefault(p => p.Kind == "bike" && string.Equals(p.SlotId, r["slotId"], StringComparison.OrdinalIgnoreCase));
                if (slot == null || !lot.BikeIntegration) return Dto.Result("error_invalid_position_id");
                var mode = r.Enum<PaymentMode>("paymentMode");
                if (s.PaymentBlocker(user, mode) is string blocker) return Dto.Result(blocker);
                if (!s.IsFree(slot, s.Now, s.Now.AddMinutes(1))) return Dto.Result("error_position_occupied");
                var x = Create(s, user, lot, slot, new Car { Type = CarType.BIKE }, s.Now, null, mode);
                x.Start = s.Now;
                Console.WriteLine($"[bike] slot {slot.SlotId} at {lot.Name} unlocked for {user.Email}");
                return new { success = true, error = (string)null, reservationId = (long?)x.Id };
            });
            app.Post("/rest/bike/stop", s, r =>
            {
                var x = Own(s, r, "reservationId");
                if (x == null || !string.Equals(x.Position.SlotId, r["slotId"], StringComparison.OrdinalIgnoreCase)) return Dto.Result("error_invalid_position_id");
                if (x.End != null) return Dto.Result("error_reservation_already_ended");
                Parking.Finish(s, x, s.Now);
                return new { success = true, error = (string)null, reservationId = (long?)x.Id };
            });

            // Company bookings
            app.Post("/rest/company/acceptInvitation", s, r =>
            {
                var user = s.UserOf(r);
                var company = s.Seed.Companies.FirstOrDefault(c => c.Invitations.Any(i => i.Code == r["code"]));
                var invitation = company?.Invitations.First(i => i.Code == r["code"]);
                var error = company == null ? "error_invitation_code_invalid"
                    : user.CompanyId == company.Id ? "error_already_company_member"
                    : user.CompanyId != null ? "error_member_another_company"
                    : invitation.Status == "used" ? "error_invitation_used"
                    : invitation.Status == "cancelled" ? "error_invitation_cancelled" : null;
                if (error != null) return Dto.Result(error);
                invitation.Status = "used";
                user.CompanyId = company.Id;
                return new { success = true, error = (string)null, company = Dto.Company(company) };
            });
            app.Post("/rest/company/reservationInit", s, r =>
            {
                var user = s.UserOf(r);
                var company = s.Company(user.CompanyId);
                return new
                {
                    availableCars = user.Cars.Select(Dto.Car), car = Dto.Car(user.CurrentCar),
                    availableParkingLots = (company?.LotIds ?? new List<long>()).Select(id => s.Lot(id)).Select(l => new
                    {
                        lotId = l.Id, name = l.Name,
                        bookingTimeRestriction = new { earliestPossibleBookingDateTime = s.Now, latestPossibleBookingDateTime = s.Now.Date.AddDays(company.BookingDaysAhead + 1).AddMinutes(-1) }
                    }),
                    customerCompany = Dto.Company(company)
                };
            });
            app.Post("/rest/company/reservation", s, r => CompanyReserve(s, s.UserOf(r), r));
        }

        #region Lots and positions

        static IEnumerable<Lot> Nearby(State s, Req r)
        {
            double lat = r.Double("lat"), lng = r.Double("lng");
            var services = r.Ints("requiredServices");
            return s.Seed.Lots.Where(l => l.CompanyId == null && State.DistanceMeters(lat, lng, l.Lat, l.Lng) <= r.Long("radius")
                && services.All(l.Services.Contains)).OrderBy(l => State.DistanceMeters(lat, lng, l.Lat, l.Lng));
        }

        static string Kind(Lot lot) => lot.BikeIntegration && lot.Positions.All(p => p.Kind == "bike") ? "bike" : "car";

        /// <summary>A free position; a charger position when a charger (service 1) is required.</summary>
        static Position Pick(State s, Lot lot, DateTime from, DateTime to, List<int> services) =>
            s.FreePositions(lot, from, to, Kind(lot)).OrderBy(p => p.Kind == "charger" ? 1 : 0).FirstOrDefault(p => !services.Contains(1) || p.Kind == "charger");

        public static string Image(string baseUrl, Lot lot) => $"{baseUrl}images/lot-{lot.Id}.png";

        public static object LotDto(State s, string baseUrl, Lot lot, int openPositions, float? estimatedPrice) => new
        {
            id = lot.Id, name = lot.Name, address = Dto.Address(lot), openPositions,
            totalPositions = lot.Positions.Count(p => p.Kind == Kind(lot) || Kind(lot) == "car" && p.Kind == "charger"),
            estimatedPrice, lowestHourlyPrice = lot.HourlyRate, rating = lot.Rating, defaultImage = Image(baseUrl, lot),
            availableServices = lot.Services.Select(id => new { id, name = s.Seed.Services.FirstOrDefault(x => x.Id == id)?.Name, iconUrl = $"{baseUrl}images/service-{id}.png" }),
            type = lot.Type, freeMins = lot.FreeMins, description = lot.Description, logoImage = $"{baseUrl}images/logo.png",
            promoText = lot.PromoText, promoLink = lot.PromoLink, gateAvailable = lot.Gates.Count > 0,
            chargerIntegrationAvailable = s.Seed.Chargers.Any(c => c.LotId == lot.Id), bikeIntegrationAvailable = lot.BikeIntegration,
            passesAvailable = s.Seed.Passes.Any(p => p.LotId == lot.Id), onlyWithPass = lot.OnlyWithPass,
            chargers = s.Seed.Chargers.Where(c => c.LotId == lot.Id).GroupBy(c => (c.PlugType, c.Power, c.CableAttached)).Select(g => new
            {
                plugType = g.Key.PlugType, power = g.Key.Power, cableAttached = g.Key.CableAttached, numberOfChargers = g.Count(),
                numberOfFreeChargers = g.Count(c => !ChargerApi.Occupied(s, c))
            }),
            ratingEnabled = lot.RatingEnabled
        };

        static object PositionDto(string baseUrl, Lot lot, Position p, float? estimatedPrice) => p == null ? null : new
        {
            id = p.Id, identification = p.Identification, defaultImage = $"{baseUrl}images/position-{p.Id}.png", floor = p.Floor, estimatedPrice, pricingType = lot.PricingType
        };

        static IEnumerable<object> PriceInfo(Lot lot) => PriceInfoHours.Select(h => new { numberOfHours = h, estimatedPrice = State.Price(lot, h * 60) });

        static bool Contains(string text, string term) => text != null && text.Contains(term, StringComparison.OrdinalIgnoreCase);

        #endregion

        #region Reservations

        static Reservation Own(State s, Req r, string key)
        {
            var user = s.UserOf(r);
            var id = r.Long(key);
            return s.Reservations.FirstOrDefault(x => x.Id == id && x.User == user);
        }

        static Reservation Create(State s, User user, Lot lot, Position position, Car car, DateTime start, DateTime? end, PaymentMode mode, Company company = null)
        {
            var x = new Reservation
            {
                Id = s.NextId(), User = user, Lot = lot, Position = position, Car = car, PlannedStart = start, PlannedEnd = end,
                PaymentMode = company != null ? PaymentMode.COMPANY : mode, Company = company ?? (mode == PaymentMode.COMPANY ? s.Company(user.CompanyId) : null)
            };
            s.Reservations.Add(x);
            return x;
        }

        static string Blocker(State s, User user, PaymentMode mode) =>
            user.CurrentCar == null ? "error_no_car" : !user.PhoneValidated ? "error_phone_not_validated" : s.PaymentBlocker(user, mode);

        static object Reserve(State s, User user, Req r)
        {
            var position = s.Position(r.Long("id"));
            if (position == null) return Dto.Result("error_invalid_position_id");
            var lot = s.LotOf(position);
            if (lot.OnlyWithPass) return Dto.Result("error_only_with_pass");
            if (lot.CompanyId != null) return Dto.Result("error_no_company_rights");
            var from = r.OptDate("from") ?? s.Now;
            var minutes = r.Int("durationMins");
            if (minutes < 15) return Dto.Result("error_reservation_too_short");
            var to = from.AddMinutes(minutes);
            if (from < s.Now.AddMinutes(-5) || !State.IsOpen(lot, from, to)) return Dto.Result("error_reservation_date_invalid");
            if (Blocker(s, user, user.PaymentMode) is string blocker) return Dto.Result(blocker);
            if (!s.IsFree(position, from, to)) return Dto.Result("error_position_unavailable");
            if (s.Reservations.Any(x => x.User == user && x.Lot == lot && x.Car == user.CurrentCar && x.Holds(from, to))) return Dto.Result("error_existing_reservations_on_lot");
            var reservation = Create(s, user, lot, position, user.CurrentCar, from, to, user.PaymentMode);
            reservation.AlertBeforeMin = r.OptInt("alertBeforeMin");
            return new { success = true, error = (string)null, reservationId = (long?)reservation.Id };
        }

        static float CancellationFee(State s, Reservation x) =>
            (x.PlannedStart - s.Now).TotalMinutes < s.Settings.FreeCancellationMinutes ? x.Lot.MinimumPrice : 0;

        public static float Estimated(Reservation x) =>
            x.PlannedEnd == null ? 0 : State.Price(x.Lot, (x.PlannedEnd.Value - x.PlannedStart).TotalMinutes) + x.Lot.ServiceFee;

        /// <summary>
        /// What the parking costs if it ends at 'end': a pass covers it; a planned reservation
        /// costs at least its booked time; a free stay has no service fee.
        /// </summary>
        public static float Cost(State s, Reservation x, DateTime end)
        {
            if (x.PassId != null) return 0;
            var start = x.Start ?? x.PlannedStart;
            var minutes = Math.Max((end - start).TotalMinutes, x.PlannedEnd == null ? 0 : (x.PlannedEnd.Value - x.PlannedStart).TotalMinutes);
            var price = State.Price(x.Lot, minutes);
            return price > 0 ? price + x.Lot.ServiceFee : 0;
        }

        static DateTime? ExtendableUntil(State s, Reservation x)
        {
            if (x.PlannedEnd == null || x.Cancelled != null || x.End != null || x.PlannedEnd < s.Now) return null;
            var end = x.PlannedEnd.Value;
            var until = new[] { s.AvailableUntil(x.Position, end), State.ClosesAt(x.Lot, end), end.AddHours(24) }.Where(d => d != null).Min();
            return until > end ? until : null;
        }

        static (float price, float extra)? Quote(State s, Reservation x, int mins)
        {
            var until = ExtendableUntil(s, x);
            if (until == null || mins <= 0 || x.PlannedEnd.Value.AddMinutes(mins) > until) return null;
            var price = State.Price(x.Lot, (x.PlannedEnd.Value.AddMinutes(mins) - x.PlannedStart).TotalMinutes) + x.Lot.ServiceFee;
            return (price, price - Estimated(x));
        }

        /// <summary>The one running, else the next one to come.</summary>
        static object Current(State s, User user)
        {
            var x = s.Reservations.Where(y => y.User == user && y.IsRunning).OrderBy(y => y.Start).FirstOrDefault()
                ?? s.Reservations.Where(y => y.User == user && y.Start == null && y.Cancelled == null && y.End == null && (y.PlannedEnd ?? DateTime.MaxValue) > s.Now)
                    .OrderBy(y => y.PlannedStart).FirstOrDefault();
            return x == null ? null : new
            {
                reservationId = x.Id, plannedStart = x.PlannedStart, plannedEnd = x.PlannedEnd, start = x.Start, end = x.End,
                cancellationDate = x.Cancelled, passId = x.PassId, carType = x.Car?.Type ?? CarType.CAR
            };
        }

        public static Dictionary<string, object> Base(Reservation x) => new()
        {
            ["reservationId"] = x.Id, ["parkingLotId"] = x.Lot.Id, ["parkingLotName"] = x.Lot.Name, ["parkingLotAddress"] = Dto.Address(x.Lot),
            ["plannedStart"] = x.PlannedStart, ["plannedEnd"] = x.PlannedEnd, ["start"] = x.Start, ["end"] = x.End, ["cancellationDate"] = x.Cancelled,
            ["licensePlate"] = x.Car?.Plate, ["carType"] = x.Car?.Type ?? CarType.CAR, ["licensePlateCountryCode"] = x.Car?.Country,
            ["totalGrossPrice"] = x.TotalGrossPrice, ["passId"] = x.PassId, ["paymentMode"] = x.PaymentMode, ["company"] = Dto.Company(x.Company)
        };

        static object Details(string baseUrl, Reservation x)
        {
            var d = Base(x);
            d["parkingLotDefaultImage"] = Image(baseUrl, x.Lot);
            d["estimatedPrice"] = Estimated(x);
            d["realPrice"] = x.End != null || x.Cancelled != null ? x.TotalGrossPrice : null;
            d["alertBeforeMin"] = x.AlertBeforeMin;
            d["ratingEnabled"] = x.Lot.RatingEnabled;
            d["rating"] = x.Rating;
            d["serviceFee"] = x.Lot.ServiceFee;
            d["parkingPositionIdentification"] = x.Position.Identification;
            d["walkOutEnabled"] = x.Lot.WalkOutEnabled;
            return d;
        }

        static object OpenEndedDetails(State s, string baseUrl, Reservation x)
        {
            var d = Base(x);
            d["parkingLotDefaultImage"] = Image(baseUrl, x.Lot);
            d["realPrice"] = x.End != null ? x.TotalGrossPrice : null;
            d["serviceFee"] = x.Lot.ServiceFee;
            d["ratingEnabled"] = x.Lot.RatingEnabled;
            d["rating"] = x.Rating;
            d["availableUntil"] = x.End != null ? null : new[] { s.AvailableUntil(x.Position, s.Now), State.ClosesAt(x.Lot, s.Now) }.Where(v => v != null).Min();
            d["priceInfo"] = PriceInfo(x.Lot);
            d["pricingType"] = x.Lot.PricingType;
            d["freeMins"] = x.Lot.FreeMins;
            d["walkOutEnabled"] = x.Lot.WalkOutEnabled;
            d["positionIdentification"] = x.Position.Identification;
            return d;
        }

        #endregion

        #region Gates

        /// <summary>The answer to a start: the driver is in (started), on the way (async), or must pick a gate.</summary>
        public static object Started(Reservation x, bool async = false, bool started = true, IEnumerable<string> gates = null) => new
        {
            success = true, error = (string)null, reservationId = x.Id, positionIdentification = x.Position.Identification,
            positionImageUrl = (string)null, positionFloor = x.Position.Floor, positionDescription = x.Position.Description,
            identificationVisible = true, async, started, customEntryMessage = false,
            gateIdentifications = gates ?? new List<string>(), companyCustomerSupportPhone = x.Company?.SupportPhone
        };

        /// <summary>
        /// Lets the driver in: at once on a lot without gates; without a gate named, the entry
        /// gates to pick from; an open-ended one through an asynchronous gate later (Tick), else
        /// now (the app waits on an asynchronous gate only for open-ended and pass parking).
        /// </summary>
        static object Enter(State s, Reservation x, string gateId)
        {
            if (x.Lot.Gates.Count == 0)
            {
                x.Start = s.Now;
                return Started(x);
            }
            if (gateId == null) return Started(x, started: false, gates: x.Lot.EntryGates.Select(g => g.Id));
            var gate = x.Lot.EntryGates.FirstOrDefault(g => g.Id == gateId);
            if (gate == null) return Dto.Result("error_invalid_gate_identification");
            Console.WriteLine($"[gate] {x.Lot.Name} gate {gate.Id} opened for reservation {x.Id}");
            if (gate.Async && x.IsOpenEnded)
            {
                x.Pending = PendingGate.Entry;
                x.GateOpened = s.Now;
                return Started(x, async: true, started: false);
            }
            x.Start = s.Now;
            return Started(x);
        }

        /// <summary>
        /// Lets the driver out and ends the parking, as Enter does; an asynchronous gate ends an
        /// open-ended one when the driver is through, a planned reservation ends at once.
        /// </summary>
        static object Leave(State s, Reservation x, string gateId)
        {
            object Ended(bool async, IEnumerable<string> gates = null) => new
            {
                success = true, error = (string)null, reservationId = x.Id, gateIdentifications = gates ?? new List<string>(), async,
                companyCustomerSupportPhone = x.Company?.SupportPhone
            };
            if (x.Pending == PendingGate.Exit) return Ended(true);
            if (x.Lot.Gates.Count == 0)
            {
                Parking.Finish(s, x, s.Now);
                return Ended(false);
            }
            if (gateId == null) return Ended(false, x.Lot.ExitGates.Select(g => g.Id));
            var gate = x.Lot.ExitGates.FirstOrDefault(g => g.Id == gateId);
            if (gate == null) return Dto.Result("error_invalid_gate_identification");
            Console.WriteLine($"[gate] {x.Lot.Name} gate {gate.Id} opened for reservation {x.Id}");
            if (gate.Async && x.IsOpenEnded)
            {
                x.Pending = PendingGate.Exit;
                x.GateOpened = s.Now;
                return Ended(true);
            }
            Parking.Finish(s, x, s.Now);
            return Ended(false);
        }

        #endregion

        static object StartOpenEnded(State s, User user, Req r)
        {
            var position = s.Position(r.Long("positionId"));
            if (position == null) return Dto.Result("error_invalid_position_id");
            var lot = s.LotOf(position);
            if (lot.OnlyWithPass) return Dto.Result("error_only_with_pass");
            var car = r.OptLong("carId") is long carId ? user.Cars.FirstOrDefault(c => c.Id == carId) : user.CurrentCar;
            if (car == null) return Dto.Result("error_no_car");
            var mode = r.Enum<PaymentMode>("paymentMode");
            if (Blocker(s, user, mode) is string blocker) return Dto.Result(blocker);
            if (!State.IsOpen(lot, s.Now) || !s.IsFree(position, s.Now, s.Now.AddMinutes(1))) return Dto.Result("error_position_unavailable");
            if (s.Reservations.Any(x => x.User == user && x.Car == car && (x.IsRunning || x.Pending != PendingGate.None))) return Dto.Result("error_existing_car_in_lot");
            var gateId = r["gateIdentification"];
            if (lot.Gates.Count > 0 && gateId == null)
            {
                return new { success = true, error = (string)null, reservationId = 0L, started = false, async = false, gateIdentifications = lot.EntryGates.Select(g => g.Id) };
            }
            if (gateId != null && lot.EntryGates.All(g => g.Id != gateId)) return Dto.Result("error_invalid_gate_identification");
            return Enter(s, Create(s, user, lot, position, car, s.Now, null, mode), gateId);
        }

        static object AcceptGuest(State s, User user, string id)
        {
            var guest = s.Seed.GuestReservations.FirstOrDefault(g => g.Id == id);
            var error = guest == null ? "error_invalid_guest_reservation_id"
                : guest.Status == "accepted" ? "error_guest_reservation_already_accepted"
                : guest.Status == "cancelled" ? "error_guest_reservation_cancelled"
                : guest.Status == "expired" ? "error_guest_reservation_expired"
                : user.CurrentCar == null ? "error_no_car" : null;
            if (error != null) return Dto.Result(error);
            var lot = s.Lot(guest.LotId);
            var from = s.Now.AddMinutes(guest.StartInMinutes);
            var to = from.AddMinutes(guest.DurationMins);
            var position = s.FreePositions(lot, from, to).FirstOrDefault();
            if (position == null) return Dto.Result("error_no_free_position");
            // On a company's lot the company pays for its guest.
            Create(s, user, lot, position, user.CurrentCar, from, to, user.PaymentMode, s.Company(lot.CompanyId));
            guest.Status = "accepted";
            return Dto.Result(null);
        }

        static object CompanyReserve(State s, User user, Req r)
        {
            var company = s.Company(user.CompanyId);
            if (company == null) return Dto.Result("error_no_company_member");
            var lot = s.Lot(r.Long("lotId"));
            if (lot == null || !company.LotIds.Contains(lot.Id)) return Dto.Result("error_company_reservation_no_rights");
            var car = r.OptLong("carId") is long carId ? user.Cars.FirstOrDefault(c => c.Id == carId) : user.CurrentCar;
            if (car == null) return Dto.Result("error_no_car");
            var from = r.OptDate("from") ?? s.Now;
            var to = r.OptDate("to") ?? throw new BadRequest("to");
            if (from < s.Now.AddMinutes(-5) || to <= from || to > s.Now.Date.AddDays(company.BookingDaysAhead + 1)) return Dto.Result("error_company_reservation_date_invalid");
            if ((to - from).TotalMinutes < 15) return Dto.Result("error_reservation_too_short");
            if (!company.HasBankCard) return Dto.Result("error_no_company_bankcard");
            var position = s.FreePositions(lot, from, to).FirstOrDefault();
            if (position == null) return Dto.Result("error_company_position_unavailable");
            var x = Create(s, user, lot, position, car, from, to, PaymentMode.COMPANY, company);
            x.AlertBeforeMin = r.OptInt("alertBeforeMin");
            return new { success = true, error = (string)null, reservationId = (long?)x.Id, parkingPositionIdentification = position.Identification };
        }

        public class ExtensionFeeMultiRequest { public string Ticket; public long ReservationId; public List<int> ExtendWithMins; }
    }

    public static class Parking
    {
        /// <summary>Ends a parking at 'end' and bills it.</summary>
        public static void Finish(State s, Reservation x, DateTime end)
        {
            x.End = end;
            x.TotalGrossPrice = ParkingApi.Cost(s, x, end);
            s.Bill(x.User, x.Company, x.TotalGrossPrice.Value, InvoiceableType.Parking, x.Lot.Name);
        }
    }
}
