// Stands in for the host shell's busy dialog (NationalInstruments.Shell): runs an activity while the shell would show
// that it is busy (its title, message and the delay before it shows), and returns when the activity is done.
using System.Threading.Tasks;
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public sealed class BusyDialogOptions
    {
        private BusyDialogOptions(string title, string message, int delayInMilliseconds)
        {
            Title = title;
            Message = message;
            DelayInMilliseconds = delayInMilliseconds;
        }

        public string Title { get; }

        public string Message { get; }

        public int DelayInMilliseconds { get; }

        public static BusyDialogOptions Create(string title, string message, int delayInMilliseconds) => new BusyDialogOptions(title, message, delayInMilliseconds);
    }

    public static class BusyDialog
    {
        public static Task ShowIndeterminateBusyDialogAsync(DocumentEditSite editSite, BasicAsyncFuncActivity activity, BusyDialogOptions options) => activity.RunAsync();
    }
}
