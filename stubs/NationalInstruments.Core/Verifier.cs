// Stands in for the host framework's NationalInstruments.Verifier: argument checks (also as an extension,
// NationalInstruments.Verification).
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

namespace NationalInstruments.Verification
{
    public static class VerificationExtensions
    {
        public static void VerifyArgumentIsNotNull(this object argument, string name) => Verifier.VerifyArgumentIsNotNull(argument, name);
    }
}
