/*
 * Scripts go to ControllerCore.LoadScript as CRLF-joined text, and the tests check the returned
 * map of per-line errors, the numbered listing from GetScript, and runs against a StandIn whose
 * registers show what each command did. Runs are driven by StartScript, SendScriptSignal and
 * StopScript and observed through the ScriptSignal and LogScriptOutput events, whose handlers
 * record into collections the test reads afterwards. Listing and error numbers count script lines
 * from zero, labels included.
 */
using item.ControllerCore;
using item.ControllerCore.ScriptEngine;
using item.Logger;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>Script engine: load, start (against the device stand-in), stop, signals.</summary>
public class ScriptTests
{
    // Stand-in registers: status word 15/1, actual position, digital output functions, digital inputs, clear errors
    const int STATUS = 15, POSACTUAL = 427, DOUTFUNCTIONS = 1092, DIGITALINPUTS = 1100, CLEARERRORS = 594;
    const int OneRevolution = 65536;   // POSACTUAL of 100 mm

    /// <summary>
    /// Joins with the same CRLF separator that the listings below are split on.
    /// </summary>
    static string Script(params string[] lines) => string.Join("\r\n", lines);

    /// <summary>
    /// A signal with key SIGNAL and the given value is what a WAITSIGNAL with that number waits
    /// for.
    /// </summary>
    static ScriptSignal Signal(int id) => new ScriptSignal { Key = "SIGNAL", Value = id };

    [Fact]
    public void LoadValidScriptGivesNoErrorsAndGetScriptListsIt()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);

        var errors = core.LoadScript(Script("START:", "ENABLE ", "REF ", "MOVE 100 MM 50 MM/S 500 MM/S2 REPLACE", "PAUSE 500 MS",
            "WAITDIN 1 5 SEC", "SETWP 264 200 50 500 APPEND -1 -1 0", "MOVEWP 264", "SETDOUT 1 TRUE", "SIGNAL 12345678 1",
            "WARTE 2 10 SEKUNDEN", "RESET ", "DISABLE ", "GOTO START"));

        Assert.Empty(errors);
        // The listing wraps the commands in STARTSCRIPT and ENDSCRIPT, so command n sits at index
        // n+1; the START: label is command 0, which puts SETDOUT at 8.
        var listing = core.GetScript().Split("\r\n");
        Assert.Equal("STARTSCRIPT", listing[0]);
        Assert.Equal("8 SETDOUT 1 TRUE", listing[9]);
        // WARTE and SEKUNDEN load as WAITSIGNAL with the timeout converted to milliseconds: 10 s
        // becomes 10000 MS.
        Assert.Equal("10 WAITSIGNAL 2 10000 MS", listing[11]);
        // The GOTO target is listed with its colon.
        Assert.Equal("13 GOTO START:", listing[14]);
        Assert.Equal("ENDSCRIPT", listing[15]);
    }

    [Fact]
    public void LoadScriptReportsBadLines()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);

        // Error keys are zero-based line numbers, and exact equality pins that only these four
        // lines are reported; a MOVE without units, a lone REF, leading spaces, FOO BAR and GOTO
        // NOWHERE give no entry.
        var errors = core.LoadScript(Script("MOVE 100", "WAITDIN X", "SIGNAL 5", "PAUSE ABC", "REF", "SETDOUT X TRUE", "  MOVE 50", "FOO BAR", "GOTO NOWHERE"));

        Assert.Equal(new Dictionary<int, string>
        {
            [1] = "WAITDIN X -> Error: Parsing DIN failed",
            [2] = "SIGNAL 5 -> Error: Command missing arguments",
            [3] = "PAUSE ABC -> Error: Parsing Duration failed",
            [5] = "SETDOUT X TRUE -> Error: Parsing DOUT failed",
        }, errors);
    }

    [Fact]
    public void MoveAndWaypointKeepTheirDefaultsForMissingNumbers()
    {
        using var core = new ControllerCore(ControllerCoreMode.full);

        // Missing speed and acceleration default to 100 MM/S and 3000 MM/S2, a MOVE without
        // REPLACE appends, SETWP fills S1 and S2 with -1 and EndSpeed with 0, and MM may also
        // follow APPEND.
        Assert.Empty(core.LoadScript(Script("MOVE 100 MM", "SETWP 264 200 MM APPEND", "SETWP 265 200 50 500 APPEND MM")));
        var listing = core.GetScript().Split("\r\n");
        Assert.Equal("0 MOVE 100 MM 100 MM/S 3000 MM/S2 PosAppend", listing[1]);
        Assert.Equal("1 SETWP 264 200 MM 100 MM/S 3000 MM/S2 PosAppend S1: -1 S2: -1 EndSpeed: 0", listing[2]);
        Assert.Equal("2 SETWP 265 200 MM 50 MM/S 500 MM/S2 PosAppend S1: -1 S2: -1 EndSpeed: 0", listing[3]);
    }

    [Fact]
    public void StartScriptRunsTheCommandsOnTheController()
    {
        using var device = new StandIn();
        // Short move and referencing times let the run reach signal 2 well inside the five-second
        // wait.
        device.Device.MoveTime = device.Device.ReferencingTime = TimeSpan.FromMilliseconds(50);
        using var signal2 = new ManualResetEventSlim();
        using var completed = new ManualResetEventSlim();
        using var core = new ControllerCore(ControllerCoreMode.full);
        // The core is connected directly, without waiting for its Connected event.
        Assert.Equal(LogErrorCodes.OK, core.Connect(device.Url));

        // At each SIGNAL: id, source, status word, position, digital outputs
        var atSignal = new List<(object Id, uint Source, int Status, int Pos, int Dout)>();
        var log = new List<string>();
        core.ScriptSignal += (c, e) =>
        {
            // Registers are sampled inside the handler, so each entry shows the state at the
            // moment that SIGNAL ran.
            atSignal.Add((e.Value, e.Source, device[STATUS, 1], device[POSACTUAL], device[DOUTFUNCTIONS]));
            if ((int)e.Value == 2) signal2.Set();
        };
        core.LogScriptOutput += (c, e) => { lock (log) log.Add(e.Message); if (e.Message == "COMPLETED") completed.Set(); };

        // Command 5 is the first SIGNAL and 13 the second; GOTO SKIP jumps over SETDOUT 2, and
        // command 16 waits 50 ms for din 1, which stays off.
        Assert.Empty(core.LoadScript(Script("ENABLE", "REF", "PAUSE 100 MS", "MOVE 100 MM 50 MM/S 500 MM/S2 REPLACE", "PAUSE 100 MS", "SIGNAL 777 1",
            "SETWP 264 200 50 500 APPEND -1 -1 0", "MOVEWP 264", "PAUSE 100 MS", "GOTO SKIP", "SETDOUT 2 TRUE", "SKIP:", "SETDOUT 1 TRUE",
            "SIGNAL 777 2", "WAITSIGNAL 3", "WAITDIN 2", "WAITDIN 1 50 MS", "DISABLE", "RESET")));
        // StopScript in finally ends the run even when an assertion inside fails.
        try
        {
            Assert.True(core.StartScript());
            Assert.True(signal2.Wait(5000));
            Assert.False(completed.Wait(200));                  // waits for signal 3
            core.SendScriptSignal(Signal(3));
            Assert.False(completed.Wait(200));                  // waits for din 2
            // Bit 3 is din 2 (din n sits at bit n+1), which releases WAITDIN 2; WAITDIN 1 then
            // times out, is logged, and the script goes on to COMPLETED.
            device[DIGITALINPUTS] |= 1 << 3;
            Assert.True(completed.Wait(3000));
        }
        finally { core.StopScript(); }

        var powerRef = (int)(StatusWord.EndstufeAktiv | StatusWord.Reglerfreigabe | StatusWord.ReferenceIsValid);
        // The signal id is the last number of the SIGNAL line.
        Assert.Equal((1, 12345u), (atSignal[0].Id, atSignal[0].Source));
        Assert.Equal(powerRef, atSignal[0].Status & powerRef);          // ENABLE, REF
        Assert.Equal(OneRevolution, atSignal[0].Pos);                   // MOVE 100 mm
        Assert.Equal(2 * OneRevolution, atSignal[1].Pos);               // SETWP, MOVEWP 200 mm
        Assert.Equal(12 << 8, atSignal[1].Dout);                        // A1 on; A2 skipped by GOTO
        Assert.Equal(0, device[STATUS, 1] & (int)StatusWord.EndstufeAktiv);  // DISABLE
        Assert.NotEqual(0, device[CLEARERRORS]);                        // RESET
        lock (log)
            Assert.Equal(new[] { "Script Error Line 16: 'WAITDIN 1 50 MS' returned: CommandTimeout", "COMPLETED" }, log);
    }

    [Fact]
    public void StopScriptEndsAScriptWaitingForASignal()
    {
        using var device = new StandIn();
        using var core = new ControllerCore(ControllerCoreMode.full);
        // StartScript returns false while no script has been loaded.
        Assert.False(core.StartScript());   // nothing loaded yet
        Assert.Equal(LogErrorCodes.OK, core.Connect(device.Url));
        var log = new List<string>();
        core.LogScriptOutput += (c, e) => { lock (log) log.Add(e.Message); };

        // The second WAITSIGNAL sees its signal taken (false) while the stop clears the signals
        for (int round = 0; round < 10; round++)
        {
            // Each round stops the script during or right after its first wait.
            core.LoadScript(Script("WAITSIGNAL 1", "WAITSIGNAL 1", "SETDOUT 0 TRUE"));
            Assert.True(core.StartScript());
            core.SendScriptSignal(Signal(1));
            Thread.Sleep(20);
            core.StopScript();
        }

        // A signal after the last stop must not wake a stopped script: output 0 stays off and no
        // run completes.
        core.SendScriptSignal(Signal(1));
        Thread.Sleep(100);
        Assert.Equal(0, device[DOUTFUNCTIONS]);      // SETDOUT never ran
        lock (log) Assert.DoesNotContain("COMPLETED", log);
    }

    [Fact]
    public void AScriptSignalHandlerStopsItsOwnScript()
    {
        using var device = new StandIn();
        using var stopped = new ManualResetEventSlim();
        using var core = new ControllerCore(ControllerCoreMode.full);
        Assert.Equal(LogErrorCodes.OK, core.Connect(device.Url));
        // The handler stops the script from inside its own ScriptSignal event; the wait shows the
        // stop returns rather than blocking, and the SETDOUT after the signal never runs.
        core.ScriptSignal += (c, e) => { c.StopScript(); stopped.Set(); };
        core.LoadScript(Script("SIGNAL 777 1", "SETDOUT 0 TRUE"));

        Assert.True(core.StartScript());
        Assert.True(stopped.Wait(2000));
        Thread.Sleep(100);
        Assert.Equal(0, device[DOUTFUNCTIONS]);      // SETDOUT never ran

        // A new script loaded after that stop starts and runs normally.
        core.LoadScript(Script("SETDOUT 0 TRUE"));
        Assert.True(core.StartScript());
        Assert.True(SpinWait.SpinUntil(() => device[DOUTFUNCTIONS] != 0, 2000));
        core.StopScript();
    }
}
