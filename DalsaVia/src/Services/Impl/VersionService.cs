using System;
using System.Collections.Generic;

namespace DalsaVia.Services.Impl
{
    /// <summary>
    /// Stellt Versionen von Services zur Verfügung, falls diese abhängig von Parametern sind
    /// </summary>
    public class VersionService : IVersionService
    {
        /// <summary>
        /// The dictionary is held by reference, so later changes made by the caller are visible
        /// here.
        /// </summary>
        private readonly Dictionary<string, int> _versions;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="versions">Liste der Versionen (Dictionary mit Servicename als Schlüssel und Versionsnummer als Werte)</param>
        public VersionService( Dictionary<string, int> versions )
        {
            _versions = versions;
        }

        /// <summary>
        /// Gibt die Version eines Services anhand des Namens zurück
        /// </summary>
        /// <param name="name">Servicename</param>
        /// <returns>Versionsnummer</returns>
        /// <exception cref="KeyNotFoundException">Wenn der Service nicht in der Liste der Versionen vorhanden ist.</exception>
        public int GetServiceVersion( string name )
        {
            // An unknown or null name throws instead of falling back to a default version.
            return _versions[ name ];
        }
    }
}
