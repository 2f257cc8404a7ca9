/*
 * Exceptions for a data service that cannot be used yet; the loading one derives from the
 * not-ready one, so catching the base catches both.
 */
using System;

namespace SellaNia.Exceptions
{
    public class AIT2DataServiceNotReadyException : Exception
    {
        public AIT2DataServiceNotReadyException(string message) : base(message)
        {
        }
    }


    public class AIT2DataServiceLoadingException : AIT2DataServiceNotReadyException
    {
        public AIT2DataServiceLoadingException(string message) : base(message)
        {
        }
    }
}
