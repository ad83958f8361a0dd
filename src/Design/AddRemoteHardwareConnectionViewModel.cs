using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Grpc.Core;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// View model of the popup that adds a remote device server to the instrument picker: the hostname and port the
    /// user types, checked before the picker is asked to connect, and how the connection went.
    /// </summary>
    public sealed class AddRemoteHardwareConnectionViewModel : BaseViewModel
    {
        private readonly Func<string, int, Task<GrpcDeviceServerInfo>> _connectAsync;
        private readonly string _callerName;
        private bool _isShowing;
        private string _hostname = string.Empty;
        private string _port = string.Empty;
        private string _hostnameError = string.Empty;
        private string _portError = string.Empty;
        private RemoteConnectionStatus _status = RemoteConnectionStatus.Disconnected;
        private string _statusText = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddRemoteHardwareConnectionViewModel"/> class.
        /// </summary>
        /// <param name="connectAsync">Adds the server of the given hostname and port and connects to it.</param>
        /// <param name="callerName">The name the failures of a connection started by the command are reported under.</param>
        public AddRemoteHardwareConnectionViewModel(Func<string, int, Task<GrpcDeviceServerInfo>> connectAsync, string callerName)
        {
            _connectAsync = connectAsync;
            _callerName = callerName;
            ConnectCommand = new RelayCommand(_ => ConnectAsync().IgnoreAwait(_callerName));
        }

        /// <summary>Gets or sets a value indicating whether the popup is shown.</summary>
        public bool IsShowing
        {
            get => _isShowing;
            set
            {
                _isShowing = value;
                NotifyPropertyChanged();
            }
        }

        public string Hostname
        {
            get => _hostname;
            set
            {
                _hostname = value;
                NotifyPropertyChanged();
            }
        }

        public string Port
        {
            get => _port;
            set
            {
                _port = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Gets why the hostname can't be used, or an empty string.</summary>
        public string HostnameError
        {
            get => _hostnameError;
            private set
            {
                _hostnameError = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Gets why the port can't be used, or an empty string.</summary>
        public string PortError
        {
            get => _portError;
            private set
            {
                _portError = value;
                NotifyPropertyChanged();
            }
        }

        public RemoteConnectionStatus Status
        {
            get => _status;
            private set
            {
                _status = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ConnectButtonLabel));
            }
        }

        /// <summary>Gets the text shown while connecting or after a connection failed.</summary>
        public string StatusText
        {
            get => _statusText;
            private set
            {
                _statusText = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Gets the label of the connect button: try again once a connection failed.</summary>
        public string ConnectButtonLabel => string.IsNullOrEmpty(StatusText) || Status != RemoteConnectionStatus.Disconnected
            ? Strings.AddRemoteHardwareConnectionConnectButtonLabel
            : Strings.AddRemoteHardwareConnectionRetryButtonLabel;

        public ICommand ConnectCommand { get; }

        /// <summary>
        /// Checks the hostname and port; when both can be used, connects to the server and hides the popup once the
        /// server answers, or shows the failure.
        /// </summary>
        public async Task ConnectAsync()
        {
            HostnameError = string.IsNullOrWhiteSpace(Hostname) ? Strings.AddRemoteHardwareConnectionInvalidHostnameText : string.Empty;
            PortError = ushort.TryParse(Port, out var port) && port > 0 ? string.Empty : Strings.AddRemoteHardwareConnectionInvalidPortText;
            if (HostnameError.Length > 0 || PortError.Length > 0)
            {
                return;
            }

            StatusText = Strings.AddRemoteHardwareConnectionConnectingText;
            Status = RemoteConnectionStatus.Connecting;
            var serverInfo = await _connectAsync(Hostname.Trim(), port);
            if (serverInfo?.Server is null || serverInfo.StatusCode != StatusCode.OK)
            {
                StatusText = Strings.AddRemoteHardwareConnectionErrorText;
                Status = RemoteConnectionStatus.Disconnected;
                return;
            }

            StatusText = string.Empty;
            Status = RemoteConnectionStatus.Connected;
            IsShowing = false;
        }
    }
}
