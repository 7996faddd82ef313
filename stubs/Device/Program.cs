// Stand-in for the phone: starts the app's launcher activity, prints its screen, and takes one
// command a line (a number taps that item; back, scroll, slide N VALUE, wait SECONDS, net off|on, quit).
using PhoneDevice;

// As on Android, what the app writes to standard output goes to the log (standard error);
// the screens keep standard output.
var screen = Console.Out;
Console.SetOut(Console.Error);
using var phone = new Phone();
screen.WriteLine(phone.Launch());
string line;
while (!phone.Ended && (line = Console.ReadLine()) != null && line.Trim() != "quit")
    screen.WriteLine(phone.Do(line.Trim()));
