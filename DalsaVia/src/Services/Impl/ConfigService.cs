/*
 * Stores a server host in one file of the app's internal folder and turns hosts into base URIs.
 * WriteUri runs the host through UriFromHost before saving, so a host that does not parse is never
 * written, and LoadURI runs the saved or default host through it again.
 */
using System;
using System.IO;
using DalsaVia.Dependencies;
using Prism.Services;

namespace DalsaVia.Services.Impl
{
    /// <summary>
    /// Keeps the data server's host in a file of the app's own folder. A host may carry a port
    /// ("server:6000"); without one the data service's default port is used.
    /// </summary>
    public class ConfigService : IConfigService
    {
        public const int DefaultPort = 5080;
        private const string FileName = "server.config";

        private readonly IDependencyService _dependencyService;

        public ConfigService(IDependencyService dependencyService)
        {
            _dependencyService = dependencyService;
        }

        public string DefaultHostname => "localhost";

        private string ConfigFile => Path.Combine(_dependencyService.Get<IFileSystem>().InternalDirectory, FileName);

        public string LoadURI()
        {
            string file = ConfigFile;
            // A missing or blank file falls back to localhost.
            string host = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            return UriFromHost(host.Length > 0 ? host : DefaultHostname);
        }

        public string UriFromHost(string hostname)
        {
            var uri = new Uri("http://" + hostname.Trim());
            // An explicit port is kept even when it is the http default: "server" gets port 5080,
            // "server:80" keeps 80 and "server:6000" keeps 6000.
            return new UriBuilder("http", uri.Host, uri.IsDefaultPort && !hostname.Contains(":") ? DefaultPort : uri.Port, "/").Uri.ToString();
        }

        public void WriteUri(string hostname)
        {
            try
            {
                // Parsing first makes an invalid host throw before the file is touched.
                UriFromHost(hostname);
                File.WriteAllText(ConfigFile, hostname.Trim());
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is UriFormatException)
            {
                // Only I/O, permission and format errors are wrapped with the German user message;
                // others pass through.
                throw new ApplicationException("Die Serveradresse konnte nicht gespeichert werden.", ex);
            }
        }
    }
}
