// Plays the phone's part: installs the Android head on the stand-in phone, points the app at a
// Talsalia server (the stand-in on 127.0.0.1), taps the launcher icon (MainActivity) and hands the
// phone the commands typed on the console ("help" lists them, "quit" ends).
//   dotnet run --project example -- [server-url] [settings-file]
// server-url: else $TALSALIA_SERVER, else http://127.0.0.1:5080/. settings-file: the app's stored
// settings (a new path starts fresh); else $TALSALIA_SETTINGS, else the stand-in's default file.
using System;
using Android.StandIn;
using Plugin.Settings;
using Talsalia.Droid;
using Talsalia.Helpers;

var server = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TALSALIA_SERVER") ?? "http://127.0.0.1:5080/";
server = server.TrimEnd('/') + "/";
if (args.Length > 1)
    CrossSettings.UseFile(args[1]);
Settings.ServerUrl = server;
Settings.GoogleMapsApiUrl = server;
Settings.FacebookGraphUrl = server;
Console.WriteLine($"Talsalia on the stand-in phone, server {server}, settings {CrossSettings.FilePath}");

var phone = new Phone();
phone.Install(typeof(MainActivity).Assembly);
phone.Launch();
phone.RunConsole(Console.In, Console.Out);
