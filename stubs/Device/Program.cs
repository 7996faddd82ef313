// Stand-in for the phone: starts the app's launcher activity, prints its screen, and takes one
// command a line (a number taps that item; back, scroll, slide N VALUE, wait SECONDS, net off|on, quit).
using PhoneDevice;

using var phone = new Phone();
Console.WriteLine(phone.Launch());
string line;
while (!phone.Ended && (line = Console.ReadLine()) != null && line.Trim() != "quit")
    Console.WriteLine(phone.Do(line.Trim()));
