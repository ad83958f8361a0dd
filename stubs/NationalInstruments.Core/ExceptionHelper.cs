// Stands in for the host framework's NationalInstruments.Core.ExceptionHelper: tells which exceptions a
// catch-all handler may swallow.
using System;
using System.Threading;

namespace NationalInstruments.Core
{
    public static class ExceptionHelper
    {
        /// <summary>False for the exceptions that leave the process in a state no handler can mend.</summary>
        public static bool ShouldExceptionBeCaught(Exception e)
        {
            return !(e is OutOfMemoryException
                || e is StackOverflowException
                || e is ThreadAbortException
                || e is AccessViolationException
                || e is AppDomainUnloadedException
                || e is BadImageFormatException
                || e is InvalidProgramException);
        }
    }
}
