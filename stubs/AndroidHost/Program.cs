// Stand-in device's console: `dotnet run --project stubs/AndroidHost [device folder]` starts the app and
// reads commands from standard input, printing the screen after each one. JACK_DEVICE_NETWORK=off
// switches the network off before the app starts.
using System;
using System.IO;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0]
                : Environment.GetEnvironmentVariable("JACK_DEVICE_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jack-device");
            Console.WriteLine("device folder: " + Path.GetFullPath(folder));
            Console.WriteLine(Device.Help);
            using (var device = new Device(folder))
            {
                var network = Environment.GetEnvironmentVariable("JACK_DEVICE_NETWORK");
                if (network == "on" || network == "off")
                    Console.WriteLine(device.Run("network " + network));
                Console.WriteLine(device.Start());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                        break;
                    if (line.Trim().Length == 0)
                        continue;
                    Console.WriteLine("> " + line);
                    Console.WriteLine(device.Run(line));
                }
            }
            return 0;
        }
    }
}
