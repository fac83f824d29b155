// Part of the stand-in Talsalia server: a stand-in for the Talsalia backend (and the Google
// geocoding/places and Facebook Graph calls the app makes), which cannot be had here. It keeps
// everything in memory, starts from seed.json and follows the app's clients (001_Talsalia/src/Service)
// for paths, fields and JSON. Start it with
//   dotnet run --project stubs/TalsaliaServer -- --port 5080 [--seed path] [--min-version 1.0.0]
//       [--current-version 1.0.0] [--store-url URL]
// and point the app's ServerUrl, GoogleMapsApiUrl and FacebookGraphUrl settings at http://127.0.0.1:5080/.
using TalsaliaServer;

var port = 5080;
string seedPath = null;
var overrides = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--seed": seedPath = args[i + 1]; break;
        case "--min-version": overrides["minVersion"] = args[i + 1]; break;
        case "--current-version": overrides["currentVersion"] = args[i + 1]; break;
        case "--store-url": overrides["storeUrl"] = args[i + 1]; break;
        default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
    }
}

var app = TalsaliaServerHost.Start(port, seedPath, settings =>
{
    if (overrides.TryGetValue("minVersion", out var min)) settings.MinVersion = min;
    if (overrides.TryGetValue("currentVersion", out var current)) settings.CurrentVersion = current;
    if (overrides.TryGetValue("storeUrl", out var store)) settings.StoreUrl = store;
});
Console.WriteLine($"Talsalia stand-in server listening on {TalsaliaServerHost.BaseUrl(app)} (Ctrl+C stops it)");
await app.WaitForShutdownAsync();
return 0;
