// Stands in for the host shell's main window (NationalInstruments.Restricted.Shell.StudioWindow): the window of an
// edit site, which opens the shell's options on a preference page: the page of the provider that makes one of that
// type, shown in a dialog that commits its changes on OK and cancels them otherwise.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Design;
using NationalInstruments.Shell;

namespace NationalInstruments.Restricted.Shell
{
    public class StudioWindow : Window
    {
        private readonly ICompositionHost _host;

        public StudioWindow(ICompositionHost host, DocumentEditSite editSite)
        {
            _host = host;
            DesignerExtensions.SetEditSite(this, editSite);
        }

        public static StudioWindow GetStudioWindow(DocumentEditSite editSite)
        {
            return Application.Current?.Windows.OfType<StudioWindow>().FirstOrDefault(window => window.GetEditSite() == editSite);
        }

        public void ShowOptions(Type pageType)
        {
            var page = _host.GetSharedExportedValues<UserPreferencesProvider>().Select(provider => provider.CreatePage()).FirstOrDefault(pageType.IsInstanceOfType);
            if (page == null)
            {
                return;
            }

            var okButton = new Button { Content = "OK", IsDefault = true };
            var dialog = new Window { Owner = this, SizeToContent = SizeToContent.WidthAndHeight, Content = new DockPanel { Children = { okButton, new ContentControl { Content = page.Visual.Visual } } } };
            DockPanel.SetDock(okButton, Dock.Bottom);
            okButton.Click += (sender, e) => dialog.DialogResult = true;
            if (dialog.ShowDialog() == true)
            {
                page.CommitChanges();
            }
            else
            {
                page.CancelChanges();
            }
        }
    }
}
