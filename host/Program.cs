// The host's start: reads the device's input from standard input, one line at a time, and prints
// the screen after each.
using System;
using System.Collections.Generic;
using System.IO;

namespace DalsaVia.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), "dalsavia-device");
            var networks = new Dictionary<string, string>();
            // Options come in pairs, and a last option without its value is ignored. "--wifi
            // Name=value" splits at the first '=', so the value may itself contain '='; an
            // argument without '=' is skipped, and a repeated name keeps its last value.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--device")
                    folder = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--wifi" && args[i + 1].Split('=', 2) is var network && network.Length == 2)
                    networks[network[0]] = network[1];
            }
            var device = new Device(folder, networks);
            device.Start();
            Console.Write(device.Screen());
            string line;
            // Input stops at the end of the stream or at a line reading "quit". Blank lines print
            // nothing.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                // Only argument, format and invalid-operation errors are printed after "!" and the
                // session goes on; any other exception ends the program.
                try
                {
                    device.Input(line);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidOperationException)
                {
                    Console.WriteLine("! " + ex.Message);
                }
                // The screen is printed after each input, including ones that failed.
                Console.Write(device.Screen());
            }
            return 0;
        }
    }
}
