using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>
/// Detect, find, connect and disconnect against the device stand-in. Run alone: detection binds
/// the fixed local port 60666, and the serial line has no sequence numbers to survive replies that
/// a loaded machine delays past the 200 ms timeout.
/// </summary>
[Collection(nameof(ConnectionTests))]
public class ConnectionTests
{
    const uint Serial = 12345;

    [Fact]
    public void DetectFindsTheStandInOnLoopback()
    {
        using var device = new StandIn();
        using var core = new ControllerCore(ControllerCoreMode.full);

        var found = core.DetectILMUHardware(new List<string> { "127.0.0.0" }, new List<int> { device.Port });

        var info = Assert.Single(found.Values);
        Assert.Equal(device.Url, info.URL);
        Assert.Equal("12345", info.Serial);
        Assert.Equal("STAND-IN", info.Name);
        Assert.Equal("STND", info.Model);
        Assert.Equal(core.GetMotorList().Single(m => m.ProductNumber == 1001).Name, info.MotorName);
    }

    [Fact]
    public async Task FindBySerialReturnsTheStandIn()
    {
        using var device = new StandIn();
        using var core = new ControllerCore(ControllerCoreMode.full);

        var info = await core.FindILMUHardwareAsync(new List<string> { "127.0.0.0" }, new List<int> { device.Port }, Serial);

        Assert.NotNull(info);
        Assert.Equal(device.Url, info.URL);
    }

    [Fact]
    public void ExistsSerialAtUrlMatchesOnlyItsSerial()
    {
        using var device = new StandIn();
        using var core = new ControllerCore(ControllerCoreMode.full);

        Assert.True(core.ExistsSerialAtURL(device.Url, Serial));
        // The same URL with another serial gives false, so the check compares the serial number as
        // well as reachability.
        Assert.False(core.ExistsSerialAtURL(device.Url, 54321));
    }

    [Fact]
    public void ConnectByUrlIdentifiesTheController()
    {
        using var device = new StandIn();
        using var connected = new ManualResetEventSlim();
        using var core = new ControllerCore(ControllerCoreMode.full);
        int statusChanges = 0;
        core.Connected += c => connected.Set();
        // Interlocked is used because the status event can be raised from the connection's own
        // thread.
        core.ConnectStatusChanged += c => Interlocked.Increment(ref statusChanges);

        Assert.Equal(LogErrorCodes.OK, core.Connect(device.Url));

        Assert.True(connected.Wait(3000));
        Assert.True(core.IsConnected);
        Assert.Equal(ComStatus.CONNECTED, core.ComStatus);
        Assert.True(statusChanges > 0);
        Assert.Equal(Serial, core.SerialNumber);
        Assert.Equal("STND", core.ControllerType);
        Assert.Equal("00000001", core.ControllerHardware);
        Assert.Equal("01.00.000", core.ControllerSoftwareVersion);
        Assert.Equal(16, (int)core.BetriebsArt);
        Assert.Equal(ComDeviceType.UDP, core.ConnectInfo.ConnectMethod);
        Assert.Equal(device.Port, core.ConnectInfo.Port);
    }

    [Fact]
    public async Task ConnectByUdpParametersAndDisconnect()
    {
        using var device = new StandIn();
        using var connected = new ManualResetEventSlim();
        using var disconnected = new ManualResetEventSlim();
        using var core = new ControllerCore(ControllerCoreMode.full);
        core.Connected += c => connected.Set();
        core.Disconnected += c => disconnected.Set();

        Assert.Equal(LogErrorCodes.OK, await core.ConnectAsync(ComDeviceType.UDP, "127.0.0.1", device.Port));
        Assert.True(connected.Wait(3000));
        Assert.True(core.IsConnected);

        Assert.Equal(LogErrorCodes.OK, await core.DisconnectAsync());
        // Disconnected must already be set when DisconnectAsync completes, because the test checks
        // IsSet without waiting.
        Assert.True(disconnected.IsSet);
        Assert.False(core.IsConnected);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]   // an empty answer to the baud-rate command
    public void ConnectOverRs232ByPortPath(bool emptyBaudRateAnswer)
    {
        using var device = new StandIn();
        if (emptyBaudRateAnswer) device.Device.EmptyAnswers = new[] { "BAUD" };
        // Without a path, StartSerial returns the port path the core should open.
        string port = device.StartSerial();
        using var connected = new ManualResetEventSlim();
        using var core = new ControllerCore(ControllerCoreMode.full);
        core.Connected += c => connected.Set();

        Assert.Equal(LogErrorCodes.OK, core.Connect(ComDeviceType.RS232, COMPort: port));

        Assert.True(connected.Wait(3000));
        Assert.Equal(ComDeviceType.RS232, core.ConnectInfo.ConnectMethod);
        Assert.Equal(Serial, core.SerialNumber);
        Assert.Equal(LogErrorCodes.OK, core.Disconnect());
    }

    [Fact]
    public void DisposeClosesTheConnection()
    {
        using var device = new StandIn();
        var core = new ControllerCore(ControllerCoreMode.full);
        using var disconnected = new ManualResetEventSlim();
        core.Disconnected += c => disconnected.Set();
        Assert.Equal(LogErrorCodes.OK, core.Connect(device.Url));

        // Dispose must raise Disconnected before it returns; the next line checks IsSet without
        // waiting.
        core.Dispose();

        Assert.True(disconnected.IsSet);
        Assert.False(core.IsConnected);
        // Once disposed, the core refuses further connects with CommandFailed.
        Assert.Equal(LogErrorCodes.CommandFailed, core.Connect(device.Url));
    }

    [Fact]
    public void ConnectToAnUnansweredPortFails()
    {
        int port;
        // Binding to port 0 lets the system pick a free port. It is released at once, so nothing
        // answers there when Connect tries it.
        using (var free = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
            port = ((System.Net.IPEndPoint)free.Client.LocalEndPoint).Port;
        using var core = new ControllerCore(ControllerCoreMode.full);

        Assert.Equal(LogErrorCodes.ConnectionAttemptFailed, core.Connect("udp://127.0.0.1:" + port));
        Assert.False(core.IsConnected);
    }
}

/// <summary>
/// DisableParallelization makes xUnit run this collection on its own. That keeps the fixed
/// detection port and the serial timing free of load from other tests.
/// </summary>
[CollectionDefinition(nameof(ConnectionTests), DisableParallelization = true)]
public class ConnectionTestsCollection { }
