using System;
using System.Collections.Generic;
using System.IO;
using AIT2DataService;
using Xunit;

// The app runs on one Android stand-in per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalsaVia.Tests
{
    /// <summary>
    /// The data server stand-in on a free loopback port and the app started as host/ starts it,
    /// on a fresh device whose WLAN offers the network "Apotheke" (password "geheim").
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public DataServiceHost Server { get; }
        public Host.Device Device { get; }
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "dalsavia-test-" + Guid.NewGuid().ToString("N"));

        public AppRun(string data = "ait2.json")
        {
            Server = DataServiceHost.Start(0, DataServiceHost.ShippedDataFile(data));
            AndroidStandIn.Host.Reset();
            Device = new Host.Device(Folder, new Dictionary<string, string> { ["Apotheke"] = "geheim" });
            Device.Start();
        }

        public string Screen => Device.Screen();

        public string Do(params string[] inputs)
        {
            foreach (string input in inputs)
                Device.Input(input);
            return Screen;
        }

        public void Dispose()
        {
            AndroidStandIn.Host.Reset();
            Server.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
