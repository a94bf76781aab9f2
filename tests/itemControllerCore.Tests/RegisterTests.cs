using System.Collections.Concurrent;
using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>
/// Reading and writing ComObjects, change events, subscriptions and the Profibus telegrams
/// against the device stand-in.
/// </summary>
public class RegisterTests
{

    [Fact]
    public async Task ReadsPlainPairArrayAndRawObjects()
    {
        using var device = new StandIn();
        // Position is raw / 65536 * 100 mm, so 5 * 65536 reads back as 500.0 and its text as
        // "500.0 mm".
        device[427] = 5 * 65536;                                       // POSACTUAL: 5 * 100 mm
        // The H register holds whole 100 mm units and the L register a fraction of 2^32: 1 +
        // 0x80000000 / 2^32 = 1.5, so the pair reads as 150.0 mm through the H object alone.
        device[1328] = 1; device[1329] = unchecked((int)0x80000000);   // SWENDSWITCHMAXIMUM H/L: 1.5 * 100 mm
        // The third index selects one record of a pointer table; 122880 / 245760 * 100 = 50 mm/s,
        // read back below through POSITIONPOINTER with record 3.
        device.Device[1430, 0, 3] = 122880;                            // POSITIONSPEED of slot 3: 50 mm/s
        using var core = device.Connect();

        Assert.Equal(500.0, core.GetComObjectValue<double>(ComObjectType.POSACTUAL));
        Assert.Equal(500.0, await core.GetComObjectValueAsync(ComObjectType.POSACTUAL));
        Assert.Equal("500.0 mm", await core.GetComObjectTextAsync(ComObjectType.POSACTUAL));
        Assert.Equal("mm", core.GetComObjectUnit(ComObjectType.POSACTUAL));
        // SERIALNUMBER is fetched as a ComObject and converted with GetValue<uint>, with no unit
        // scaling.
        Assert.Equal(12345u, (await core.GetComObjectAsync(ComObjectType.SERIALNUMBER)).GetValue<uint>());

        Assert.Equal(150.0, core.GetComObjectValue<double>(ComObjectType.SWENDSWITCHMAXIMUMH));
        Assert.Equal("mm", core.GetComObjectUnit(ComObjectType.SWENDSWITCHMAXIMUMH));

        // Pointer form: the pointer object, the record number, then the member to read from that
        // record.
        Assert.Equal(50.0, core.GetComObjectValue(ComObjectType.POSITIONPOINTER, 3, ComObjectType.POSITIONSPEED));
        Assert.Equal(50.0, await core.GetComObjectValueAsync<double>(ComObjectType.POSITIONPOINTER, 3, ComObjectType.POSITIONSPEED));
        Assert.Equal("50.0 mm/s", core.GetComObjectText(ComObjectType.POSITIONPOINTER, 3, ComObjectType.POSITIONSPEED));
        Assert.Equal("mm/s", core.GetComObjectUnit(ComObjectType.POSITIONSPEED));

        // A raw read by index and sub-index returns the register value unscaled.
        Assert.Equal(12345, core.GetComObjectValue(728, 0));
        Assert.Equal(1, await core.GetComObjectValueAsync(0x6092, 1));  // CAN feed constant, by SDO
        // The object list holds the L half of the end switch pair as an entry of its own beside
        // the H half.
        Assert.Contains(core.GetComObjectList(), o => o.ID == ComObjectType.SWENDSWITCHMAXIMUML);
    }

    [Fact]
    public void StatusFollowsTheInputsStatusAndErrorRegisters()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        core.AlwaysReadInterval = 20;

        Assert.True(SpinWait.SpinUntil(() => core.IsDinEnabled(4), 2000));
        Assert.False(core.IsDinEnabled(0));
        // Din n maps to bit n+1: 0x02 is bit 1, which turns din 0 on, and with bit 5 now clear din
        // 4 reads off.
        device[1100] = 0x02;                                           // DIGITALINPUTS: din 0 only
        Assert.True(SpinWait.SpinUntil(() => core.IsDinEnabled(0) && !core.IsDinEnabled(4), 1000));
        Assert.Equal(StatusWord.Betriebsbereit, core.ILMUStatus);

        Assert.False(core.HasError);
        // HasError only turns true after a background read has seen the raised error, hence the
        // spin; the single current code then starts with "02-00 ".
        device.Device.RaiseError(2);
        Assert.True(SpinWait.SpinUntil(() => core.HasError, 2000));
        Assert.StartsWith("02-00 ", Assert.Single(core.CurrentErrorCodes));
    }

    [Fact]
    public async Task WritesIntUIntDoubleStringPointerAndRawObjects()
    {
        using var device = new StandIn();
        using var core = device.Connect();

        // Signed ints are stored as they are, so -7 appears as -7 in the raw register.
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.CUSTOMERID, -7));
        Assert.Equal(-7, device[783]);
        // A uint is written unscaled as well: 3u gives 3.
        Assert.Equal(LogErrorCodes.OK, await core.WriteComObjectAsync(ComObjectType.SPEEDCYCLEFACTOR, 3u));
        Assert.Equal(3, device[24]);
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.VERGLEICHSDREHZAHL, 50.0));
        Assert.Equal(122880, device[130]);                             // 50 mm/s / 100 mm * 245760
        // The dotted address is packed into one 32-bit register with the first octet highest: 192,
        // 168, 0, 5 give 0xC0A80005.
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.PROFINETIPADDRESS, "192.168.0.5"));
        Assert.Equal(unchecked((int)0xC0A80005), device[932]);
        // The write splits the value the inverse way of the read: 150.0 mm is 1.5 units of 100 mm,
        // so H gets 1 and L gets 0.5 * 2^32 = 0x80000000.
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, 150.0));
        Assert.Equal(1, device[1328]);
        Assert.Equal(unchecked((int)0x80000000), device[1329]);

        // Pointer write into record 4: 25 / 100 * 245760 = 61440.
        Assert.Equal(LogErrorCodes.OK, await core.WriteComObjectAsync(ComObjectType.POSITIONPOINTER, 4, ComObjectType.POSITIONSPEED, 25.0));
        Assert.Equal(61440, device.Device[1430, 0, 4]);
        // A raw write by index and sub-index stores 99 unscaled.
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(783, 0, 4, 99));
        Assert.Equal(99, device[783]);
        Assert.Equal(LogErrorCodes.OK, await core.WriteComObjectAsync(0x6092, 1, 4, 7));   // CAN, by SDO
        Assert.Equal(7, device[0x6092, 1]);

        // SetComObjectUnit raises RegisterUnitChanged before it returns, which the check right
        // after it needs, and later writes of that object are converted with the new unit.
        ComObjectValue unit = null;
        core.RegisterUnitChanged += (c, o) => unit = o;
        core.SetComObjectUnit(ComObjectType.VERGLEICHSDREHZAHL, ComUnitType.SPEEDRPM);
        Assert.Equal(ComUnitType.SPEEDRPM, unit.UnitType);
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.VERGLEICHSDREHZAHL, 10.0));
        Assert.Equal(40960, device[130]);                              // 10 rpm * 4096
    }

    [Fact]
    public void WriteOutsideTheLimitsIsRefused()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        // The time is stored times 10000, so 20000 is 2.0 and the requested 20.0 would be 200000,
        // beyond the device's limit of 10.0; the refused write must leave the register as it was.
        device[73] = 20000;                                            // I2TTIME 2.0, device limit 10.0

        Assert.Equal(LogErrorCodes.NoWrite_ErrorReturned, core.WriteComObject(ComObjectType.I2TTIME, 20.0));
        Assert.Equal(20000, device[73]);
    }

    [Fact]
    public void WriteToAReadOnlyObjectIsRefused()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        // 24576 / 245760 * 100 = 10 mm/s; SPEEDACTUAL is read-only, so the write comes back as
        // NoWrite_ErrorReturned and the register keeps its value.
        device[377] = 24576;                                           // SPEEDACTUAL 10 mm/s

        Assert.Equal(LogErrorCodes.NoWrite_ErrorReturned, core.WriteComObject(ComObjectType.SPEEDACTUAL, 20.0));
        Assert.Equal(24576, device[377]);
    }

    [Fact]
    public void WriteInReadOnlyModeIsRefused()
    {
        using var device = new StandIn();
        using var core = device.Connect(new ControllerCore(ControllerCoreMode.JustWatching_ReadOnly));
        device[783] = 5;                                               // CUSTOMERID

        Assert.Equal(LogErrorCodes.NoWrite_NoPermission, core.WriteComObject(ComObjectType.CUSTOMERID, 6));
        Assert.Equal(5, device[783]);
    }

    [Fact]
    public void ChangedRegistersRaiseChangeEvents()
    {
        using var device = new StandIn();
        using var changed = new ManualResetEventSlim();
        using var arrayChanged = new ManualResetEventSlim();
        using var core = device.Connect();
        // Filtering on the value 100.0 ignores position events for the value before the change.
        core.RegisterChanged += (c, o) => { if (o.ID == ComObjectType.POSACTUAL && o.GetValue<double>() == 100.0) changed.Set(); };
        core.ArrayRegisterChanged += (c, o, n, p) =>
        {
            if (o.ID == ComObjectType.ERRORBUFFER_NR && n == 1 && p == ComObjectType.ERRORINDEX && o.GetValue<uint>() == 0x03000000) arrayChanged.Set();
        };

        device[427] = 65536;                                           // POSACTUAL 100 mm
        // No read is requested here; the change reaches RegisterChanged through the core's own
        // background reads within the second.
        Assert.True(changed.Wait(1000));
        device.Device[625, 0, 1] = 0x03000000;                         // ERRORBUFFER_NR entry 1
        // Reading entry 1 through ERRORINDEX raises ArrayRegisterChanged with that entry and
        // pointer before the call returns, so IsSet is checked without waiting.
        core.GetComObjectValue(ComObjectType.ERRORINDEX, 1, ComObjectType.ERRORBUFFER_NR);
        Assert.True(arrayChanged.IsSet);

        // Both halves of a record's end position are written per record and reported alike
        var endHalves = new ConcurrentQueue<ComObjectType>();
        // Collects only the two end position halves, in the order their events arrive.
        core.RegisterChanged += (c, o) => { if (o.ID is ComObjectType.POSITIONENDH or ComObjectType.POSITIONENDL) endHalves.Enqueue(o.ID); };
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.POSITIONPOINTER, 5, ComObjectType.POSITIONENDH, 12.0));
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.POSITIONPOINTER, 5, ComObjectType.POSITIONENDL, 0.5));
        // The L half holds a fraction of 100 mm scaled by 2^32: 0.5 / 100 * 4294967296 = 21474836
        // after truncation.
        Assert.Equal((int)(0.5 / 100 * 4294967296.0), device.Device[1429, 0, 5]);
        // Distinct keeps first occurrences in order, so both halves must be reported with H first;
        // repeated events make no difference.
        Assert.Equal(new[] { ComObjectType.POSITIONENDH, ComObjectType.POSITIONENDL }, endHalves.Distinct());
    }

    [Fact]
    public void SubscribedObjectsAreReadUntilUnsubscribed()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        var speeds = new ConcurrentQueue<double>();
        List<SubscriptionDataPoint> history = null;
        core.RegisterChanged += (c, o) => { if (o.ID == ComObjectType.SPEEDACTUAL) speeds.Enqueue(o.GetValue<double>()); };
        core.DataHistoryChanged += (c, h) => { if (h[0].ComObject == ComObjectType.SPEEDACTUAL) history = h; };

        // The list overload asks for history, so DataHistoryChanged delivers SPEEDACTUAL samples
        // alongside the change events.
        core.Subscribe(new List<SubscriptionRequest> { new() { ComObject = ComObjectType.SPEEDACTUAL, IntervalInMS = 50, SendHistory = true } });
        core.Subscribe(new SubscriptionRequest { ComObject = ComObjectType.CURRENTACTUAL, IntervalInMS = 50 });
        Assert.True(core.IsSubscribed(ComObjectType.SPEEDACTUAL) && core.IsSubscribed(ComObjectType.CURRENTACTUAL));
        device[377] = 24576;                                           // SPEEDACTUAL 10 mm/s
        // Waits for both the change event with 10.0 and a history of three or more samples, whose
        // last entry must then be the new speed.
        Assert.True(SpinWait.SpinUntil(() => speeds.Contains(10.0) && history?.Count >= 3, 2000));
        Assert.Equal(10.0, history.Last().Value);

        core.Unsubscribe(ComObjectType.SPEEDACTUAL);
        core.Unsubscribe(new List<ComObjectType> { ComObjectType.CURRENTACTUAL });
        Assert.False(core.IsSubscribed(ComObjectType.SPEEDACTUAL) || core.IsSubscribed(ComObjectType.CURRENTACTUAL));
        // The pause lets reads already under way finish before the queue is cleared; the register
        // change after it then has 300 ms, six intervals, in which no event may arrive.
        Thread.Sleep(100);
        speeds.Clear();
        device[377] = 0;
        Thread.Sleep(300);
        Assert.Empty(speeds);
    }

    [Fact]
    public async Task TelegramStructureIsEditedAndRead()
    {
        using var device = new StandIn();
        using var core = device.Connect();
        TelegramStructure changed = null;
        core.TelegramStructureChanged += (c, t) => changed = t;

        Assert.Equal(LogErrorCodes.OK, core.EditTelegramStructure(ProfiBusTelegramType.Send1, ProfiBusDataSlot.Slot0, ProfiBusPNU.STATUSWORD1, 0));
        Assert.Equal(LogErrorCodes.OK, await core.EditTelegramStructureAsync(ProfiBusTelegramType.Send1, ProfiBusDataSlot.Slot1, ProfiBusPNU.ACTUALPOSITION, 0));
        Assert.Equal(1, device[897]);                                  // PROFINETSENDTELEGRAMPOINTER
        Assert.Equal(968 << 16, device[33, 4]);                        // PROFIBUSSENDTELEGRAMDATA0/1
        Assert.Equal(1100 << 16, device[34, 4]);
        // changed holds the structure from the last TelegramStructureChanged event, which must
        // already show slot 1.
        Assert.Equal(ProfiBusPNU.ACTUALPOSITION, changed.Structure[ProfiBusDataSlot.Slot1].PNU);

        var s = (await core.GetTelegramStructureAsync(ProfiBusTelegramType.Send1)).Structure;
        // Send1 has ten slots; offsets follow from lengths, so slot 1 starts at 0 + 2 = 2 after
        // the two-byte status word, and unset slots read PNU NULL.
        Assert.Equal(10, s.Count);
        Assert.Equal(("StatusWord1", typeof(UInt16), 2u, 0u), (s[ProfiBusDataSlot.Slot0].Name, s[ProfiBusDataSlot.Slot0].DataType, s[ProfiBusDataSlot.Slot0].Length, s[ProfiBusDataSlot.Slot0].Offset));
        Assert.Equal(("PositionActualValue", typeof(Int32), 4u, 2u), (s[ProfiBusDataSlot.Slot1].Name, s[ProfiBusDataSlot.Slot1].DataType, s[ProfiBusDataSlot.Slot1].Length, s[ProfiBusDataSlot.Slot1].Offset));
        Assert.Equal(ProfiBusPNU.NULL, s[ProfiBusDataSlot.Slot2].PNU);
        // Receive2 was never edited, so none of its slots has a PNU.
        Assert.DoesNotContain(core.GetTelegramStructure(ProfiBusTelegramType.Receive2).Structure.Values, d => d.PNU != ProfiBusPNU.NULL);

        Assert.Equal("PositionActualValue", core.GetTelegramPNUName(ProfiBusPNU.ACTUALPOSITION, 0));
        // The same PNU with 9 instead of 0 as second argument has no name and gives an empty
        // string.
        Assert.Equal("", core.GetTelegramPNUName(ProfiBusPNU.ACTUALPOSITION, 9));
        Assert.True(core.GetTelegramPNUDescription(ProfiBusPNU.ACTUALPOSITION, 0).IsReadOnly);
        Assert.Contains(core.GetPossiblePNUs(), d => d.PNU == ProfiBusPNU.CONTROLWORD1);
    }

    [Fact]
    public void SubscribedTelegramsDeliverTheirData()
    {
        using var device = new StandIn();
        using var received = new ManualResetEventSlim();
        using var core = device.Connect();
        core.EditTelegramStructure(ProfiBusTelegramType.Send1, ProfiBusDataSlot.Slot0, ProfiBusPNU.STATUSWORD1, 0);
        core.EditTelegramStructure(ProfiBusTelegramType.Send1, ProfiBusDataSlot.Slot1, ProfiBusPNU.ACTUALPOSITION, 0);
        core.EditTelegramStructure(ProfiBusTelegramType.Receive1, ProfiBusDataSlot.Slot0, ProfiBusPNU.CONTROLWORD1, 0);
        // Values travel unscaled: -65536 reaches slot 1 as the Int32 -65536, and 0x0F reaches the
        // control word slot as a ushort.
        device[427] = -65536;                                          // POSACTUAL
        device[64, 4] = 0x0F;                                          // PROFIBUSCONTROLWORD
        TelegramPackage package = null;
        core.TelegramDataSend += (c, p) => { package = p; received.Set(); };

        // One package is enough; the test unsubscribes as soon as the first has arrived.
        core.SubscribeToTelegram();
        Assert.True(received.Wait(1000));
        core.UnsubscribeFromTelegram();

        var fromController = package.TelegramFromController;
        Assert.Equal(ProfiBusTelegramType.Send1, fromController.TelegramType);
        Assert.Equal((ushort)StatusWord.Betriebsbereit, fromController.Structure[ProfiBusDataSlot.Slot0].Value);
        Assert.Equal(-65536, fromController.Structure[ProfiBusDataSlot.Slot1].Value);
        Assert.Equal(ProfiBusTelegramType.Receive1, package.TelegramFromSPS.TelegramType);
        Assert.Equal((ushort)0x0F, package.TelegramFromSPS.Structure[ProfiBusDataSlot.Slot0].Value);
    }

    [Fact]
    public void TelegramWhoseLayoutCannotBeReadArrivesEmpty()
    {
        using var device = new StandIn();
        using var received = new ManualResetEventSlim();
        using var core = device.Connect();
        // With reads of the send telegram pointer refused the core cannot learn the Send1 layout,
        // yet it still raises TelegramDataSend with the type set and an empty structure; the
        // longer wait allows for that failed read.
        device.Device.Refused.Add((897, 0));                           // PROFINETSENDTELEGRAMPOINTER
        TelegramPackage package = null;
        core.TelegramDataSend += (c, p) => { package = p; received.Set(); };

        core.SubscribeToTelegram();
        Assert.True(received.Wait(5000));
        core.UnsubscribeFromTelegram();

        Assert.Equal(ProfiBusTelegramType.Send1, package.TelegramFromController.TelegramType);
        Assert.Empty(package.TelegramFromController.Structure);
    }
}
