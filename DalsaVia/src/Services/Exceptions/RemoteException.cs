/*
 * Exception that carries an optional Title beside its message and inner exception, where Title is
 * set only by the three-argument constructor and stays null otherwise.
 */
using System;

namespace DalsaVia.Services.Exceptions
{
    public class RemoteException : Exception
    {
        #region konstruktoren und locale variablen

        public RemoteException()
        {
        }

        public RemoteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public RemoteException(string title, string message, Exception innerException) : base(message, innerException)
        {
            Title = title;
        }

        #endregion

        public string Title { get; }
    }
}
