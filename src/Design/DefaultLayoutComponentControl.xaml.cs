using System.Windows.Media;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Plugins;
using UserControl = System.Windows.Controls.UserControl;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for DefaultLayoutComponentControl.xaml
    /// </summary>
    internal partial class DefaultLayoutComponentControl : UserControl
    {
        private readonly PanelPresentation _panelPresentation;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultLayoutComponentControl"/> class.
        /// </summary>
        /// <param name="panelPresentation">The panel presentation.</param>
        public DefaultLayoutComponentControl(PanelPresentation panelPresentation)
        {
            // Stored before InitializeComponent so the bindings that read DisplayText see the
            // chosen presentation.
            _panelPresentation = panelPresentation;
            InitializeComponent();
            // The control is its own binding source for the text and brush properties below.
            DataContext = this;
        }

        /// <summary>
        /// Gets the display text based on the large or small panel.
        /// </summary>
        public string DisplayText => _panelPresentation == PanelPresentation.Large ? Strings.InstrumentPickerLargePanelDisplay : Strings.InstrumentPickerSmallPanelDisplay;
        
        /// <summary>
        /// Gets the sub display text based on the large or small panel.
        /// </summary>
        public string SubDisplayText => _panelPresentation == PanelPresentation.Large ? Strings.InstrumentPickerLargePanelSubDisplay : Strings.InstrumentPickerSmallPanelSubDisplay;

        /// <summary>
        /// Gets the display text brush.
        /// </summary>
        public Brush DisplayTextBrush => (SolidColorBrush)InstrumentPanelsResources.Instance["BackgroundDisplayTextBrush"];
    }
}
