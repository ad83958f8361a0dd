/*
 * Shows the hosted applications preferences UI defined in XAML and binds it to the view model it
 * is given when built.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Document.Resources;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for HostedApplicationsPreferencesControl.xaml
    /// </summary>
    public partial class HostedApplicationsPreferencesControl : UserControl
    {
        /// <summary>
        /// Internal, so only code in this assembly, such as the preferences page, can create the
        /// control.
        /// </summary>
        internal HostedApplicationsPreferencesControl(HostedApplicationsPreferencesViewModel viewModel)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this view model once it is the DataContext.
            DataContext = viewModel;
        }
    }
}
