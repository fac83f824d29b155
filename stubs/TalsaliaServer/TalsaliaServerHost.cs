// Part of the stand-in Talsalia server: the host, the JSON conventions of the app's clients, and
// the request plumbing every endpoint shares.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace TalsaliaServer
{
    public static class TalsaliaServerHost
    {
        /// <summary>
        /// Starts the server on 127.0.0.1:port (0 picks a free port, see BaseUrl) with the state
        /// read from seedPath, by default the seed.json beside this assembly.
        /// </summary>
        public static WebApplication Start(int port, string seedPath = null, Action<ServerSettings> configure = null)
        {
            seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(TalsaliaServerHost).Assembly.Location), "seed.json");
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), Json.Options);
            configure?.Invoke(seed.Settings);
            var state = new State(seed);

            // No watch on appsettings files: every start would hold an inotify instance (a test run starts one per test).
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory, Args = new[] { "--hostBuilder:reloadConfigOnChange=false" }
            });
            // Only problems (a handler's exception answers 500) reach the console, beside the
            // server's own [sms], [gate] and [billing] lines.
            builder.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();

            AccountApi.Map(app, state);
            ParkingApi.Map(app, state);
            PassApi.Map(app, state);
            StreetApi.Map(app, state);
            ChargerApi.Map(app, state);
            WebApi.Map(app, state);

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>"http://127.0.0.1:PORT/" of a started server.</summary>
        public static string BaseUrl(WebApplication app)
        {
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return address.TrimEnd('/') + "/";
        }

        /// <summary>
        /// A POST endpoint of the app's clients: the form (or JSON body) is read, the state is
        /// brought up to date and the handler runs under the state's lock; its result goes back as
        /// JSON. An unknown or expired ticket answers 401, a malformed field 400.
        /// </summary>
        internal static void Post(this WebApplication app, string path, State state, Func<Req, object> handler)
        {
            app.MapPost(path, async (HttpContext ctx) =>
            {
                var req = await Req.ReadAsync(ctx);
                object result;
                try
                {
                    lock (state.Lock)
                    {
                        state.Tick();
                        result = handler(req);
                    }
                }
                catch (Unauthorized)
                {
                    ctx.Response.StatusCode = 401;
                    result = new { success = false, error = Errors.Authentication };
                }
                catch (BadRequest ex)
                {
                    ctx.Response.StatusCode = 400;
                    result = new { success = false, error = ex.Message };
                }
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(JsonSerializer.Serialize(result, Json.Options));
            });
        }
    }

    /// <summary>The ticket is missing, unknown or expired.</summary>
    public class Unauthorized : Exception { }

    /// <summary>A field is missing or not in the client's format.</summary>
    public class BadRequest : Exception
    {
        public BadRequest(string field) : base($"bad or missing field '{field}'") { }
    }

    /// <summary>
    /// JSON as the clients read and write it: camelCase keys, enums by member name (ints are
    /// accepted too, as the clients' JSON bodies send them), dates as "yyyy-MM-dd HH:mm".
    /// </summary>
    public static class Json
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm";

        public static readonly JsonSerializerOptions Options = Create();

        static JsonSerializerOptions Create()
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true,
                IncludeFields = true,
                // Plain "+" and "&" in phone numbers and names, as a reader expects them.
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            };
            options.Converters.Add(new JsonStringEnumConverter());
            options.Converters.Add(new DateConverter());
            return options;
        }

        public static string Format(DateTime date) => date.ToString(DateFormat, CultureInfo.InvariantCulture);

        public static bool TryParse(string text, out DateTime date) =>
            DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

        class DateConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var text = reader.GetString();
                return TryParse(text, out var date) ? date : DateTime.Parse(text, CultureInfo.InvariantCulture);
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
                writer.WriteStringValue(Format(value));
        }
    }

    /// <summary>
    /// One client request: form fields, or the top-level members of a JSON body, by name.
    /// Numbers use the invariant culture, as the clients send them.
    /// </summary>
    public class Req
    {
        IFormCollection _form;
        string _body;
        JsonElement _json;

        public HttpContext Ctx { get; private set; }

        /// <summary>"scheme://host:port/" the client called, to build the addresses it is sent.</summary>
        public string BaseUrl => $"{Ctx.Request.Scheme}://{Ctx.Request.Host}/";

        public static async Task<Req> ReadAsync(HttpContext ctx)
        {
            var req = new Req { Ctx = ctx };
            if (ctx.Request.HasFormContentType)
            {
                req._form = await ctx.Request.ReadFormAsync();
            }
            else if (ctx.Request.ContentType?.Contains("json") == true)
            {
                req._body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                req._json = JsonDocument.Parse(req._body).RootElement.Clone();
            }
            return req;
        }

        public string this[string key]
        {
            get
            {
                if (_form != null)
                {
                    return _form.TryGetValue(key, out var value) ? value.ToString() : Ctx.Request.Query[key].FirstOrDefault();
                }
                if (_body != null && _json.ValueKind == JsonValueKind.Object && _json.TryGetProperty(key, out var element))
                {
                    return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
                }
                return Ctx.Request.Query[key].FirstOrDefault();
            }
        }

        public T Body<T>() => _body == null ? throw new BadRequest("body") : JsonSerializer.Deserialize<T>(_body, Json.Options);

        public string Str(string key) => string.IsNullOrEmpty(this[key]) ? throw new BadRequest(key) : this[key];
        public long Long(string key) => long.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : throw new BadRequest(key);
        public int Int(string key) => (int)Long(key);
        public long? OptLong(string key) => string.IsNullOrEmpty(this[key]) ? null : Long(key);
        public int? OptInt(string key) => string.IsNullOrEmpty(this[key]) ? null : Int(key);
        public double Double(string key) => double.TryParse(this[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : throw new BadRequest(key);
        public bool Bool(string key) => bool.TryParse(this[key], out var v) ? v : throw new BadRequest(key);
        public DateTime? OptDate(string key) => string.IsNullOrEmpty(this[key]) ? null : Json.TryParse(this[key], out var d) ? d : throw new BadRequest(key);
        public T Enum<T>(string key) where T : struct => System.Enum.TryParse<T>(this[key], true, out var v) ? v : throw new BadRequest(key);
        public List<int> Ints(string key) => string.IsNullOrEmpty(this[key]) ? new List<int>() : this[key].Split(',').Select(int.Parse).ToList();
    }
}
