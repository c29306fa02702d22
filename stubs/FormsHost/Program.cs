// FormsHost: a plain stand-in for the phone and for Xamarin.Forms' platform (see Host.cs).
// Starts the app, prints its current page, then takes one command a line from standard input.
using System;

namespace FormsHost
{
    public static class Program
    {
        public static int Main()
        {
            using (var host = new Host())
            {
                try
                {
                    Console.Write(host.Start());
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    {
                        Console.WriteLine("> " + line);
                        Console.Write(host.Do(line));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("CRASH " + e);
                    return 1;
                }
            }
            return 0;
        }
    }
}
