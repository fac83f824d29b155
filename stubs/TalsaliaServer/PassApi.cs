// Part of the stand-in Talsalia server: passes on sale per lot, bought passes, and parking with a
// pass through the lot's gates (PassService).
namespace TalsaliaServer
{
    public static class PassApi
    {
        public static void Map(WebApplication app, State s)
        {
            app.Post("/rest/availablePasses", s, r =>
            {
                s.UserOf(r);
                return s.Seed.Passes.Where(p => p.LotId == r.Long("parkingLotId")).Select(p => new
                {
                    availablePassId = p.Id, passType = p.PassType, price = p.Price, serviceFee = p.ServiceFee,
                    passUsageRestriction = p.Restriction, usageRestrictionFromHour = p.FromHour, usageRestrictionToHour = p.ToHour
                });
            });
            app.Post("/rest/buyPass", s, r =>
            {
                var user = s.UserOf(r);
                var offer = s.Seed.Passes.FirstOrDefault(p => p.Id == r.Long("availablePassId"));
                if (offer == null) return new { passId = (long?)null, errorCode = Errors.Unknown, asyncPayment = false };
                var mode = r.Enum<PaymentMode>("paymentMode");
                if (s.PaymentBlocker(user, mode) is string blocker) return new { passId = (long?)null, errorCode = blocker, asyncPayment = false };
                var start = string.IsNullOrEmpty(r["startDate"]) ? s.Now.Date
                    : DateTime.TryParseExact(r["startDate"], "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var d) ? d : throw new BadRequest("startDate");
                if (offer.PassType == PassType.Hour24 && start == s.Now.Date) start = s.Now;
                var pass = new Pass
                {
                    Id = s.NextId(), User = user, Offer = offer, Lot = s.Lot(offer.LotId), ValidFrom = start, ValidTo = ValidTo(offer.PassType, start),
                    Company = mode == PaymentMode.COMPANY ? s.Company(user.CompanyId) : null
                };
                s.Passes.Add(pass);
                s.Bill(user, pass.Company, offer.Price + offer.ServiceFee, InvoiceableType.Pass, pass.Lot.Name);
                return new { passId = (long?)pass.Id, errorCode = (string)null, asyncPayment = false };
            });
            app.Post("/rest/pinnedPasses", s, r =>
            {
                var user = s.UserOf(r);
                return s.Passes.Where(p => p.User == user && p.Pinned != null && !(p.ValidTo <= s.Now)).OrderBy(p => p.Pinned).Select(p => PassDto(s, r.BaseUrl, p));
            });
            app.Post("/rest/savePassIcon", s, r =>
            {
                var pass = Own(s, r);
                if (pass == null) return Dto.Result("error_pass_not_valid");
                pass.Icon = r.Enum<PassIcon>("icon");
                return Dto.Result(null);
            });
            app.Post("/rest/savePassPinned", s, r =>
            {
                var pass = Own(s, r);
                if (pass == null) return Dto.Result("error_pass_not_valid");
                pass.Pinned = r.Bool("pinned") ? s.Now : null;
                return Dto.Result(null);
            });
            app.Post("/rest/openGatePass", s, r => OpenGate(s, Own(s, r), r["gateIdentification"], r.OptLong("carId")));
            app.Post("/rest/passReservationDetail", s, r =>
            {
                var user = s.UserOf(r);
                var x = s.Reservations.FirstOrDefault(y => y.Id == r.Long("id") && y.User == user && y.PassId != null);
                if (x == null) return null;
                var pass = s.Passes.First(p => p.Id == x.PassId);
                return new
                {
                    reservationId = x.Id, passId = pass.Id, parkingLotId = x.Lot.Id, parkingLotName = x.Lot.Name, parkingLotAddress = Dto.Address(x.Lot),
                    start = x.Start, end = x.End, licensePlate = x.Car?.Plate, licensePlateCountryCode = x.Car?.Country,
                    parkingLotDefaultImage = ParkingApi.Image(r.BaseUrl, x.Lot), ratingEnabled = x.Lot.RatingEnabled, rating = x.Rating,
                    availableUntil = pass.ValidTo, walkOutEnabled = x.Lot.WalkOutEnabled, validFrom = pass.ValidFrom, validTo = pass.ValidTo,
                    unlimitedEntrance = pass.Offer.UnlimitedEntrance, passUsageRestriction = pass.Offer.Restriction,
                    usageRestrictionFromHour = pass.Offer.FromHour, usageRestrictionToHour = pass.Offer.ToHour, company = Dto.Company(pass.Company)
                };
            });
            app.Post("/rest/isPassParkingStarted", s, r =>
            {
                var pass = Own(s, r);
                var x = pass == null ? null : s.Reservations.Where(y => y.PassId == pass.Id).OrderByDescending(y => y.Id).FirstOrDefault();
                if (x == null) return Dto.Result("error_pass_not_valid");
                return GateResult(x, newReservation: true, async: x.Start == null, started: x.Start != null);
            });
            app.Post("/rest/isPassParkingEnded", s, r =>
            {
                var user = s.UserOf(r);
                var x = s.Reservations.FirstOrDefault(y => y.Id == r.Long("id") && y.User == user && y.PassId != null);
                return x == null ? Dto.Result(Errors.Unknown) : new { success = true, error = (string)null, finished = x.End != null };
            });
        }

        static Pass Own(State s, Req r)
        {
            var user = s.UserOf(r);
            return s.Passes.FirstOrDefault(p => p.Id == r.Long("passId") && p.User == user);
        }

        static DateTime? ValidTo(PassType type, DateTime from) => type switch
        {
            PassType.Daily => from.Date.AddDays(1),
            PassType.Hour24 => from.AddHours(24),
            PassType.Day7 => from.Date.AddDays(7),
            PassType.Weekly => from.Date.AddDays(7 - ((int)from.DayOfWeek + 6) % 7),
            PassType.Day30 => from.Date.AddDays(30),
            PassType.Monthly => new DateTime(from.Year, from.Month, 1).AddMonths(1),
            PassType.Day90 => from.Date.AddDays(90),
            _ => from.Date.AddDays(365),
        };

        /// <summary>Within its validity and, if restricted, its hours or the weekend.</summary>
        public static bool IsValid(Pass p, DateTime at)
        {
            if (at < p.ValidFrom || p.ValidTo <= at) return false;
            return p.Offer.Restriction switch
            {
                PassUsageRestriction.Time => p.Offer.FromHour <= at.Hour && at.Hour < p.Offer.ToHour,
                PassUsageRestriction.Weekend => at.DayOfWeek == DayOfWeek.Saturday || at.DayOfWeek == DayOfWeek.Sunday,
                _ => true,
            };
        }

        public static object PassDto(State s, string baseUrl, Pass p) => new
        {
            passId = p.Id, parkingLotId = p.Lot.Id, parkingLotName = p.Lot.Name, parkingLotAddress = Dto.Address(p.Lot),
            parkingLotImage = ParkingApi.Image(baseUrl, p.Lot), positionId = (long?)null, positionIdentification = (string)null,
            validFrom = p.ValidFrom, validTo = p.ValidTo, iconFileName = p.Icon, disabled = p.ValidTo <= s.Now, pinnedDate = p.Pinned,
            unlimitedEntrance = p.Offer.UnlimitedEntrance, passUsageRestriction = p.Offer.Restriction,
            usageRestrictionFromHour = p.Offer.FromHour, usageRestrictionToHour = p.Offer.ToHour, company = Dto.Company(p.Company)
        };

        static object GateResult(Reservation x, bool newReservation, bool async, bool started, IEnumerable<string> gates = null) => new
        {
            success = true, error = (string)null, reservationId = x?.Id, positionIdentification = x?.Position.Identification,
            positionImageUrl = (string)null, positionFloor = x?.Position.Floor, positionDescription = x?.Position.Description,
            identificationVisible = true, newReservation, async, started, customEntryMessage = false,
            gateIdentifications = gates ?? new List<string>(), companyCustomerSupportPhone = x?.Company?.SupportPhone
        };

        /// <summary>
        /// Entry when the pass has no parking running (a new pass parking on a free position),
        /// exit when it has (the parking ends). Without a gate named, the gates to pick from; an
        /// asynchronous gate completes when the driver is through (Tick).
        /// </summary>
        static object OpenGate(State s, Pass pass, string gateId, long? carId)
        {
            if (pass == null) return Dto.Result("error_pass_not_valid");
            var lot = pass.Lot;
            var running = s.Reservations.FirstOrDefault(y => y.PassId == pass.Id && (y.IsRunning || y.Pending != PendingGate.None));
            if (running != null && running.Pending != PendingGate.None) return GateResult(running, running.Pending == PendingGate.Entry, true, false);
            var gates = running == null ? lot.EntryGates : lot.ExitGates;
            if (lot.Gates.Count > 0 && string.IsNullOrWhiteSpace(gateId)) return GateResult(running, running == null, false, false, gates.Select(g => g.Id));
            var gate = lot.Gates.Count == 0 ? null : gates.FirstOrDefault(g => g.Id == gateId);
            if (lot.Gates.Count > 0 && gate == null) return Dto.Result("error_invalid_gate_identification");
            if (gate != null) Console.WriteLine($"[gate] {lot.Name} gate {gate.Id} opened for pass {pass.Id}");

            if (running != null)
            {
                if (gate?.Async == true)
                {
                    running.Pending = PendingGate.Exit;
                    running.GateOpened = s.Now;
                    return GateResult(running, false, true, false);
                }
                Parking.Finish(s, running, s.Now);
                return GateResult(running, false, false, false);
            }

            if (!IsValid(pass, s.Now)) return Dto.Result("error_pass_not_valid");
            if (pass.Used && !pass.Offer.UnlimitedEntrance) return Dto.Result("error_pass_used");
            var user = pass.User;
            var car = carId is long id ? user.Cars.FirstOrDefault(c => c.Id == id) : user.CurrentCar;
            if (car == null) return Dto.Result("error_no_car");
            var position = s.FreePositions(lot, s.Now, s.Now.AddMinutes(1)).FirstOrDefault();
            if (position == null) return Dto.Result("error_no_free_position");
            var x = new Reservation
            {
                Id = s.NextId(), User = user, Lot = lot, Position = position, Car = car, PlannedStart = s.Now, PassId = pass.Id,
                PaymentMode = pass.Company != null ? PaymentMode.COMPANY : PaymentMode.BANK_CARD, Company = pass.Company
            };
            s.Reservations.Add(x);
            pass.Used = true;
            if (gate?.Async == true)
            {
                x.Pending = PendingGate.Entry;
                x.GateOpened = s.Now;
                return GateResult(x, true, true, false);
            }
            x.Start = s.Now;
            return GateResult(x, true, false, true);
        }
    }
}
