using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace BDS.Threading
{
    public static class TaskTools
    {
        /// <summary>
        /// A faulted task whose exception carries the stack of the caller, although it was never thrown.
        /// </summary>
        public static Task FromExWithCurrentStack(Exception exception)
        {
            return Task.FromException(ExceptionDispatchInfo.SetCurrentStackTrace(exception));
        }
    }
}
