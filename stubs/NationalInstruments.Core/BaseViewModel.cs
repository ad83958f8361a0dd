// Stands in for the host framework's NationalInstruments.BaseViewModel: the base of view models, raising
// PropertyChanged for the properties they name.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
