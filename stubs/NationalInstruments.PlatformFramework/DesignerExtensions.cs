// Stands in for the host framework's designer helpers (NationalInstruments.Design): the edit site an element of an
// editor belongs to (an inherited attached value, set on the editor's root; a dialog's element finds it on the
// windows that own the dialog), and a group description that groups a view's items by the value of a property.
using System.Windows;
using System.Windows.Data;
using NationalInstruments.Shell;

namespace NationalInstruments.Design
{
    public static class DesignerExtensions
    {
        public static readonly DependencyProperty EditSiteProperty = DependencyProperty.RegisterAttached(
            "EditSite", typeof(DocumentEditSite), typeof(DesignerExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static DocumentEditSite GetEditSite(this DependencyObject element)
        {
            var editSite = (DocumentEditSite)element.GetValue(EditSiteProperty);
            for (var window = Window.GetWindow(element)?.Owner; editSite == null && window != null; window = window.Owner)
            {
                editSite = (DocumentEditSite)window.GetValue(EditSiteProperty);
            }
            return editSite;
        }

        public static void SetEditSite(DependencyObject element, DocumentEditSite editSite) => element.SetValue(EditSiteProperty, editSite);
    }

    public class GroupDefinition : PropertyGroupDescription
    {
        public GroupDefinition(string propertyName)
            : base(propertyName)
        {
        }
    }
}
