using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>Project files (.iMD version 2, .iMS version 1): save from one stand-in, load into fresh ones.</summary>
public class ProjectFileTests
{
    const int SPEEDCONTROLBITS = 96, POSITIONENDH = 1428, POSITIONSPEED = 1430;
    // PRODNOMOTOR, -LINEARUNIT, -GEARBOX, -TEMPSENSOR (follows the motor), -LIMITSWITCH
    static readonly int[] ProductNumbers = { 1504, 1505, 1506, 1507, 1514 };


    /// <summary>Loads the file with one part switched on into a stand-in without these product numbers.</summary>
    static async Task<StandIn> LoadPart(string file, int[] productNumbers, bool productInfo, bool controllerSettings, bool positions)
    {
        var device = new StandIn();
        foreach (int nr in productNumbers)
        {
            device[nr] = 0;
            device.Device.FactoryValues.Remove((nr, 0, 0));
        }
        using var core = device.Connect();
        Assert.Equal(LogErrorCodes.OK, await core.LoadiMSiMDFileAsync(file, productInfo, controllerSettings, positions));
        return device;
    }

    [Theory]
    [InlineData(2, "iMD")]
    [InlineData(1, "iMS")]
    public async Task SavedFileLoadsIntoAFreshController(int version, string extension)
    {
        string file = Path.Combine(Path.GetTempPath(), $"project-{Guid.NewGuid():N}.{extension}");
        using var source = new StandIn();
        source[SPEEDCONTROLBITS] = 5;
        using (var core = source.Connect())
        {
            Assert.Equal(LogErrorCodes.OK, core.WritePositionData(5, new PositionInfo { Index = 5, Endpos = 100, Speed = 50, Accel = 500, Decel = 500 }));
            Assert.Equal(LogErrorCodes.OK, await core.SaveiMSiMDFileAsync(file, version));
        }

        // The three parts load in parallel, each into its own stand-in. Version 1 has no limit
        // switch: the controller keeps its own.
        int[] inFile = version == 1 ? ProductNumbers[..4] : ProductNumbers;
        var loads = new[] { LoadPart(file, inFile, true, false, false), LoadPart(file, inFile, false, true, false), LoadPart(file, inFile, false, false, true) };
        var devices = await Task.WhenAll(loads);
        File.Delete(file);
        using var product = devices[0];
        using var settings = devices[1];
        using var positions = devices[2];

        foreach (int nr in ProductNumbers)
        {
            Assert.NotEqual(0, source[nr]);
            Assert.Equal(source[nr], product[nr]);
        }
        foreach (int nr in inFile)
        {
            Assert.Equal(0, settings[nr]);
            Assert.Equal(0, positions[nr]);
        }
        Assert.Equal(5, settings[SPEEDCONTROLBITS]);
        Assert.Equal(0, product[SPEEDCONTROLBITS]);
        Assert.Equal(0, positions[SPEEDCONTROLBITS]);
        foreach (int reg in new[] { POSITIONENDH, POSITIONSPEED })
        {
            Assert.NotEqual(0, source.Device[reg, 0, 5]);
            Assert.Equal(source.Device[reg, 0, 5], positions.Device[reg, 0, 5]);
            Assert.Equal(0, product.Device[reg, 0, 5]);
            Assert.Equal(0, settings.Device[reg, 0, 5]);
        }
    }

    [Fact]
    public void ImportThatFailsMidwayIsReported()
    {
        // Version 1 without a feed constant: the feed constant 0 cannot be applied
        string file = Path.Combine(Path.GetTempPath(), $"project-{Guid.NewGuid():N}.iMS");
        File.WriteAllText(file, "<item_C_Series><Version>1</Version><iMS><ApplicationParameters><prodno_motor>1001</prodno_motor></ApplicationParameters></iMS></item_C_Series>");
        using var device = new StandIn();
        using var core = device.Connect();

        Assert.Equal(LogErrorCodes.NoWrite_UnknownError, core.LoadiMSiMDFile(file));
        File.Delete(file);
    }

    [Fact]
    public void DocumentThatDoesNotFitIsBadFormat()
    {
        // No FileVersion: logged and read as version 2, where a product number must be a number
        string file = Path.Combine(Path.GetTempPath(), $"project-{Guid.NewGuid():N}.iMD");
        File.WriteAllText(file, "<iMDFile><Shared><ApplicationParameters><ProductNumber_Motor>motor</ProductNumber_Motor></ApplicationParameters></Shared></iMDFile>");
        using var core = new ControllerCore(ControllerCoreMode.full);
        var warnings = new List<string>();
        core.LogMessage += (c, e) => { if (e.EventType == item.Logger.LogType.Warn) warnings.Add(e.Message); };

        Assert.Equal(LogErrorCodes.IMD_IMS_Read_BadFormat, core.LoadiMSiMDFile(file));
        File.Delete(file);
        Assert.Contains(warnings, m => m.Contains("Version not detected"));
    }
}
