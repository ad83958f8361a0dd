// Stands in for the host framework's gRPC device server manager (IGrpcDeviceServerManager): the remote device
// servers the user has stored, each named by a GrpcDeviceServerIdentifier.
using System.Collections.Generic;
using System.Linq;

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
    }

    public interface IGrpcDeviceServerManager
    {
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

        public IEnumerable<GrpcDeviceServerIdentifier> GetAllServers() => _servers.ToList();

        public void RemoveServer(GrpcDeviceServerIdentifier server) => _servers.Remove(server);
    }
}
