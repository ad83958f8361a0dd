using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for ExportTestStandConfigurationPreferencesControl.xaml
    /// </summary>
    public partial class ExportTestStandConfigurationPreferencesControl : UserControl
    {
        private Window _parentWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportTestStandConfigurationPreferencesControl"/>
        /// </summary>
        public ExportTestStandConfigurationPreferencesControl(ExportTestStandConfigurationPreferencesViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;

            //Hook these events so when the user moves the window the error displays in the correct spot.
            Loaded += ExportTestStandConfigurationPreferencesControl_Loaded;
            Unloaded += ExportTestStandConfigurationPreferencesControl_Unloaded;
            SizeChanged += ExportTestStandConfigurationPreferencesControl_SizeChanged;
        }

        private void ExportTestStandConfigurationPreferencesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is known only once loaded; it may be null when the control is not hosted
            // in a window.
            _parentWindow = Window.GetWindow(this);
            if(_parentWindow != null)
            {
                _parentWindow.LocationChanged += ExportTestStandConfigurationPreferencesControl_LocationChanged;
            }
        }

        private void ExportTestStandConfigurationPreferencesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if(_parentWindow != null)
            {
                // Unhooking on unload stops the window from keeping this control alive and calling
                // it after removal.
                _parentWindow.LocationChanged -= ExportTestStandConfigurationPreferencesControl_LocationChanged;
                _parentWindow = null;
            }
        }

        private void ExportTestStandConfigurationPreferencesControl_LocationChanged(object sender, EventArgs e)
        {
            // A popup does not follow its owner window when it moves, so its position is nudged on
            // each move.
            ForcePopupUpdatePosition();
        }

        /// <summary>This clever little hack forces the error to update position.</summary>
        private void ExportTestStandConfigurationPreferencesControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ForcePopupUpdatePosition();
        }

        /// <summary>
        /// This clever little hack forces the Popup to update its position.
        /// </summary>
        private void ForcePopupUpdatePosition()
        {
            // Changing the offset and restoring it leaves the popup where it was but makes it
            // recompute its placement.
            DefaultConfigurationNameStringControlErrorPopup.HorizontalOffset += 1;
            DefaultConfigurationNameStringControlErrorPopup.HorizontalOffset -= 1;
        }
    }
}
