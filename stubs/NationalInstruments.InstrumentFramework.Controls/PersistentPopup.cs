// Stands in for the host framework's NationalInstruments.InstrumentFramework.Controls.PersistentPopup: a popup
// that stays open beside its target, used to show a field's validation error.
using System.Windows.Controls.Primitives;

namespace NationalInstruments.InstrumentFramework.Controls
{
    public class PersistentPopup : Popup
    {
    }
}
