/*
 * Writes, reads, edits and deletes position-table slots through ControllerCore and reads the
 * StandIn's registers for each slot directly, with device.Device[register, 0, slot] selecting the
 * slot's copy of a register. The constants name the per-slot registers. EndposOnDevice turns the
 * two end-position halves into millimetres, and AssertSame compares two PositionInfo values field
 * by field. Besides the device registers, tests check the core's cache, its PositionChanged and
 * cache-percentage events, and that a reconnect reloads slots from the controller.
 */
using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>
/// The position table against the device stand-in: every job is checked on the slot registers
/// that POSITIONPOINTER selects there.
/// </summary>
public class PositionTableTests
{
    /// <summary>
    /// Per-slot register numbers; the end position is split into a high word ENDH and a low word
    /// ENDL, and the successor word holds two 16-bit slot numbers.
    /// </summary>
    const int CONTROLWORD = 1424, SUCCESSOR = 1427, ENDH = 1428, ENDL = 1429, SPEED = 1430, CONTROLWORD2 = 1443;

    /// <summary>Connects core to the stand-in and waits until the connect sequence has finished.</summary>

    /// <summary>End position of a slot in mm from its ENDH/ENDL registers (32.32, feed constant 100).</summary>
    static double EndposOnDevice(StandIn device, int slot) =>
        (((long)device.Device[ENDH, 0, slot] << 32) | (uint)device.Device[ENDL, 0, slot]) / 4294967296.0 * 100;

    /// <summary>
    /// Doubles are compared to 3 decimal places because they pass through the device's fixed-point
    /// registers; Index and the mode properties are left out.
    /// </summary>
    static void AssertSame(PositionInfo expected, PositionInfo actual)
    {
        Assert.Equal(expected.Endpos, actual.Endpos, 3);
        Assert.Equal(expected.Speed, actual.Speed, 3);
        Assert.Equal(expected.Accel, actual.Accel, 3);
        Assert.Equal(expected.Decel, actual.Decel, 3);
        Assert.Equal(expected.TorqueThreshold, actual.TorqueThreshold, 3);
        Assert.Equal(expected.Controlword, actual.Controlword);
        Assert.Equal(expected.Controlword2, actual.Controlword2);
        Assert.Equal(expected.Successor, actual.Successor);
    }

    [Fact]
    public async Task WrittenPositionIsReadBackFromCacheAndController()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        var written = new PositionInfo
        {
            Endpos = 123.45, Speed = 50, Accel = 500, Decel = 400, TorqueThreshold = 1.5,
            Controlword = PositionControlword.StartPositioningMode1 | PositionControlword.AutoStopOn,
            Controlword2 = PositionControlword2.AbortTorqueLimited, Successor = 0x00030002,
        };
        PositionInfo changed = null;
        // Only events for slot 5 are kept, so the one seen is the one raised by the write.
        core.PositionChanged += (c, p) => { if (p.Index == 5) changed = p; };

        Assert.Equal(LogErrorCodes.OK, await core.WritePositionDataAsync(5, written));

        Assert.Equal(123.45, EndposOnDevice(device, 5), 3);
        // Speed is stored scaled: 50 * 245760 / 100 = 122880.
        Assert.Equal(50 * 245760 / 100, device.Device[SPEED, 0, 5]);
        Assert.Equal((int)written.Controlword, device.Device[CONTROLWORD, 0, 5]);
        Assert.Equal((int)written.Controlword2, device.Device[CONTROLWORD2, 0, 5]);
        // Successor 0x00030002 is stored as given, with slot 2 in the low half and slot 3 in the
        // high half.
        Assert.Equal(0x00030002, device.Device[SUCCESSOR, 0, 5]);
        AssertSame(written, changed);
        // ReadPosition is answered from the cache here, and GetPositionDataList holds the same
        // slot.
        AssertSame(written, core.ReadPosition(5));
        Assert.Contains(core.GetPositionDataList(), p => p.Index == 5 && p.Endpos == 123.45);

        // A new connection starts with an empty cache, so this reads the slot from the controller
        Assert.Equal(LogErrorCodes.OK, core.Disconnect());
        device.Connect(core);
        AssertSame(written, await core.ReadPositionIfValidAsync(5));
        AssertSame(written, await core.ReadPositionAsync(5));
    }

    [Fact]
    public void CachePercentageReachesHundredAfterConnecting()
    {
        using var device = new StandIn();
        // With ENDH 1 and ENDL 0, slot 3 reads as 2^32 / 2^32 * 100 = 100 mm, so it is valid while
        // the slots before it stay at 0.
        device.Device[ENDH, 0, 3] = 1;   // one valid slot behind invalid ones
        using var full = new ManualResetEventSlim();
        // The core is created first and connected later, so both handlers are attached before the
        // cache starts filling.
        using var core = new ControllerCore(ControllerCoreMode.full);
        var percentages = new List<int>();
        core.PositionCachePercentageChanged += (c, p) => { lock (percentages) percentages.Add(p); if (p == 100) full.Set(); };
        PositionInfo slot3 = null;
        core.PositionChanged += (c, p) => { if (p.Index == 3) slot3 = p; };

        device.Connect(core);

        // Filling every slot can take a while, hence 10 s; the 200 ms sleep then catches any late
        // event.
        Assert.True(full.Wait(10000));
        Thread.Sleep(200);
        Assert.Equal(100, core.PositionCachePercentage);
        // Once 100 has been reported, no lower percentage may follow.
        lock (percentages) Assert.DoesNotContain(percentages.SkipWhile(p => p < 100), p => p < 100);
        Assert.Equal(100, slot3.Endpos, 3);
        // The cached list holds 268 entries once full.
        Assert.Equal(268, core.GetPositionDataList().Count);
    }

    [Fact]
    public async Task SetPositionSetsTheModeBitsAndSuccessors()
    {
        using var device = new StandIn();
        using var core = device.Connect();

        foreach (var mode in new[] { PositioningMode.PosAppend, PositioningMode.PosReplace, PositioningMode.PosIgnore })
        {
            // Each positioning mode written must read back unchanged from PosMode.
            Assert.Equal(LogErrorCodes.OK, await core.SetPositionAsync(10, mode, 50, 100, 1000));
            Assert.Equal(mode, core.ReadPosition(10).PosMode);
        }
        foreach (var mode in new[] { PositioningMode.WPAppendAfterSet, PositioningMode.WPIgnore, PositioningMode.WPReplace,
                                     PositioningMode.WPAppendAfterWP, PositioningMode.WPEndAfterSet })
        {
            Assert.Equal(LogErrorCodes.OK, core.SetPosition(10, mode, 50, 100, 1000));
            var read = core.ReadPosition(10);
            Assert.Equal(mode, read.WPMode);
            // Each waypoint mode reads back from WPMode, and the cached controlword must equal the
            // slot's register on the device.
            Assert.Equal((int)read.Controlword, device.Device[CONTROLWORD, 0, 10]);
        }
        // The end position stays at 50 mm through all the mode changes.
        Assert.Equal(50, EndposOnDevice(device, 10), 3);

        // Both successors make it dynamic; one successor keeps the other half of the word
        Assert.Equal(LogErrorCodes.OK, core.SetPosition(10, PositioningMode.PosReplace, 60, 100, 1000, 5, 3, 7));
        // With successors 3 and 7 the word is 0x00070003, the first in the low half and the second
        // in the high half, and the mode reads as Dynamic.
        Assert.Equal(0x00070003, device.Device[SUCCESSOR, 0, 10]);
        Assert.Equal(SuccessorMode.Dynamic, core.ReadPosition(10).SuccessorMode);
        Assert.Equal(LogErrorCodes.OK, core.SetPosition(10, PositioningMode.PosReplace, 60, 100, 1000, 5, 4));
        // Passing only 4 replaces the low half and keeps 7, giving 0x00070004, and the mode reads
        // as Static.
        Assert.Equal(0x00070004, device.Device[SUCCESSOR, 0, 10]);
        Assert.Equal(SuccessorMode.Static, core.ReadPosition(10).SuccessorMode);
        Assert.Equal(PositioningMode.PosReplace, core.ReadPosition(10).PosMode);
    }

    [Fact]
    public async Task DeleteAndResetPositionChangeItsValidity()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        var cw = PositionControlword.AutoStopOn | PositionControlword.StartPositioningMode2;
        core.WritePositionData(7, new PositionInfo { Endpos = 80, Successor = 9, Controlword = cw });
        core.WritePositionData(8, new PositionInfo { Endpos = 80, Successor = 9, Controlword = cw });
        // Both slots have a nonzero end position, so they are valid before the delete.
        Assert.True(await core.IsPositionValidAsync(7));

        Assert.Equal(LogErrorCodes.OK, await core.DeletePositionAsync(7));
        // Delete zeroes the end position and the successor, which makes the slot invalid.
        Assert.Equal(0, EndposOnDevice(device, 7));
        Assert.Equal(0, device.Device[SUCCESSOR, 0, 7]);
        Assert.False(core.IsPositionValid(7));

        // Reset keeps the successor and the low six controlword bits, and the slot stays valid
        Assert.Equal(LogErrorCodes.OK, await core.ResetPositionAsync(8));
        // Of AutoStopOn | StartPositioningMode2 only the latter stays, and the end position
        // becomes 0.001 mm, just above 0, so the slot still counts as valid.
        Assert.Equal((int)PositionControlword.StartPositioningMode2, device.Device[CONTROLWORD, 0, 8]);
        Assert.Equal(9, device.Device[SUCCESSOR, 0, 8]);
        Assert.Equal(0.001, EndposOnDevice(device, 8), 4);
        Assert.True(core.IsPositionValid(8));
    }

    [Fact]
    public async Task DeleteAllPositionsClearsEveryUserSlot()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        // Three slots spread over the table are filled before the delete.
        foreach (int slot in new[] { 1, 100, 255 })
            core.WritePositionData(slot, new PositionInfo { Endpos = 10 + slot, Successor = 2, Controlword = PositionControlword.AutoStopOn });

        Assert.Equal(LogErrorCodes.OK, await core.DeleteAllPositionsAsync());

        foreach (int slot in new[] { 1, 100, 255 })
        {
            Assert.Equal(0, EndposOnDevice(device, slot));
            Assert.Equal(0, device.Device[SUCCESSOR, 0, slot]);
            Assert.Equal(0, device.Device[CONTROLWORD, 0, slot]);
            // A deleted slot reads as null through ReadPositionIfValid.
            Assert.Null(core.ReadPositionIfValid(slot));
        }
        // Slot 0 is reset instead
        Assert.True(core.IsPositionValid(0));
    }

    [Fact]
    public async Task SuccessorsAndSuccessorModeEditTheSlot()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        core.WritePositionData(12, new PositionInfo { Endpos = 30 });

        Assert.Equal(LogErrorCodes.OK, await core.SetPositionSuccessorsAsync(12, 4, 6));
        // 4 becomes the low half and 6 the high half; the single successor 9 below then replaces
        // only the low half.
        Assert.Equal(0x00060004, device.Device[SUCCESSOR, 0, 12]);
        Assert.Equal(LogErrorCodes.OK, core.SetPositionSuccessors(12, 9));
        Assert.Equal(0x00060009, device.Device[SUCCESSOR, 0, 12]);
        // GetPositionSuccessors returns the low half first, then the high half.
        Assert.Equal(Tuple.Create(9u, 6u), await core.GetPositionSuccessorsAsync(12));

        Assert.Equal(LogErrorCodes.OK, await core.SetPositionSuccessorModeAsync(12, SuccessorMode.Static));
        // Starting from controlword 0, Static sets 28 (16 + 8 + 4) and Dynamic only 16, and None
        // clears the word back to 0.
        Assert.Equal(28, device.Device[CONTROLWORD, 0, 12]);
        Assert.Equal(LogErrorCodes.OK, core.SetPositionSuccessorMode(12, SuccessorMode.Dynamic));
        Assert.Equal(16, device.Device[CONTROLWORD, 0, 12]);
        Assert.Equal(SuccessorMode.Dynamic, core.ReadPosition(12).SuccessorMode);
        Assert.Equal(LogErrorCodes.OK, core.SetPositionSuccessorMode(12, SuccessorMode.None));
        Assert.Equal(0, device.Device[CONTROLWORD, 0, 12]);
    }

    [Fact]
    public async Task ControlwordBitsAreSetAndCleared()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        core.WritePositionData(12, new PositionInfo { Endpos = 30, Controlword = PositionControlword.StartPositioningMode1 });

        Assert.Equal(LogErrorCodes.OK, await core.SetPositionControlwordBitAsync(12, PositionControlword.AutoStopOn, true));
        // StartPositioningMode1 alone reads as 1, so AutoStopOn adds 0x800, and clearing mode 1
        // leaves 0x800.
        Assert.Equal(0x801, device.Device[CONTROLWORD, 0, 12]);
        Assert.Equal(LogErrorCodes.OK, core.SetPositionControlwordBit(12, PositionControlword.StartPositioningMode1, false));
        Assert.Equal(0x800, device.Device[CONTROLWORD, 0, 12]);

        Assert.Equal(LogErrorCodes.OK, await core.SetPositionControlword2BitAsync(12, PositionControlword2.AbortLatchTorqueLimited, true));
        Assert.Equal(LogErrorCodes.OK, core.SetPositionControlword2Bit(12, PositionControlword2.SetTorqueFlagWarn, true));
        // The two Controlword2 flags together give 0b101, and the cached slot reports both.
        Assert.Equal(0b101, device.Device[CONTROLWORD2, 0, 12]);
        Assert.Equal(PositionControlword2.AbortLatchTorqueLimited | PositionControlword2.SetTorqueFlagWarn, core.ReadPosition(12).Controlword2);
    }

    [Fact]
    public async Task ReferencingPositionsWithAndWithoutInvalidOnes()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        core.WritePositionData(20, new PositionInfo { Endpos = 10, Successor = 30 });
        // Slot 20 names 30 in the low half and slot 21 in the high half; both count as referencing
        // slots.
        core.WritePositionData(21, new PositionInfo { Endpos = 20, Successor = 30 << 16 });
        // An invalid slot (end position exactly 0) whose successor also points to 30
        core.WritePositionData(22, new PositionInfo { Endpos = 0, Successor = 30 }, sic: true);

        Assert.Equal(new List<int> { 20, 21 }, await core.GetReferencingPositionsAsync(30));
        // By default the invalid slot 22 is left out; passing true includes it, and the list stays
        // in slot order.
        Assert.Equal(new List<int> { 20, 21, 22 }, core.GetReferencingPositions(30, true));
    }

    [Fact]
    public async Task InvalidSlotReadsAsNull()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        // Slot 40 was never written (end position 0); slot 41 names it as successor
        core.WritePositionData(41, new PositionInfo { Endpos = 15, Successor = 40 });

        Assert.Null(await core.ReadPositionIfValidAsync(40));
        Assert.False(core.IsPositionValid(40));
        // ReadPosition still returns an object for an invalid slot, marked IsInvalid, while
        // ReadPositionIfValid returns null.
        Assert.True(core.ReadPosition(40).IsInvalid);
        // The search for slots naming 40 works even though slot 40 itself is invalid.
        Assert.Equal(new List<int> { 41 }, core.GetReferencingPositions(40));
    }

    [Fact]
    public async Task BackupIsWrittenBackWithTheNewFeedConstant()
    {
        using var device = new StandIn();
        device[1506] = 0;   // PRODNOGEARBOX: no gearbox yet
        using var core = device.Connect();
        // No backup was taken on this controller yet
        Assert.Equal(LogErrorCodes.NoWrite_BackupNoValidSerial, await core.WritePositionBackupIntoControllerAsync());
        // Slot 5 at 100 mm is what the backup must carry across the gearbox change.
        core.WritePositionData(5, new PositionInfo { Endpos = 100, Speed = 20 });

        // A new gearbox changes the feed constant: positions are backed up before and written back after
        Assert.Equal(LogErrorCodes.OK, core.SetNewGearbox(3001));

        double feed = device[827] / (double)device[826];   // POSDIVISOR / POSNUMERATOR
        Assert.NotEqual(100, feed);
        // EndposOnDevice assumes feed 100, so dividing by 100 gives the raw value, and multiplying
        // by the new feed must give 100 mm again; the core's own read also reports 100.
        Assert.Equal(100, EndposOnDevice(device, 5) / 100 * feed, 3);
        Assert.Equal(100, core.ReadPosition(5).Endpos, 3);

        // A write of the backup that the controller refuses is reported
        device.Device.Refused.Add((1430, 0));   // POSITIONSPEED
        // Refusing register 1430 subindex 0 makes writing the backup fail with
        // NoWrite_ErrorReturned.
        Assert.Equal(LogErrorCodes.NoWrite_ErrorReturned, core.WritePositionBackupIntoController());
    }
}
