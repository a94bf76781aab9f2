using System.Net;
using System.Net.Sockets;
using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>
/// DHCP server on loopback: the pool is 127.255.255.254..127.255.255.255 and replies go to
/// 127.0.0.1:68. On Linux every 127.x address but the broadcast 127.255.255.255 answers a ping,
/// so .254 counts as in use and .255 is the free address that is offered.
/// </summary>
public class DhcpTests
{
    const string FreeIP = "127.255.255.255";

    static DhcpTests()
    {
        // Set in the static constructor so they are in place before any test in the class builds a
        // core and starts the server.
        Environment.SetEnvironmentVariable("DHCP_START_IPADDRESS", "127.255.255.254");
        Environment.SetEnvironmentVariable("DHCP_STOP_IPADDRESS", FreeIP);
        Environment.SetEnvironmentVariable("DHCP_REPLY_IPADDRESS", "127.0.0.1");
    }

    static readonly byte[] Mac = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };

    static byte[] Message(byte type, uint xid, params byte[] extraOptions)
    {
        // These are the DHCP header fields: op 1 (request), hardware type 1 with a 6-byte address,
        // the transaction id at offset 4 in network order, and the client hardware address at
        // offset 28. The magic cookie sits at offset 236.
        var m = new byte[240];
        m[0] = 1; m[1] = 1; m[2] = 6;
        BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)xid)).CopyTo(m, 4);
        Mac.CopyTo(m, 28);
        new byte[] { 99, 130, 83, 99 }.CopyTo(m, 236);
        // After the header come option 53 (message type), option 55 (the requested parameters 1,
        // 3, 6 and 15), any extra options, and the end marker 255.
        return m.Concat(new byte[] { 53, 1, type, 55, 4, 1, 3, 6, 15 }).Concat(extraOptions).Append((byte)255).ToArray();
    }

    static Dictionary<byte, byte[]> Options(byte[] reply)
    {
        var opts = new Dictionary<byte, byte[]>();
        // Each option is code, length, then data, so i moves by 2 plus the length. For example,
        // 53,1,2 at offset 240 yields o[53] = {2} and the next i is 243. TryAdd keeps the first
        // value of a repeated code.
        for (int i = 240; i < reply.Length && reply[i] != 255; i += 2 + reply[i + 1])
            opts.TryAdd(reply[i], reply.Skip(i + 2).Take(reply[i + 1]).ToArray());
        return opts;
    }

    /// <summary>
    /// Sends from its own port: a datagram from 127.0.0.1:68 to port 67 would go to the server's
    /// send socket, which is bound to 67 and connected to 127.0.0.1:68.
    /// </summary>
    static byte[] Exchange(UdpClient replies, byte[] request)
    {
        using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            sender.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 67));
        IPEndPoint from = null;
        // Receive blocks until a reply arrives. If none comes within the client's 3 s timeout, it
        // throws, failing the test instead of hanging it.
        return replies.Receive(ref from);
    }

    static UdpClient Client()
    {
        // Binds the reply address the server is configured to send to, so only one such client can
        // exist at a time.
        var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 68));
        client.Client.ReceiveTimeout = 3000;
        return client;
    }

    [Fact]
    public void DiscoverGetsOfferAndRequestGetsAck()
    {
        var log = new List<string>();
        using (var core = new ControllerCore(ControllerCoreMode.full))
        using (var client = Client())
        {
            // LogMessage is raised on the server's thread, so the list is locked both on writes
            // and when it is read at the end.
            core.LogMessage += (s, e) => { lock (log) log.Add(e.Message); };
            core.StartDHCPServer();

            var offer = Exchange(client, Message(1, 0xCAFE0001));
            // Reply op 2 confirms a server reply. The transaction id and hardware address must be
            // echoed from the DISCOVER.
            Assert.Equal(2, offer[0]);
            Assert.Equal(0xCAFE0001u, (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(offer, 4)));
            Assert.Equal(Mac, offer.Skip(28).Take(6));
            Assert.Equal(FreeIP, new IPAddress(offer.Skip(16).Take(4).ToArray()).ToString());
            var o = Options(offer);
            Assert.Equal(new byte[] { 2 }, o[53]);
            // 0x07D0 is 7 × 256 + 208 = 2000. The T1 and T2 bytes decode the same way to 1000 and
            // 1750.
            Assert.Equal(new byte[] { 0, 0, 7, 0xD0 }, o[51]);   // lease 2000 s
            Assert.Equal(new byte[] { 0, 0, 3, 0xE8 }, o[58]);  // T1 1000 s
            Assert.Equal(new byte[] { 0, 0, 6, 0xD6 }, o[59]);  // T2 1750 s
            Assert.Equal(new byte[] { 255, 255, 0, 0 }, o[1]);
            // The router option is four zero bytes.
            Assert.Equal(new byte[4], o[3]);
            Assert.Equal("lanlaNia", System.Text.Encoding.ASCII.GetString(o[15]));

            // The REQUEST carries option 50 with length 4, naming the offered address. The reply
            // must be message type 5 for the same address.
            var ack = Exchange(client, Message(3, 0xCAFE0002, 50, 4, 127, 255, 255, 255));
            Assert.Equal(new byte[] { 5 }, Options(ack)[53]);
            Assert.Equal(FreeIP, new IPAddress(ack.Skip(16).Take(4).ToArray()).ToString());

            core.StopDHCPServer();
            // The server port is free again once the server has stopped.
            using (new UdpClient(67)) { }
        }
        // The log is checked after the using block has disposed the core, so the "stopped" line
        // must already have been written.
        lock (log)
        {
            Assert.Contains(log, m => m.Contains("DISCOVER received from: 00:11:22:33:44:55"));
            Assert.Contains(log, m => m.Contains($"OFFER sent: {FreeIP}"));
            Assert.Contains(log, m => m.Contains("REQUEST received"));
            Assert.Contains(log, m => m.Contains($"ACK sent: {FreeIP}"));
            Assert.Contains(log, m => m == "DHCP Server stopped");
        }
    }

    [Fact]
    public void RepeatedDiscoverGetsTheSameAddress()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);
        using var client = Client();
        core.StartDHCPServer();
        try
        {
            var first = Exchange(client, Message(1, 1));
            var second = Exchange(client, Message(1, 2));
            Assert.Equal(FreeIP, new IPAddress(first.Skip(16).Take(4).ToArray()).ToString());
            // Two DISCOVERs from the same hardware address with different transaction ids get the
            // same offered address.
            Assert.Equal(first.Skip(16).Take(4), second.Skip(16).Take(4));
        }
        finally { core.StopDHCPServer(); }
    }

    [Fact]
    public void RestartWaitsForTheBusyNetworkThread()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);
        using var client = Client();
        using var busy = new ManualResetEventSlim();
        Thread network = null;
        // For a DISCOVER, the handler records the server thread and signals it, then holds that
        // thread for a second. This keeps the thread busy during the restart below.
        core.LogMessage += (s, e) =>
        {
            if (!e.Message.Contains("DISCOVER received")) return;
            network = Thread.CurrentThread;
            busy.Set();
            Thread.Sleep(1000);
        };
        core.StartDHCPServer();
        try
        {
            var request = Message(1, 3);
            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                sender.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 67));
            // The network field is written before busy is set, so it is filled in once the wait
            // returns.
            Assert.True(busy.Wait(10000));

            // A second start while the network thread sleeps in the handler must wait for that
            // thread to end before it returns.
            core.StartDHCPServer();

            Assert.False(network.IsAlive);
        }
        finally { core.StopDHCPServer(); }
    }
}
