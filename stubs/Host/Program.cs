/*
 * Starts the phone stand-in: reads hostsettings.json and --Key value overrides, creates the app
 * against the server stand-in at ServerUrl and shows its screen, which is printed again whenever
 * it changes. Each line typed is one touch command.
 */
using Microsoft.Extensions.Configuration;
using MobileTime_vNext.StandIn;

var settings = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "hostsettings.json"), optional: true)
    .AddCommandLine(args)
    .Build()
    .Get<PhoneSettings>() ?? new PhoneSettings();
if (!string.IsNullOrEmpty(settings.PhotoFile) && !File.Exists(settings.PhotoFile))
    settings.PhotoFile = Path.Combine(AppContext.BaseDirectory, settings.PhotoFile);
Console.WriteLine("Server stand-in: " + settings.ServerUrl + "   Commands: " + Screen.Commands);

var phone = new Phone(settings);
var input = new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        phone.Loop.Invoke(() => phone.Screen.Execute(line));
    phone.Loop.Invoke(() => phone.Quit = true);
}) { IsBackground = true };
input.Start();

string shown = null;
while (!phone.Quit)
{
    if (phone.Loop.RunOne(300))
        continue;
    var screen = phone.Screen.Render();
    if (screen != shown)
        Console.Write(Environment.NewLine + (shown = screen) + "> ");
}
