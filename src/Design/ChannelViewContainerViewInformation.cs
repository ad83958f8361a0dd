using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <inheritdoc />
    public sealed class ChannelViewContainerViewInformation
        : BaseDocumentEditControlViewModelInfo<ChannelViewContainerViewModel, ChannelViewContainerView>
    {
        /// <inheritdoc />
        public ChannelViewContainerViewInformation(Shell.Document document, IInstrument instrument)
            : base(ChannelViewContainerView.UniqueId, document, Resources.Strings.Channels, instrument,
                PanelPresentation.Dockable)
        {
        }
    }
}
