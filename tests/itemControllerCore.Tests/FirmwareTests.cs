/*
 * Checks FirmwareDownload against a StandIn device. Helpers build a well-formed S-record file in
 * the temp folder. Each test connects a core, runs the download and compares what the device
 * stored. The return value separates success (0), a missing file (-2), a device error code and an
 * empty answer (-1). The last test calls FirmwareDownloadControl from the test thread while the
 * download runs on a pool thread, first reading the progress count and then cancelling.
 */
using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>Firmware download of an S-record file to the stand-in.</summary>
public class FirmwareTests
{
    const int SERIALNUMBER = 728;


    /// <summary>An S0 header, `data` S1 records and an S9 end record, checksums computed.</summary>
    static string[] SRecords(int data)
    {
        // The checksum is the ones' complement of the low byte of count plus body bytes, where the
        // count covers the body and the checksum byte; for S9 with body "0000" the count is 3, the
        // sum 3 and the checksum 0xFC, giving "S9030000FC".
        static string Record(string type, string body)
        {
            byte[] b = Convert.FromHexString(body);
            int sum = b.Length + 1 + b.Sum(x => x);
            return type + (b.Length + 1).ToString("X2") + body + ((~sum) & 0xFF).ToString("X2");
        }
        var lines = new List<string> { Record("S0", "0000484452") };
        // Each S1 body is a 2-byte address stepping by 16 plus 16 data bytes, so its count is
        // 0x13; the address wraps modulo 0x10000, so record 4096 reuses address 0000.
        for (int i = 0; i < data; i++) lines.Add(Record("S1", (i * 16 % 0x10000).ToString("X4") + "000102030405060708090A0B0C0D0E0F"));
        lines.Add(Record("S9", "0000"));
        return lines.ToArray();
    }

    static string WriteFile(string[] lines)
    {
        string file = Path.Combine(Path.GetTempPath(), $"firmware-{Guid.NewGuid():N}.s19");
        // Joined with "\n" and without a trailing newline, so the file holds exactly the lines the
        // device should receive.
        File.WriteAllText(file, string.Join("\n", lines));
        return file;
    }

    [Fact]
    public void DownloadSendsEveryRecordInOrderAndReconnects()
    {
        string[] lines = SRecords(1);
        string file = WriteFile(lines);
        using var device = new StandIn();
        using var core = device.Connect();

        Assert.Equal(0, core.FirmwareDownload(file));
        File.Delete(file);

        // The device must store every record, header and end record included, in file order.
        Assert.Equal(lines, device.Device.FirmwareRecords);
        Assert.True(core.IsConnected);
        // After the download the core reconnects; reading the serial number through com object 728
        // shows the new connection answers.
        Assert.Equal(12345, core.GetComObjectValue(SERIALNUMBER, 0));
    }

    [Fact]
    public void MissingFileReturnsMinusTwo()
    {
        using var device = new StandIn();
        using var core = device.Connect();

        Assert.Equal(-2, core.FirmwareDownload(Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}.s19")));
        Assert.Empty(device.Device.FirmwareRecords);
    }

    [Fact]
    public void DeviceErrorAnswerReturnsItsCode()
    {
        string file = WriteFile(SRecords(1));
        using var device = new StandIn();
        device.Device.FirmwareError = 0x1A2;
        using var core = device.Connect();

        Assert.Equal(0x1A2, core.FirmwareDownload(file));
        File.Delete(file);
        Assert.Empty(device.Device.FirmwareRecords);
    }

    [Fact]
    public void EmptyAnswerReturnsMinusOne()
    {
        string file = WriteFile(SRecords(1));
        using var device = new StandIn();
        device.Device.EmptyAnswers = new[] { "FWD" };
        using var core = device.Connect();

        Assert.Equal(-1, core.FirmwareDownload(file));
        File.Delete(file);
    }

    [Fact]
    public async Task ControlFromAnotherThreadCountsAndCancels()
    {
        string[] lines = SRecords(5000);
        string file = WriteFile(lines);
        using var device = new StandIn();
        using var core = device.Connect();

        var download = Task.Run(() => core.FirmwareDownload(file));
        int count = 0;
        while (count <= 0 && !download.IsCompleted) count = core.FirmwareDownloadControl(0);
        // The loop polls with argument 0 until at least one record is counted; the range proves
        // the download was caught midway, neither before its first record nor after its last.
        Assert.InRange(count, 1, lines.Length - 1);
        // Passing -1 cancels the running download.
        core.FirmwareDownloadControl(-1);

        Assert.Equal(0, await download); // the FWDC answer
        File.Delete(file);
        var received = device.Device.FirmwareRecords;
        // The device keeps at least the records counted before the cancel and fewer than the whole
        // file, and they are the leading lines in order.
        Assert.InRange(received.Count, count, lines.Length - 1);
        Assert.Equal(lines.Take(received.Count), received);
    }
}
