// Stand-in for the phone: reads commands on stdin and prints the screen after each one (README).
using System;
using System.Globalization;
using System.Linq;
using Device;

var screen = new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
var phone = new Phone();
Phone.StartServer();
phone.Launch();
screen.Write(phone.Screen());
int logShown = 0;
for (string line; (line = Console.ReadLine()?.Trim()) != null;)
{
    if (line == "") continue;
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string Rest(int from) => string.Join(" ", w.Skip(from));
    double Num(int i) => double.Parse(w[i], CultureInfo.InvariantCulture);
    try
    {
        switch (w[0])
        {
            case "quit": StubServer.ServerApp.Stop(); return;
            case "screen": break;
            case "tap":
                bool hasRow = w.Length > 2 && int.TryParse(w[^1], out _);
                if (!phone.Tap(hasRow ? string.Join(" ", w[1..^1]) : Rest(1), hasRow ? int.Parse(w[^1]) : -1)) screen.WriteLine("(nothing happened)");
                break;
            case "type": phone.Type(w[1], Rest(2)); break;
            case "swipe": if (!phone.Swipe(w[1], int.Parse(w[2]), w[3])) screen.WriteLine("(the row did not move)"); break;
            case "menu": phone.Menu(Rest(1)); break;
            case "button": phone.Button(Rest(1)); break;
            case "nav": phone.Nav(w[1]); break;
            case "back": phone.Back(); break;
            case "permission": phone.Permission(w[1] == "allow" ? true : w[1] == "deny" ? false : throw new ArgumentException("permission allow|deny")); break;
            case "location": phone.Location(Num(1), Num(2)); break;
            case "notify": phone.Notify(w[1]); break;
            case "log":
                var lines = phone.Log().Split('\n');
                screen.WriteLine(string.Join("\n", lines.Skip(logShown)));
                logShown = lines.Length;
                continue;
            default: screen.WriteLine("commands: screen, tap ID [ROW], type ID TEXT, swipe LIST ROW left|right, menu TITLE, button TEXT, nav ID, back, permission allow|deny, location LAT LON, notify URL, log, quit"); continue;
        }
    }
    catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
    {
        screen.WriteLine("error: " + e.Message);
    }
    screen.Write(phone.Screen());
}
StubServer.ServerApp.Stop();
