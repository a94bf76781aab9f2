using System.Diagnostics;
using item.ControllerCore;
using Stubs;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>
/// Starts the plain device stand-in (stubs/DeviceStandIn) on a free loopback UDP port for one
/// test; Dispose stops it.
/// </summary>
public sealed class StandIn : IDisposable
{
    public DeviceStandIn Device { get; } = new DeviceStandIn("127.0.0.1", 0);

    Process socat;
    string ptyDir;

    public StandIn() { Device.Start(); }

    public int Port => Device.Port;
    public string Url => "udp://127.0.0.1:" + Port;

    /// <summary>Raw register (index, sub-index) of the stand-in.</summary>
    public int this[int index, int sub = 0]
    {
        get => Device[index, sub];
        set => Device[index, sub] = value;
    }

    /// <summary>Connects a core (a new one in full mode by default) and waits for its Connected event.</summary>
    public ControllerCore Connect(ControllerCore core = null)
    {
        core ??= new ControllerCore(ControllerCoreMode.full);
        using var connected = new ManualResetEventSlim();
        Action<ControllerCore> set = c => connected.Set();
        core.Connected += set;
        Assert.Equal(LogErrorCodes.OK, core.Connect(Url));
        Assert.True(connected.Wait(5000));
        core.Connected -= set;
        return core;
    }

    /// <summary>
    /// Makes a pseudo-terminal pair with socat, lets the stand-in answer on one end and returns
    /// the path of the other end for the library.
    /// </summary>
    public string StartSerial()
    {
        ptyDir = Directory.CreateTempSubdirectory("standin-pty").FullName;
        string device = Path.Combine(ptyDir, "device"), library = Path.Combine(ptyDir, "library");
        socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={device} pty,raw,echo=0,link={library}") { UseShellExecute = false });
        for (int i = 0; i < 100 && !(File.Exists(device) && File.Exists(library)); i++) Thread.Sleep(20);
        Device.StartSerial(device);
        return library;
    }

    public void Dispose()
    {
        Device.Dispose();
        if (socat != null)
        {
            try { socat.Kill(); socat.WaitForExit(1000); } catch { }
            socat.Dispose();
            try { Directory.Delete(ptyDir, true); } catch { }
        }
    }
}
