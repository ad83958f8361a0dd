// Stands in for the host framework's NationalInstruments.Core.IScheduledActivityManager: runs activities the
// host schedules, such as work that must run on the UI thread.
using System;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    public interface IScheduledActivityManager
    {
        Task RunUIActivityAsync(string name, Action activity);
    }
}
