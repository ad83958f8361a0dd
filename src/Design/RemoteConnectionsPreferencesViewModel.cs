using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The view model of the remote connections preferences page: the stored remote device servers, of which the
    /// user may delete some; the deletions reach the server manager on commit.
    /// </summary>
    public sealed class RemoteConnectionsPreferencesViewModel : BaseViewModel
    {
        private readonly IGrpcDeviceServerManager _serverManager;

        public RemoteConnectionsPreferencesViewModel(ICompositionHost host)
        {
            _serverManager = host.GetSharedExportedValue<IGrpcDeviceServerManager>();
            Connections = new ObservableCollection<GrpcDeviceServerIdentifier>(_serverManager.GetAllServers());
            DeleteConnectionCommand = new RelayCommand(server => Connections.Remove((GrpcDeviceServerIdentifier)server));
        }

        /// <summary>
        /// Gets the servers shown: the stored ones less those deleted on this page.
        /// </summary>
        public ObservableCollection<GrpcDeviceServerIdentifier> Connections { get; }

        /// <summary>
        /// Gets the command that deletes the server given as its parameter from the list.
        /// </summary>
        public ICommand DeleteConnectionCommand { get; }

        /// <summary>
        /// Removes the deleted servers from the server manager: ApplyComplete when there were some, else NoChanges.
        /// </summary>
        public UserPreferencesChangeResults CommitChanges()
        {
            var deletedServers = _serverManager.GetAllServers().Except(Connections).ToList();
            foreach (var server in deletedServers)
            {
                _serverManager.RemoveServer(server);
            }
            return deletedServers.Any() ? UserPreferencesChangeResults.ApplyComplete : UserPreferencesChangeResults.NoChanges;
        }
    }
}
