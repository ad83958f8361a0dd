// The shell's controls live in NationalInstruments.Controls; XAML that names this assembly finds them here.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellButton))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.SearchBox))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellExpander))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellComboBox))]
[assembly: TypeForwardedTo(typeof(NationalInstruments.Controls.Shell.ShellToggleButton))]
