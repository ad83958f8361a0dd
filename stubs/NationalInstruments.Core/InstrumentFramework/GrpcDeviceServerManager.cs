// Stands in for the host framework's gRPC device server manager (IGrpcDeviceServerManager): the remote device
// servers the user has stored, each named by a GrpcDeviceServerIdentifier (also the server a device was found on),
// and the default server (the local one, GrpcDeviceServerIdentifier.Default, unless set); any server but the local
// one is remote; servers with the same hostname and port are the same. Connecting to a server stores it when it answers:
// the servers that answer are those the caller names, with the devices each supports, which a new connection hands to
// the unified device manager, as discovery does; the others are unavailable.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Core;
using NationalInstruments.SystemManagement;

namespace NationalInstruments.InstrumentFramework
{
    public sealed class GrpcDeviceServerIdentifier
    {
        public GrpcDeviceServerIdentifier(string hostname, int port)
        {
            DisplayName = hostname;
            Port = port;
        }

        public string DisplayName { get; }

        public int Port { get; }

        public string Hostname => DisplayName;

        public static GrpcDeviceServerIdentifier FromDevice(HardwareInformation hardware) => hardware.Server;

        /// <summary>The local machine's server.</summary>
        public static GrpcDeviceServerIdentifier Default { get; } = new GrpcDeviceServerIdentifier("localhost", 0);

        public bool IsRemote => this != Default;

        /// <summary>Gets what tells the server apart from others: its hostname and port.</summary>
        public string UniqueId => $"{DisplayName}:{Port}";

        public override string ToString() => UniqueId;

        /// <summary>Servers are the same when their hostname and port are.</summary>
        public override bool Equals(object obj) => obj is GrpcDeviceServerIdentifier other && other.UniqueId == UniqueId;

        public override int GetHashCode() => UniqueId.GetHashCode();

        public static bool operator ==(GrpcDeviceServerIdentifier left, GrpcDeviceServerIdentifier right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(GrpcDeviceServerIdentifier left, GrpcDeviceServerIdentifier right) => !(left == right);

        /// <summary>The identifier of the server at <paramref name="hostname"/> and <paramref name="port"/>: the stored one if any.</summary>
        public static Task<GrpcDeviceServerIdentifier> CreateAsync(string hostname, int port, IGrpcDeviceServerManager serverManager)
        {
            var identifier = new GrpcDeviceServerIdentifier(hostname, port);
            return Task.FromResult(serverManager.GetAllServers().FirstOrDefault(server => server == identifier) ?? identifier);
        }
    }

    public interface IGrpcDeviceServerManager
    {
        GrpcDeviceServerIdentifier DefaultServer { get; }

        IEnumerable<GrpcDeviceServerIdentifier> GetAllServers();

        void RemoveServer(GrpcDeviceServerIdentifier server);

        bool IsServerConnected(GrpcDeviceServerIdentifier server);

        Task<GrpcDeviceServerInfo> ConnectAsync(GrpcDeviceServerIdentifier server);
    }

    /// <summary>How a connection to a server went, and the devices it supports.</summary>
    public sealed class GrpcDeviceServerInfo
    {
        public GrpcDeviceServerInfo(GrpcDeviceServerIdentifier server, StatusCode statusCode, IEnumerable<IDeviceDescriptor> supportedDevices, bool isNewConnection)
        {
            Server = server;
            StatusCode = statusCode;
            SupportedDevices = supportedDevices.ToList();
            IsNewConnection = isNewConnection;
        }

        public GrpcDeviceServerIdentifier Server { get; }

        public StatusCode StatusCode { get; }

        public IReadOnlyList<IDeviceDescriptor> SupportedDevices { get; }

        /// <summary>Gets a value indicating whether the server was not connected before.</summary>
        public bool IsNewConnection { get; }
    }

    public sealed class GrpcDeviceServerManager : IGrpcDeviceServerManager
    {
        private readonly List<GrpcDeviceServerIdentifier> _servers;
        private readonly HashSet<GrpcDeviceServerIdentifier> _connectedServers = new HashSet<GrpcDeviceServerIdentifier>();
        private readonly UnifiedDeviceManager _deviceManager;

        public GrpcDeviceServerManager(IEnumerable<GrpcDeviceServerIdentifier> servers, UnifiedDeviceManager deviceManager = null)
        {
            _servers = servers.ToList();
            _deviceManager = deviceManager;
        }

        public GrpcDeviceServerIdentifier DefaultServer { get; set; } = GrpcDeviceServerIdentifier.Default;

        public IEnumerable<GrpcDeviceServerIdentifier> GetAllServers() => _servers.ToList();

        public void RemoveServer(GrpcDeviceServerIdentifier server) => _servers.Remove(server);

        /// <summary>Gets the servers that answer, by unique id, with the devices each supports.</summary>
        public IDictionary<string, IEnumerable<IDeviceDescriptor>> AnsweringServers { get; } = new Dictionary<string, IEnumerable<IDeviceDescriptor>>();

        public bool IsServerConnected(GrpcDeviceServerIdentifier server) => _connectedServers.Contains(server);

        public Task<GrpcDeviceServerInfo> ConnectAsync(GrpcDeviceServerIdentifier server)
        {
            if (!AnsweringServers.TryGetValue(server.UniqueId, out var devices))
            {
                return Task.FromResult(new GrpcDeviceServerInfo(server, StatusCode.Unavailable, Enumerable.Empty<IDeviceDescriptor>(), false));
            }
            if (!_servers.Contains(server))
            {
                _servers.Add(server);
            }
            var isNewConnection = _connectedServers.Add(server);
            if (isNewConnection)
            {
                _deviceManager?.AddDevices(devices.ToList());
            }
            return Task.FromResult(new GrpcDeviceServerInfo(server, StatusCode.OK, devices, isNewConnection));
        }
    }
}
