// Stands in for the pharmacy's data server. Start:
//   dotnet run --project stubs/AIT2DataService -- --port 5080 [--data stubs/AIT2DataService/data/ait.json]
// Without --data it loads data/ait2.json (mode AIT2) shipped beside it; data/ait.json gives mode AIT.
// It prints "listening on http://127.0.0.1:PORT/" when ready and runs until Ctrl+C or SIGTERM.
using System;
using System.Threading;

namespace AIT2DataService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = -1;
            string data = DataServiceHost.ShippedDataFile("ait2.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port" && int.TryParse(args[i + 1], out int p) && p >= 0 && p <= 65535)
                    port = p;
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            if (port < 0 || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("Aufruf: AIT2DataService --port PORT [--data DATEI.json]");
                return 2;
            }

            DataServiceHost started;
            try
            {
                started = DataServiceHost.Start(port, data);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Start fehlgeschlagen: " + ex.Message);
                return 1;
            }
            using (DataServiceHost host = started)
            {
                host.Log = line => Console.WriteLine(line);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                Console.WriteLine(host.State.Apotheke.ApothekenName + ", Modus " + host.State.Mode + ", Daten " + data);
                Console.WriteLine("listening on " + host.BaseUri);
                stop.Wait();
            }
            return 0;
        }
    }
}
