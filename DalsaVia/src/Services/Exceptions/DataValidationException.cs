using System;

namespace DalsaVia.Services.Exceptions
{
    /// <summary>
    /// Klasse für Exceptions, die darauf hinweisen, dass Daten nicht gelesen bzw. verarbeitet werden konnten.
    /// </summary>
    public class DataValidationException : Exception
    {
        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DataValidationException"/>.
        /// </summary>
        public DataValidationException() : base()
        {
        }
        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DataValidationException"/>.
        /// </summary>
        /// <param name="message">Meldung, die den aktuellen Fehler beschreibt.</param>
        public DataValidationException( string message ) : base( message )
        {
        }
        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DataValidationException"/>.
        /// </summary>
        /// <param name="title">Titel der <see cref="Exception"/>.</param>
        /// <param name="message">Meldung, die den aktuellen Fehler beschreibt.</param>
        public DataValidationException( string title, string message ) : base( message )
        {
            // A call with two strings binds to this (title, message) overload, not to (message,
            // item). To attach a string item, use the three-argument overload.
            Title = title;
        }
        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DataValidationException"/>.
        /// </summary>
        /// <param name="message">Meldung, die den aktuellen Fehler beschreibt.</param>
        /// <param name="item">Das fehlerhafte Objekt.</param>
        public DataValidationException( string message, object item ) : this(title: null, message, item )
        {
        }
        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DataValidationException"/>.
        /// </summary>
        /// <param name="title">Titel der <see cref="Exception"/>.</param>
        /// <param name="message">Meldung, die den aktuellen Fehler beschreibt.</param>
        /// <param name="item">Das fehlerhafte Objekt.</param>
        public DataValidationException( string title, string message, object item ) : this( title, message )
        {
            // Title may be null when the (message, item) overload is used.
            Item = item;
        }
        /// <summary>
        /// Titel der <see cref="Exception"/>.
        /// </summary>
        /// <value>
        /// Ein <see cref="string"/>, das den Titel beinhaltet.
        /// </value>
        public string Title { get; }
        /// <summary>
        /// Fehlerhaftes Objekt.
        /// </summary>
        /// <value>
        /// Ein <see cref="object"/> Objekt das fehlerhaft ist.
        /// </value>
        public object Item { get; }
    }
}
