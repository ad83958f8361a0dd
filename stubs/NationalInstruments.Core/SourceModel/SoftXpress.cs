// Stands in for the host framework's NationalInstruments.SourceModel.SoftXpress: the application version that
// stands for "every later version" in a lexicon's table of compatible versions.
namespace NationalInstruments.SourceModel.SoftXpress
{
    public static class SourceModelVersion
    {
        public const double InfiniteVersion = 255;
    }
}
