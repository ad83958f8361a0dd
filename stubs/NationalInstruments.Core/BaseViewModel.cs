// Stands in for the host framework's NationalInstruments.BaseViewModel (and Core.ViewModelBase): the base of view models, raising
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

namespace NationalInstruments.Core
{
    /// <summary>The base of the instrument framework's view models; as <see cref="BaseViewModel"/>.</summary>
    public abstract class ViewModelBase : BaseViewModel
    {
        /// <summary>The view model this one belongs to.</summary>
        public ViewModelBase ParentViewModel { get; set; }
    }
}

namespace NationalInstruments
{
    /// <summary>The reasons given when a code-analysis rule is suppressed.</summary>
    public static class Justifications
    {
        public const string InternalClass = "The class is internal to its component.";

        public const string FromExistingCodeBase = "Kept as the existing code base has it.";
    }
}
