// Stands in for the host framework's string helpers: marks text that is a stored key, not for translation; removes
// white space; finds text in a string under a given comparison.
using System;
using System.Linq;

namespace NationalInstruments
{
    public static class StringExtensions
    {
        public static string NotLocalized(this string value) => value;

        public static string RemoveAllWhiteSpace(this string value) => new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());

        public static bool Contains(this string value, string text, StringComparison comparison) => value.IndexOf(text, comparison) >= 0;
    }
}
