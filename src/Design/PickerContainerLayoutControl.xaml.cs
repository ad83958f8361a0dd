/*
 * Shows one picker container and sets its view model as the DataContext. A click on an item's
 * remove button is passed to that view model as a request to remove the item.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for PickerContainerLayoutControl.xaml
    /// </summary>
    internal partial class PickerContainerLayoutControl : UserControl
    {
        public PickerContainerLayoutControl(PickerContainerLayoutInformationViewModel containerInformationViewModel)
        {
            InitializeComponent();
            DataContext = containerInformationViewModel;
        }

        private void RemoveItemClick(object sender, RoutedEventArgs e)
        {
            // Only a ShellToggleButton should be wired to this handler. Its Tag holds the item
            // view model, and a Tag of any other type arrives as null, so nothing is removed.
            var toggleButton = (ShellToggleButton)sender;

            ((PickerContainerLayoutInformationViewModel)DataContext).OnRemoveItemClicked(toggleButton.Tag as PickerLayoutInformationViewModel);
        }
    }
}
