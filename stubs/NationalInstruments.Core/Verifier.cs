// Stands in for the host framework's NationalInstruments.Verifier: argument checks.
using System;

namespace NationalInstruments
{
    public static class Verifier
    {
        public static void VerifyArgumentIsNotNull(object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void VerifyValueIsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
