/*
 * Default host name, and loading, building and writing the server URI from a host name.
 */
using System;

namespace DalsaVia.Services
{
    public interface IConfigService
    {
        String DefaultHostname { get; }
        String LoadURI();
        String UriFromHost(string hostname);
        void WriteUri(string hostname);
    }
}
