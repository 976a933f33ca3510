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
    int Row(int i) => w.Length > i ? int.Parse(w[i]) : -1;
    double Num(int i) => double.Parse(w[i], CultureInfo.InvariantCulture);
    try
    {
        switch (w[0])
        {
            case "quit": StubServer.ServerApp.Stop(); return;
            case "screen": break;
            case "tap": if (!phone.Tap(w[1], Row(2))) screen.WriteLine("(nothing happened)"); break;
            case "type": phone.Type(w[1], Rest(2)); break;
            case "swipe": if (!phone.Swipe(w[1], int.Parse(w[2]), w[3])) screen.WriteLine("(the row did not move)"); break;
            case "menu": phone.Menu(Rest(1)); break;
            case "button": phone.Button(Rest(1)); break;
            case "nav": phone.Nav(w[1]); break;
            case "back": phone.Back(); break;
            case "permission": phone.Permission(w[1] == "allow"); break;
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
