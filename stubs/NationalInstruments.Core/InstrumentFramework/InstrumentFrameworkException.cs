// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the error an instrument's
// view model raises when it cannot answer.
using System;

namespace NationalInstruments.InstrumentFramework
{
    public class InstrumentFrameworkException : Exception
    {
        public InstrumentFrameworkException(string message)
            : base(message)
        {
        }
    }
}
