using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.SourceModel.SoftXpress;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// This lexicon provides keywords and canonical/compatible semantics for 
    /// translating between XML and Source Model.
    /// </summary>
    public sealed class PinAwareInformationLexicon : BaseLexicon
    {
        /// <summary>
        /// Written as the FormatVersion of the open-ended entry in CompatibleVersions, so a bump
        /// here also changes what newer files are read as.
        /// </summary>
        private const int CanonicalPinAwareInformationLexiconVersion = 1;

        private IEnumerable<CompatibleLexiconVersion> _compatibleVersions;

        private const string SelectedSitesKey = "Selected Sites";
        private const string SiteNumberKey = "Site Number";


        public PinAwareInformationLexicon()
        {
        }

        /// <summary>
        /// This property specifies the version that Source Model should write out
        /// to XML by default.
        /// </summary>
        public override int CanonicalVersion
        {
            get
            {
                return CanonicalPinAwareInformationLexiconVersion;
            }
        }

        /// <summary>
        /// These are all of the XML versions that this lexicon supports reading in.
        /// The first one listed is the first XML DTD that we can read in.
        /// Each each entry has a (XML format version -> application version) mapping. This indicates
        /// that a specific (XML format version -> application version)  combination maps to some 
        /// version of this lexicon.  For example:
        /// ======================================================
        /// FormatVersion ApplicationVersion
        /// =============================================
        /// 1             16
        /// 1             17
        /// 1             21.1
        /// 1             21.2
        /// 2             25.3
        /// 1             255
        /// 
        /// Every one of these must be listed below for Source Model to read the document. Otherwise
        /// Source Model will throw an exception signifying an unknown version.
        /// </summary>
        public override IEnumerable<CompatibleLexiconVersion> CompatibleVersions
        {
            get
            {
                // Built once on first access and reused, so the list is allocated a single time
                // per lexicon instance.
                if (_compatibleVersions == null)
                {
                    // Each entry maps a format and application version pair to this lexicon; a
                    // pair not listed here cannot be read.
                    _compatibleVersions = new List<CompatibleLexiconVersion>()
                        {
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 19.0 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 20.0 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 20.3 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 21.0 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 21.1 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 22.0 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 23.0 },
                        new CompatibleLexiconVersion { FormatVersion = 1, ApplicationVersion = 24.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalVersion, ApplicationVersion = SourceModelVersion.InfiniteVersion }
                    };
                }

                return _compatibleVersions;
            }
        }

        /// <summary>
        /// Exposes the XML keyword text rather than any site data; the value is always the constant
        /// key.
        /// </summary>
        public string SelectedSites
        {
            get
            {
                return SelectedSitesKey;
            }
        }

        public string SiteNumber
        {
            get
            {
                return SiteNumberKey;
            }
        }
    }
}
