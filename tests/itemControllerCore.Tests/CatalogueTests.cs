using item.ControllerCore;
using item.Translation;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>Product catalogue, translations and component setup (catalogue: src/obraVelList.xml).</summary>
public class CatalogueTests
{
    /// <summary>
    /// Product numbers of the sample catalogue entries, plus one number that no entry uses. The
    /// next line holds the register numbers where the device keeps each component's product number.
    /// </summary>
    const int Motor = 1001, LinearUnit = 2001, Gearbox = 3001, TempSensor = 4001, LimitSwitch = 5001, Unknown = 9999;
    const int PRODNOMOTOR = 1504, PRODNOLINEARUNIT = 1505, PRODNOGEARBOX = 1506, PRODNOTEMPSENSOR = 1507, PRODNOLIMITSWITCH = 1514;

    /// <summary>Connects to the stand-in and waits until the connect sequence has named the controller.</summary>
    static ControllerCore Connect(StandIn device)
    {
        // Subscribing before Connect is needed because ControllerChanged may fire on another
        // thread before Connect returns; the event then sets the wait handle and the 3 s wait
        // passes at once.
        var core = new ControllerCore(ControllerCoreMode.full);
        var named = new ManualResetEventSlim();
        Action<ControllerCore, ControllerData> handler = (c, d) => named.Set();
        core.ControllerChanged += handler;
        Assert.Equal(LogErrorCodes.OK, core.Connect(device.Url));
        Assert.True(named.Wait(3000));
        // The handler is detached so later ControllerChanged events in the calling test do not
        // touch the wait handle.
        core.ControllerChanged -= handler;
        return core;
    }

    /// <summary>A stand-in whose product-number registers are empty, so the setup jobs must write them.</summary>
    static StandIn EmptyStandIn()
    {
        var device = new StandIn();
        foreach (int r in new[] { PRODNOMOTOR, PRODNOLINEARUNIT, PRODNOGEARBOX, PRODNOTEMPSENSOR, PRODNOLIMITSWITCH }) device[r] = 0;
        return device;
    }

    [Fact]
    public void ListsAndLookupsComeFromTheEmbeddedCatalogue()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);

        // Each list's first entry must be the sample product, so the test depends on the
        // catalogue's order as well as its content.
        Assert.Equal(Motor, core.GetMotorList()[0].ProductNumber);
        Assert.Equal(TempSensor, core.GetTempSensorList()[0].ProductNumber);
        Assert.Equal(LinearUnit, core.GetLinearUnitList()[0].ProductNumber);
        Assert.Equal(Gearbox, core.GetGearboxList()[0].ProductNumber);
        Assert.Equal(LimitSwitch, core.GetLimitSwitchList()[0].ProductNumber);
        Assert.Equal("Sample module - None", Assert.Single(core.GetModuleList()).Name);
        Assert.Equal("STND", Assert.Single(core.GetControllerList()).ArsType);

        Assert.Equal("Sample motor M1", core.GetMotorData(Motor).Name);
        // The sample temperature sensor's curve has ten points, indexes 0 to 9;
        // SetNewComponentsWriteTheCatalogueEntriesAndRaiseTheirEvents reads index 9 back from the
        // device.
        Assert.Equal(10, core.GetTempSensorData(TempSensor).TempCurve.Count);
        Assert.Equal(50, core.GetLinearUnitData(LinearUnit).FeedConstant);
        Assert.Equal(2, core.GetGearboxUnitData(Gearbox).GearReduction);
        Assert.True(core.GetLimitSwitchData(LimitSwitch).IsOpener);
        Assert.Equal("Sample module - None", core.GetModuleData(6001).Name);
        Assert.Equal("STND", core.GetControllerData(7001).ShortName);
    }

    [Fact]
    public void ProductXmlVersionIsTheCataloguesFileVersion()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);
        // The catalogue's file version is 1;
        // WriteMotorParametersToAngleEncoderStoresTheCatalogueMotor expects this same value in a
        // device register.
        Assert.Equal(1, core.GetProductXMLVersion());
    }

    [Fact]
    public void CustomMotorFileInTheWorkingDirectoryAddsItsEntry()
    {
        const string file = "CustomMotor.xml";
        // The file is written before the core is built, because the test expects the new core to
        // pick up the extra entry. The motor names the sample temp sensor through SensorName.
        File.WriteAllText(file, "<obraVelData><MotorList><MotorData><ProductNumber>9001</ProductNumber><Name>Customer motor</Name>" +
            "<TorqueConstant>0.3</TorqueConstant><SensorName>Sample temp sensor T1</SensorName></MotorData></MotorList></obraVelData>");
        // The finally block deletes the file even if an assertion fails, so cores built later in
        // the same working directory do not see product 9001.
        try
        {
            using var core = new ControllerCore(ControllerCoreMode.full);
            Assert.Contains(core.GetMotorList(), m => m.ProductNumber == 9001);
            Assert.Equal("Customer motor", core.GetMotorData(9001).Name);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void LanguagesSwitchByTwoLetterCodeAndFallBackToTheNeutralTexts()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);
        // The six languages must appear in this order.
        Assert.Equal(new[] { "de", "en", "fr", "es", "it", "pl" }, core.Languages.Select(l => l.Culture.TwoLetterISOLanguageName));
        // The language lives in the static TranslationEngine.Engine, shared by every core. Because
        // of that, the finally block resets it to English for the other tests.
        try
        {
            Assert.True(core.SetLanguage("de"));
            // The German unit text for speed is the same as the English one.
            Assert.Equal("mm/s", core.GetComObjectUnit(ComObjectType.SPEEDACTUAL));
            Assert.Equal("Furlongs", TranslationEngine.Engine.TranslateString("Unit_Furlongs"));   // no entry: the key's suffix
            Assert.Equal("Furlongs", TranslationEngine.Engine.TranslateString("Furlongs"));
            // An unknown language code returns false.
            Assert.False(core.SetLanguage("xx"));
        }
        finally { core.SetLanguage("en"); }
    }

    [Fact]
    public void ComObjectTextAndUnitCarryTheTranslatedUnit()
    {
        using var device = new StandIn();
        using var core = Connect(device);
        // The raw register value 5000 must show as "0.5 ms", so the text applies a scale factor as
        // well as the unit.
        device[45] = 5000; // CURRENTTIME, raw

        Assert.EndsWith(" mm", core.GetComObjectText(ComObjectType.POSACTUAL));
        Assert.EndsWith(" mm/s", core.GetComObjectText(ComObjectType.SPEEDACTUAL));
        Assert.Equal("0.5 ms", core.GetComObjectText(ComObjectType.CURRENTTIME));
        Assert.Equal("mm", core.GetComObjectUnit(ComObjectType.POSACTUAL));
        Assert.Equal("mm/s", core.GetComObjectUnit(ComObjectType.SPEEDACTUAL));
        Assert.Equal("ms", core.GetComObjectUnit(ComObjectType.CURRENTTIME));
    }

    [Fact]
    public async Task ConnectNamesTheCurrentComponentsFromTheProductNumbers()
    {
        using var device = new StandIn();
        using var core = Connect(device);

        Assert.Equal("Sample motor M1", core.GetCurrentMotorData().Name);
        Assert.Equal("Sample linear unit L1", core.GetCurrentLMUData().Name);
        Assert.Equal("Sample gearbox G1 2:1", core.GetCurrentGearboxData().Name);
        Assert.Equal("Sample temp sensor T1", core.GetCurrentTempSensorData().Name);
        Assert.Equal("Sample limit switch S1", core.GetCurrentLimitSwitchData().Name);
        Assert.Equal("Sample controller STND", core.GetCurrentControllerData().Name);
        Assert.Contains(core.GetCurrentModuleData(), m => m.Slot == ModuleSlot.FSM && m.Name == "Sample module - None");
        Assert.Equal(3, (await core.GetCurrentModuleDataAsync()).Count);
    }

    [Fact]
    public void SetNewComponentsWriteTheCatalogueEntriesAndRaiseTheirEvents()
    {
        using var device = EmptyStandIn();
        using var core = Connect(device);
        var changed = new List<string>();
        core.GearboxChanged += (c, d) => changed.Add(d?.Name);
        core.LMUChanged += (c, d) => changed.Add(d?.Name);
        core.MotorChanged += (c, d) => changed.Add(d?.Name);
        core.TempSensorChanged += (c, d) => changed.Add(d?.Name);
        core.LimitSwitchChanged += (c, d) => changed.Add(d?.Name);

        // No SetNewTempSensor call is made. The temp sensor's product number and curve below must
        // therefore be written as a result of setting the motor.
        Assert.Equal(LogErrorCodes.OK, core.SetNewGearbox(Gearbox));
        Assert.Equal(LogErrorCodes.OK, core.SetNewLinearMotionUnit(LinearUnit));
        Assert.Equal(LogErrorCodes.OK, core.SetNewMotor(Motor, SuppressReset: true));
        Assert.Equal(LogErrorCodes.OK, core.SetNewLimitSwitch(LimitSwitch));

        // The expected array lists the registers in a different order from the calls above. Each
        // value is compared with the register of its own component.
        Assert.Equal(new[] { Motor, LinearUnit, Gearbox, TempSensor, LimitSwitch },
            new[] { device[PRODNOMOTOR], device[PRODNOLINEARUNIT], device[PRODNOGEARBOX], device[PRODNOTEMPSENSOR], device[PRODNOLIMITSWITCH] });
        // Pole pairs come from the catalogue motor entry and are written along with its product
        // number.
        Assert.Equal(4, device[436]); // POLEPAIRS
        // Entry 9 is the last of the sensor's ten curve points. It is read back through the curve
        // pointer object and must equal 1300.
        Assert.Equal(1300, core.GetComObjectValue<double>(ComObjectType.TEMPCURVEPOINTER, 9, ComObjectType.TEMPCURVEENTRY_R));
        // xUnit's Subset checks that the second set is contained in the first. All five names must
        // therefore have been raised; extra entries, such as null names, are allowed.
        Assert.Subset(changed.ToHashSet(), new HashSet<string> { "Sample gearbox G1 2:1", "Sample linear unit L1", "Sample motor M1", "Sample temp sensor T1", "Sample limit switch S1" });
        Assert.Equal("Sample motor M1", core.GetCurrentMotorData().Name);
    }

    [Fact]
    public async Task SetBasicComponentSetupWritesAllComponents()
    {
        using var device = EmptyStandIn();
        using var core = Connect(device);

        // One async call writes all five components. It takes gearbox, linear unit, motor, temp
        // sensor and limit switch, in that order.
        Assert.Equal(LogErrorCodes.OK, await core.SetBasicComponentSetupAsync(Gearbox, LinearUnit, Motor, TempSensor, LimitSwitch));

        Assert.Equal(new[] { Motor, LinearUnit, Gearbox, TempSensor, LimitSwitch },
            new[] { device[PRODNOMOTOR], device[PRODNOLINEARUNIT], device[PRODNOGEARBOX], device[PRODNOTEMPSENSOR], device[PRODNOLIMITSWITCH] });
        Assert.Equal("Sample linear unit L1", core.GetCurrentLMUData().Name);
    }

    [Fact]
    public void UnknownProductNumberGivesNullAndTheSetupErrors()
    {
        using var device = new StandIn();
        using var core = Connect(device);
        // A plain counter is enough because the test only reads it after the calls have returned.
        var nulls = 0;
        core.GearboxChanged += (c, d) => { if (d == null) nulls++; };
        core.LMUChanged += (c, d) => { if (d == null) nulls++; };
        core.MotorChanged += (c, d) => { if (d == null) nulls++; };
        core.LimitSwitchChanged += (c, d) => { if (d == null) nulls++; };

        // Lookups of an unknown product number return null rather than throwing.
        Assert.Null(core.GetMotorData(Unknown));
        Assert.Null(core.GetLinearUnitData(Unknown));
        // Each SetNew call with an unknown number returns NoWrite_UnknownError and raises its
        // change event with null data.
        Assert.Equal(LogErrorCodes.NoWrite_UnknownError, core.SetNewGearbox(Unknown));
        Assert.Equal(LogErrorCodes.NoWrite_UnknownError, core.SetNewLinearMotionUnit(Unknown));
        Assert.Equal(LogErrorCodes.NoWrite_UnknownError, core.SetNewMotor(Unknown));
        Assert.Equal(LogErrorCodes.NoWrite_UnknownError, core.SetNewLimitSwitch(Unknown));
        // The angle-encoder job reports its own error code for a motor that is not in the
        // catalogue.
        Assert.Equal(LogErrorCodes.MotorParameters_MotorNotFound, core.WriteMotorParametersToAngleEncoder(Unknown));
        // The four handlers together must see exactly four null payloads, as many as the SetNew
        // calls above.
        Assert.Equal(4, nulls);
        Assert.Equal(Motor, device[PRODNOMOTOR]);
        // The setup stops at the unknown gearbox: nothing is applied or saved
        Assert.Equal(LogErrorCodes.NoWrite_UnknownError, core.SetBasicComponentSetup(Unknown, LinearUnit, Motor, TempSensor, LimitSwitch, SuppressReset: true));
        // FSMCONTROL stays 0 here. ApplySafetyModule sets it to 1 in
        // BusSafetyAndFeedConstantJobsWriteTheirRegisters, so an unknown first component stops the
        // setup before that point.
        Assert.Equal(0, device[1872]); // FSMCONTROL
    }

    [Fact]
    public void BusSafetyAndFeedConstantJobsWriteTheirRegisters()
    {
        using var device = new StandIn();
        using var core = Connect(device);
        // Both bus registers start non-zero so that the deactivation job has something to change.
        device[885] = 3; device[853] = 1; // PROFICOMM, CANOPENCOMM

        Assert.Equal(LogErrorCodes.OK, core.ApplySafetyModule(SuppressReset: true));
        Assert.Equal(LogErrorCodes.OK, core.DeactivateAllBusSystems());
        Assert.Equal(LogErrorCodes.OK, core.SetClearanceSelector(ReglerFreigabeSelector.regler_Controlword));
        Assert.Equal(LogErrorCodes.OK, core.SetCANFeedConstant(12.5));
        Assert.Equal(LogErrorCodes.OK, core.SetProfibusFeedConstant(12.5));

        Assert.Equal(1, device[1872]); // FSMCONTROL
        Assert.Equal((2, 0), (device[885], device[853]));
        Assert.Equal(1, device[788]); // REGLERFREIGABESELECTOR
        // Only the ratio is checked. Any numerator/divisor pair equal to 12.5, such as 25/2 or
        // 125/10, passes.
        Assert.Equal(12.5, (double)device[24722, 1] / device[24722, 2]); // CAN feed constant numerator/divisor
        Assert.Equal(12.5, (double)device[87, 4] / device[88, 4]); // Profibus feed constant numerator/divisor
    }

    [Fact]
    public async Task PrepareMotorParameterToAngleEncoderSetsUpTheEncoderInterface()
    {
        using var device = new StandIn();
        using var core = Connect(device);

        Assert.Equal(LogErrorCodes.OK, await core.PrepareMotorParameterToAngleEncoderAsync());

        Assert.Equal(6, device[440]); // RESOLVER_ENABLING
        // Preparing the encoder interface clears the linear-unit and limit-switch product numbers
        // that were set at connect.
        Assert.Equal((0, 0), (device[PRODNOLINEARUNIT], device[PRODNOLIMITSWITCH]));
    }

    [Fact]
    public void WriteMotorParametersToAngleEncoderStoresTheCatalogueMotor()
    {
        using var device = new StandIn();
        using var core = Connect(device);

        // The return code is not checked; only the registers and the motor current read back
        // afterwards are.
        core.WriteMotorParametersToAngleEncoder(Motor);

        Assert.Equal(Motor, device[538]); // MOTOR_INFO_1
        Assert.Equal(core.GetProductXMLVersion(), device[539]); // MOTOR_INFO_2
        // The maximum current must come back as 6.0, with one decimal place of precision.
        Assert.Equal(6.0, core.GetComObjectValue<double>(ComObjectType.MOTORMAXCURRENT), 1);
    }
}
