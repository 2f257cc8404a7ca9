using System;

namespace DalsaVia.Dependencies
{
    /// <summary>
    /// Thrown when an error occurs while the barcode scanner runs.
    /// </summary>
    public class BarcodeException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="innerException">The inner exception</param>
        public BarcodeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
