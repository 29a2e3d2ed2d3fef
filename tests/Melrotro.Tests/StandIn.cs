using System.Net;
using System.Net.Sockets;

namespace Melrotro.Tests;

static class StandIn
{
    /// An address on a free loopback port.
    public static string FreePrefix()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        return prefix;
    }

    /// The licence stand-in on a free loopback port, and its address.
    public static (HttpListener Server, string Prefix) Start()
    {
        var prefix = FreePrefix();
        return (Melrotro.Stubs.LicenseServer.Start(prefix, null), prefix);
    }
}
