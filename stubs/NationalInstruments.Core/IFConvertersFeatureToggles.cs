// Stands in for the host framework's instrument feature toggles (NationalInstruments.FeatureToggles): plain
// settable values, off by default.
namespace NationalInstruments.FeatureToggles
{
    public static class IFConvertersFeatureToggles
    {
        /// <summary>Each project has its own pin map ("TaskPanels.PerProjectPinMap").</summary>
        public static bool IsPerProjectPinMapEnabled { get; set; }

        /// <summary>The instrument picker groups its items as measurements, instruments, remote instruments and add-ons.</summary>
        public static bool IsImprovedEditLayoutGroupingEnabled { get; set; }

        /// <summary>The instrument framework shows no hardware, only demo instruments.</summary>
        public static bool IsForceDemoModeEnabled { get; set; }

        /// <summary>The TestStand export names pins rather than sessions.</summary>
        public static bool IsPinCentricTestStandExportEnabled { get; set; }

        /// <summary>The TestStand export is offered where TestStand is not installed.</summary>
        public static bool IsAllowExportToTestStandWithoutInstallationEnabled { get; set; }
        /// <summary>The channel views show the minimal cards instead of the full ones.</summary>
        public static bool IsUseMinimalCardsPanelEnabled { get; set; }
    }
}
