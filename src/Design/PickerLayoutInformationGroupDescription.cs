using System.ComponentModel;
using System.Globalization;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Groups the old instrument picker's items by the value of one of their properties: by default the server they
    /// are on, so that each remote server's items form a group named after the server.
    /// </summary>
    internal sealed class PickerLayoutInformationGroupDescription : System.ComponentModel.GroupDescription
    {
        private readonly string _propertyName;

        public PickerLayoutInformationGroupDescription(string propertyName = nameof(PickerLayoutInformationViewModel.ServerName))
        {
            _propertyName = propertyName;
        }

        /// <inheritdoc />
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return item.GetType().GetProperty(_propertyName)?.GetValue(item);
        }
    }
}
