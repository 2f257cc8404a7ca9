using System;

namespace DalsaVia.Dependencies
{
    /// <summary>
    /// Exceção lançada quando ocorre um erro durante a execução do scanner de códigos de barras
    /// </summary>
    public class BarcodeException : Exception
    {
        /// <summary>
        /// Construtor da exceção
        /// </summary>
        /// <param name="message">Mensagem de erro</param>
        /// <param name="innerException">Exceção interna</param>
        public BarcodeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
