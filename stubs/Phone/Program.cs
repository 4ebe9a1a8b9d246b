// The start: `dotnet run --project stubs/Phone` starts the app and reads commands from stdin:
// show | tap N|TEXT | type N TEXT|VALUE | pick N ITEM | pull N | back | wait SECONDS | quit. After each it prints the screen;
// at quit or the end of the input the user leaves the app (it goes to sleep and saves its properties).
// The web API stand-in's CA and what it was told (accounts, tokens) are kept in $HOME/.webapi.
using System;
using System.IO;

// The web APIs' stand-in (stubs/WebApi) runs in this process unless HTTPS_PROXY names one already running.
if (Environment.GetEnvironmentVariable("HTTPS_PROXY") == null)
{
    var dir = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".webapi")).FullName;
    new Dalvotra.WebApi.WebApiServer(Path.Combine(dir, "ca.pem"), 0, Path.Combine(dir, "state.json")).Start().UseInThisProcess();
}
var phone = new Dalvotra.Phone.Phone();
phone.Start();
Console.WriteLine(phone.Show());
string command;
while ((command = Console.ReadLine()) != null)
{
    var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0)
        continue;
    try
    {
        switch (parts[0])
        {
            case "show": break;
            case "tap": phone.Tap(command.Trim().Substring(4).Trim()); break;
            case "type": phone.Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
            case "pick": phone.Pick(parts[1], parts.Length > 2 ? parts[2] : ""); break;
            case "pull": phone.Pull(parts[1]); break;
            case "back": phone.Back(); break;
            case "wait": phone.Wait(double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
            case "quit": phone.Stop(); return;
            default: Console.WriteLine($"? {parts[0]}: show, tap, type, pick, pull, back, wait, quit"); continue;
        }
    }
    catch (ArgumentException e)
    {
        Console.WriteLine("! " + e.Message);
    }
    Console.WriteLine(phone.Show());
}
phone.Stop();
