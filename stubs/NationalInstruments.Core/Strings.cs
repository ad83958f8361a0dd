// Stands in for the host framework's string helpers: marks text that is a stored key, not for translation; finds
// text in a string under a given comparison.
using System;

namespace NationalInstruments
{
    public static class StringExtensions
    {
        public static string NotLocalized(string value) => value;

        public static bool Contains(this string value, string text, StringComparison comparison) => value.IndexOf(text, comparison) >= 0;
    }
}
