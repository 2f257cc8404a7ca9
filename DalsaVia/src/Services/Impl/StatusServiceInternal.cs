/*
 * Performs the version handshake with the server's status service. The constructor puts the
 * current client first in the client list and any older clients after it. ConnectToServer asks the
 * clients in that order for the supported status versions until one answers, then requires this
 * client's status version to be among them. It then asks the current client for the supported
 * contract versions and requires the contract version in the same way. Each list is published
 * through its property before its check, so callers can show it even when a
 * NotSupportedVersionException follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AIT2;
using AIT2.Poco.Tools;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using VelviTix.StatusService.v1;
using DalsaVia.Resources.Enums;
using DalsaVia.Resources.Strings;
using DalsaVia.Services.Exceptions;
using Microsoft.Extensions.Logging;
using Polly;

namespace DalsaVia.Services.Impl
{
    public class StatusServiceInternal
    {
        #region Private Variables

		private readonly ILogger _logger;
        private readonly IAIT2StatusLightService _statusLightServiceCurrent;

        /// <summary>
        /// Versions this client speaks; each must appear in the matching list the server reports.
        /// </summary>
        protected readonly int _statusLightVersion;
        protected readonly int _contractLightVersion;

        protected readonly IList<IAIT2StatusLightService> _statusServiceClients;

        private readonly TimeSpan ConnectionRetryTimeout = TimeSpan.FromSeconds(5);

        #endregion Private Variables

		#region Construction

        public StatusServiceInternal(
            ILogger logger,
            int statusLightVersion,
            int contractLightVersion,
            IAIT2StatusLightService statusLightServiceCurrent,
            params IAIT2StatusLightService[] olderVersions)
		{
			_logger = logger;
            _statusLightServiceCurrent = statusLightServiceCurrent;

            _statusServiceClients = new List<IAIT2StatusLightService>();
            _statusServiceClients.Add(_statusLightServiceCurrent);

            foreach (var serviceItem in olderVersions)
                _statusServiceClients.Add(serviceItem);

			_statusLightVersion = statusLightVersion;
            _contractLightVersion = contractLightVersion;
		}

        #endregion

		#region Public Properties

		/// <summary>
		/// Null until ConnectToServer has read them; the contract list is set only after the status
		/// check passed.
		/// </summary>
		public IReadOnlyList<int> SupportedStatusLightVersions { get; private set; }
		public IReadOnlyList<int> SupportedContractLightVersions { get; private set; }

        #endregion Public Properties

        #region Public Functions

        public void ConnectToServer()
        {
            IReadOnlyList<int> supportedStatusLightVersions = null;
            Exception vorhersehbarerFehler = null;

            using (var enumerator = _statusServiceClients.GetEnumerator())
            {
                // A connection error counts as retryable only on the first client in the first
                // pass; later connection errors are rethrown.
                bool firstTry = true;
                while (enumerator.MoveNext())
                {
                    var serviceItem = enumerator.Current;
                    try
                    {
                        supportedStatusLightVersions = serviceItem.GetSupportedStatusLightVersions();
                        break;
                    }
                    catch (AIT2LostWCFRemoteException ex)
                    {
                        if (firstTry)
                        {
                            _logger.LogError(ex, "Verbindungsfehler beim Abfragen der StatusLightService-Versionen vom Server. Probiere es in {timeout} nocheinmal.", ConnectionRetryTimeout);

                            // Restarts the enumeration at the current client after the pause.
                            // Because firstTry turns false below, this happens at most once.
                            enumerator.Reset();

                            Thread.Sleep(ConnectionRetryTimeout);
                        }
                        else
                            throw ex;
                    }
                    catch (AIT2DataServiceConfigurationException ex)
                    {
                        // A configuration error is remembered, and the next, older client is
                        // tried.
                        _logger.LogWarning(ex, "Teilweise erwarteter Fehler beim Abfragen der StatusLightService-Versionen vom Server.");
                        vorhersehbarerFehler = ex;
                    }
                    catch (Exception ex)
                    {
                        // Any other error is also remembered, wrapped as a connection error, and
                        // the next client is tried.
                        if (ex is AIT2OfflineModusException)
                            _logger.LogError("Das StatusLightService sollte niemals offline sein.");
                        if (ex is AIT2RemoteLostWCFRemoteException)
                            _logger.LogError("Das StatusLightService sollte niemals eine Verbindung zu einem Remote-Server haben.");

					    _logger.LogError(ex, "Unerwarteter Fehler beim Abfragen der StatusLightService-Versionen vom Server.");
					    vorhersehbarerFehler = new AIT2LostWCFRemoteException("Fehler", ex);
                    }

                    firstTry = false;
                }
            }

            // When no client answered, the last remembered error is thrown.
            if (supportedStatusLightVersions == null)
                throw vorhersehbarerFehler;

			SupportedStatusLightVersions  = supportedStatusLightVersions;

			// Example: status version 2 against server list 1, 3 throws with only the status pair
			// filled and null contract fields.
			if (supportedStatusLightVersions.Contains(_statusLightVersion) == false)
				throw new NotSupportedVersionException(_statusLightVersion, new List<int>(supportedStatusLightVersions), null, null);

            // Only the current client is asked here, whichever client answered above.
            IReadOnlyList<int> supportedContractLightVersions = null;
			try
			{
                supportedContractLightVersions = _statusLightServiceCurrent.GetSupportedContractLightVersions();
			}
			catch (AIT2LostWCFRemoteException ex)
			{
				throw ex;
			}
			catch (AIT2DataServiceConfigurationException ex)
			{
				throw ex;
            }
            catch (Exception ex)
            {
                throw new AIT2LostWCFRemoteException("Fehler", ex);
			}

			SupportedContractLightVersions = supportedContractLightVersions;

			if (supportedContractLightVersions.Contains(_contractLightVersion) == false)
				throw new NotSupportedVersionException(null, null, _contractLightVersion, new List<int>(supportedContractLightVersions));
		}

        #endregion Public Functions
    }
}
