// The start: a console program that plays the phone. It launches the app, prints its screen, and
// takes the phone user's commands one a line (see README.md); the end of input closes the app.
using System;
using ApplicationSettings;
using Microsoft.Phone.Shell;

var phone = new Phone();
Console.WriteLine(phone.Launch(() => new App()));
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null)
{
    Console.WriteLine();
    Console.WriteLine(phone.Command(line));
}
if (!phone.Closed)
{
    Console.WriteLine(phone.Command("close"));
}
