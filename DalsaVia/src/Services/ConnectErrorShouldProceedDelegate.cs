/*
 * Asks asynchronously whether to proceed after a connection error, given the exception and the
 * host.
 */
using System;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
    public delegate Task<bool> ConnectErrorShouldProceedDelegate(Exception connectError, String host);
}
