// Stands in for the host framework's string helpers: marks text that is a stored key, not for translation.
namespace NationalInstruments
{
    public static class StringExtensions
    {
        public static string NotLocalized(string value) => value;
    }
}
