// Stands in for the host framework's gRPC device server manager (IGrpcDeviceServerManager): the remote device
// servers the user has stored, each named by a GrpcDeviceServerIdentifier (also the server a device was found on),
// and the default server (the local one, GrpcDeviceServerIdentifier.Default, unless set); any server but the local
// one is remote.
using System.Collections.Generic;
using System.Linq;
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

        public static GrpcDeviceServerIdentifier FromDevice(HardwareInformation hardware) => hardware.Server;

        /// <summary>The local machine's server.</summary>
        public static GrpcDeviceServerIdentifier Default { get; } = new GrpcDeviceServerIdentifier("localhost", 0);

        public bool IsRemote => this != Default;
    }

    public interface IGrpcDeviceServerManager
    {
        GrpcDeviceServerIdentifier DefaultServer { get; }

        IEnumerable<GrpcDeviceServerIdentifier> GetAllServers();

        void RemoveServer(GrpcDeviceServerIdentifier server);
    }

    public sealed class GrpcDeviceServerManager : IGrpcDeviceServerManager
    {
        private readonly List<GrpcDeviceServerIdentifier> _servers;

        public GrpcDeviceServerManager(IEnumerable<GrpcDeviceServerIdentifier> servers)
        {
            _servers = servers.ToList();
        }

        public GrpcDeviceServerIdentifier DefaultServer { get; set; } = GrpcDeviceServerIdentifier.Default;

        public IEnumerable<GrpcDeviceServerIdentifier> GetAllServers() => _servers.ToList();

        public void RemoveServer(GrpcDeviceServerIdentifier server) => _servers.Remove(server);
    }
}
