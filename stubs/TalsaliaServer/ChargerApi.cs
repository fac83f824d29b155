// Part of the stand-in Talsalia server: chargers per lot and charging processes with energy,
// price and the wait for the cable (ChargerService).
namespace TalsaliaServer
{
    public static class ChargerApi
    {
        /// <summary>Energy a car takes before it is full and the charger stops by itself.</summary>
        public const double BatteryKwh = 60;

        /// <summary>Power delivered: 90 % of the charger's rating, in kW.</summary>
        public static double Throughput(ChargingProcess c) => c.Charger.Power * 0.9;

        public static double Energy(ChargingProcess c, DateTime at) =>
            Math.Min(BatteryKwh, Throughput(c) * ((c.End ?? at) - c.Start).TotalHours);

        static double Minutes(ChargingProcess c, DateTime at) => ((c.End ?? at) - c.Start).TotalMinutes;

        public static bool Occupied(State s, Charger charger) => s.ChargingProcesses.Any(c => c.Charger == charger && c.Completed == null);

        public static void Map(WebApplication app, State s)
        {
            app.Post("/rest/charger/list", s, r =>
            {
                s.UserOf(r);
                var lot = s.Lot(r.Long("parkingLotId"));
                if (lot == null) return new { success = false, error = Errors.Unknown, serviceFee = 0f, chargers = new List<object>() };
                return new { success = true, error = (string)null, serviceFee = lot.ServiceFee, chargers = s.Seed.Chargers.Where(c => c.LotId == lot.Id).Select(c => ChargerDto(s, c)) };
            });
            app.Post("/rest/charger/start", s, r =>
            {
                var user = s.UserOf(r);
                var charger = s.Seed.Chargers.FirstOrDefault(c => c.Id == r.Long("chargerId"));
                if (charger == null) return Dto.Result("error_invalid_charger_id");
                var car = r.OptLong("carId") is long carId ? user.Cars.FirstOrDefault(c => c.Id == carId) : user.CurrentCar;
                if (car == null) return Dto.Result("error_no_car");
                var mode = r.Enum<PaymentMode>("paymentMode");
                var blocker = !user.PhoneValidated ? "error_phone_not_validated" : s.PaymentBlocker(user, mode);
                if (blocker != null) return Dto.Result(blocker);
                if (Occupied(s, charger)) return Dto.Result("error_charger_occupied");
                if (charger.Faulty) return Dto.Result("error_charger_error");
                var process = new ChargingProcess
                {
                    Id = s.NextId(), User = user, Charger = charger, Lot = s.Lot(charger.LotId), Car = car, Start = s.Now,
                    PaymentMode = mode, Company = mode == PaymentMode.COMPANY ? s.Company(user.CompanyId) : null
                };
                s.ChargingProcesses.Add(process);
                Console.WriteLine($"[charger] {charger.Identifier} started for {user.Email}");
                return new { success = true, error = (string)null, chargingProcessId = (long?)process.Id, positionIdentification = charger.PositionIdentification };
            });
            app.Post("/rest/charger/stop", s, r =>
            {
                var c = Own(s, r);
                if (c == null) return Dto.Result("error_invalid_charge_id");
                var result = new
                {
                    success = c.End == null, error = c.End == null ? null : "error_charging_already_stopped", chargingProcessId = c.Id,
                    totalGrossPrice = (float?)Price(s, c, s.Now), chargingTimeMins = (int?)Math.Ceiling(Minutes(c, s.Now)),
                    stopOnlyWhenCableRemoved = c.Charger.CableAttached
                };
                if (c.End == null)
                {
                    c.End = s.Now;
                    c.StopReason = ChargingStopReason.USER_STOP;
                    // A charger with its own cable completes when the driver has taken it off (Tick).
                    if (!c.Charger.CableAttached) Complete(s, c);
                }
                return result;
            });
            app.Post("/rest/charger/status", s, r =>
            {
                var c = Own(s, r);
                if (c == null) return Dto.Result("error_invalid_charge_id");
                return Status(s, c);
            });
            app.Post("/rest/charger/isChargingEnded", s, r =>
            {
                var c = Own(s, r);
                if (c == null) return Dto.Result("error_invalid_charge_id");
                return new { success = true, error = (string)null, chargingProcessId = c.Id, completed = c.Completed != null };
            });
        }

        static ChargingProcess Own(State s, Req r)
        {
            var user = s.UserOf(r);
            return s.ChargingProcesses.FirstOrDefault(c => c.Id == r.Long("chargingProcessId") && c.User == user);
        }

        /// <summary>Energy at the charger's kWh price plus time at its minute price (the invoice's energy and time rows).</summary>
        static float Usage(ChargingProcess c, DateTime at) =>
            (float)(Math.Round(Energy(c, at) * c.Charger.PricePerKwh) + Math.Round(Minutes(c, at) * c.Charger.PricePerMinute));

        /// <summary>The usage with the lot's service fee on top: what is billed.</summary>
        static float Price(State s, ChargingProcess c, DateTime at) => Usage(c, at) + c.Lot.ServiceFee;

        public static void Complete(State s, ChargingProcess c)
        {
            c.Completed = s.Now;
            c.TotalGrossPrice = Price(s, c, c.End.Value);
            s.Bill(c.User, c.Company, c.TotalGrossPrice.Value, InvoiceableType.Charging, c.Lot.Name);
        }

        static object ChargerDto(State s, Charger c) => new
        {
            chargerId = c.Id, chargerIdentifier = c.Identifier, positionIdentification = c.PositionIdentification, plugType = c.PlugType,
            power = c.Power, cableAttached = c.CableAttached, midMeasurerId = c.MidMeasurerId, midMeasurerCertifiedTo = c.MidMeasurerCertifiedTo,
            pricing = new[]
            {
                new { title = "Energy", unit = "kWh", grossAmount = c.PricePerKwh },
                new { title = "Time", unit = "min", grossAmount = c.PricePerMinute },
            },
            occupied = Occupied(s, c)
        };

        static object Status(State s, ChargingProcess c)
        {
            var now = s.Now;
            var charging = c.End == null;
            var energy = Energy(c, now);
            var end = c.End ?? now;
            return new
            {
                success = true, error = (string)null,
                status = new
                {
                    throughputPower = charging ? (float)Throughput(c) : 0f, totalPower = (float)Math.Round(energy, 2),
                    // Three-phase 400 V.
                    actualCurrent = charging ? (float)Math.Round(Throughput(c) * 1000 / (400 * Math.Sqrt(3)), 1) : 0f,
                    // The app shows the service fee beside this price, on top of it.
                    currentPrice = Usage(c, now), chargeStart = c.Start, chargeEnd = c.End, stopReason = c.StopReason
                },
                charger = ChargerDto(s, c.Charger),
                invoiceRows = c.Completed == null ? new List<object>() : new List<object>
                {
                    new { invoiceRowId = c.Id * 10 + 1, title = "Energy", amount = (float)Math.Round(energy, 2), unit = "kWh", grossAmount = (float)Math.Round(energy * c.Charger.PricePerKwh) },
                    new { invoiceRowId = c.Id * 10 + 2, title = "Time", amount = (float)Math.Ceiling(Minutes(c, end)), unit = "min", grossAmount = (float)Math.Round(Minutes(c, end) * c.Charger.PricePerMinute) },
                    new { invoiceRowId = c.Id * 10 + 3, title = "Service fee", amount = 1f, unit = "pc", grossAmount = c.Lot.ServiceFee },
                },
                serviceFee = c.Lot.ServiceFee, paymentMode = c.PaymentMode, company = Dto.Company(c.Company)
            };
        }

        public static object ProcessDto(State s, ChargingProcess c) => new
        {
            chargingProcessId = c.Id, parkingLotId = c.Lot.Id, parkingLotName = c.Lot.Name, parkingLotAddress = Dto.Address(c.Lot),
            charger = ChargerDto(s, c.Charger), chargeStart = c.Start, chargeEnd = c.End, stopReason = c.StopReason,
            totalGrossPrice = c.TotalGrossPrice
        };
    }
}
