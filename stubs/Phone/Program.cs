// Stand-in for the phone: `dotnet run --project stubs/Phone [-- "<return link>"]` launches the app (with the link
// as the Intent's data when given), prints the screen, then takes one command a line from standard input
// (screen, tap N, hold N, type N TEXT, pick N I, swipe N [left|right], pinch N, pull N, back, flyout, wait SECONDS,
// notification N (taps the Nth notification of the shade), quit) and prints the screen after each.
using System;
using System.Linq;
using System.Text;

Console.OutputEncoding = Encoding.UTF8;
Console.InputEncoding = Encoding.UTF8;

var server = Environment.GetEnvironmentVariable("TORRITEC_SERVER");
var dataDir = Environment.GetEnvironmentVariable("TORRITEC_PHONE_DIR");
var phone = new PhoneSession(string.IsNullOrEmpty(server) ? "http://127.0.0.1:5080/" : server,
    string.IsNullOrEmpty(dataDir) ? "phone-data" : dataDir);

phone.Launch(args.FirstOrDefault());
Console.WriteLine(phone.Screen());

string line;
while (!phone.Finished && (line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0)
        continue;
    Console.WriteLine("> " + line.Trim());
    var screen = phone.Run(line);
    if (screen.Length > 0)
        Console.WriteLine(screen);
}
if (!phone.Finished)
    phone.Run("quit");
