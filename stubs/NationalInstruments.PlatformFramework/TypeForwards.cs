// Stands in for the platform framework assembly's forwards of the shell controls: they live in NationalInstruments.Controls,
// and XAML that names this assembly finds them here.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellButton))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.SearchBox))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellExpander))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellComboBox))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellToggleButton))]
