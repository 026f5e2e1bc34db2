// The device stand-in: makes the app's [Application] class, starts its MainLauncher activity and takes typed
// commands, one a line, from the keyboard or a piped file. The app's data folder is the first argument.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Android.Host;

const string help = @"commands:
  screen                      print the screen and what happened since the last print
  tap ID [N]                  tap the view with this id (the Nth where a list repeats it)
  type ID TEXT                type into a field
  menu TITLE                  pick a menu item
  up | back                   the toolbar's up arrow | the back key
  gps LAT LON SPEED           a GPS fix, speed in m/s
  gps on|off | network on|off
  allow | deny                answer the permission request
  wait SECONDS
  push TITLE|SHORT|LONG       a push message
  open                        open the newest notification
  refresh                     a GCM token refresh
  launch                      launch the app again
  quit";

string data = Path.GetFullPath(args.Length > 0 ? args[0] : ".device-data");
Directory.CreateDirectory(Path.Combine(data, "Documents"));
Environment.SetEnvironmentVariable("HOME", data);
Console.WriteLine("device: app data in " + data + "; type 'help' for the commands");

Device.Start(typeof(SpeedKop.MainActivity).Assembly);
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2);
    string rest = words.Length > 1 ? words[1].Trim() : "";
    string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words[0].ToLowerInvariant())
        {
            case "": break;
            case "help": Console.WriteLine(help); break;
            case "screen": Console.Write(Device.Screen()); break;
            case "tap": Device.Tap(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 1); break;
            case "type": Device.Type(parts[0], rest.Length > parts[0].Length ? rest.Substring(parts[0].Length + 1) : ""); break;
            case "menu": Device.Menu(rest); break;
            case "up": Device.Up(); break;
            case "back": Device.Back(); break;
            case "gps" when rest == "on" || rest == "off": Device.GpsOn = rest == "on"; break;
            case "gps": Device.Fix(Number(parts[0]), Number(parts[1]), (float)Number(parts[2])); break;
            case "network": Device.NetworkOn = rest == "on"; break;
            case "allow": Device.Answer(true); break;
            case "deny": Device.Answer(false); break;
            case "wait": Thread.Sleep((int)(Number(rest) * 1000)); Device.Idle(); break;
            case "push": var texts = rest.Split('|'); Device.Push(texts[0], texts[1], texts[2]); break;
            case "open": Device.OpenNotification(); break;
            case "refresh": Device.TokenRefresh(); break;
            case "launch": Device.Launch(); break;
            case "quit": return;
            default: Console.WriteLine("unknown command; type 'help'"); break;
        }
    }
    catch (Exception ex) when (ex is InvalidOperationException or IndexOutOfRangeException or FormatException)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}

static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
