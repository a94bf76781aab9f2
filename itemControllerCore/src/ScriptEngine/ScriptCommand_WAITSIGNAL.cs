using System;
using item.Logger;

namespace item.ControllerCore.ScriptEngine
{
    /// <summary>
    /// Waits until the numbered signal is set by SendScriptSignal, or until the optional timeout
    /// runs out.
    /// </summary>
    class ScriptCommand_WAITSIGNAL : ScriptCommand
    {
        public int SignalID;
        public double HowLongMS;

        public ScriptCommand_WAITSIGNAL() : base(ScriptCommandType.WAITSIGNAL)
        {

        }

        public override string ToString()
        {
            return "WAITSIGNAL " + SignalID.ToString() + (HowLongMS > 0 ? " " + HowLongMS.ToString() + " MS" : "");
        }

        public override string Parse(string line)
        {
            SignalID = 0;
            HowLongMS = 0;
            // Splits into at most three parts, so the third part keeps any spaces between the
            // number and its unit.
            string[] parts = line.Split(new char[] { ' ' }, 3);
            if (parts.Length < 2)
                return line + " -> Error: Command missing arguments";

            if (!Int32.TryParse(parts[1], out SignalID))
                return line + " -> Error: Parsing SignalID failed";

            if (parts.Length > 2)
            {
                var unit = ScriptParser.ReadValueWithUnit(parts[2]);
                if (Double.IsNaN(unit.Key))
                    return line + " -> Error: Parsing HowLongMS failed";

                HowLongMS = unit.Key;

                // A unit of MS or none leaves the value as milliseconds. Any other unit is also
                // taken as milliseconds.
                if(!String.IsNullOrWhiteSpace(unit.Value))
                {
                    switch(unit.Value)
                    {
                        case "SEC":
                            // Example: "2 SEC" gives 2000 ms.
                            HowLongMS *= 1000;                            
                            break;

                        case "MIN":
                            // Example: "1.5 MIN" gives 90000 ms.
                            HowLongMS *= 1000 * 60;
                            break;
                    }
                }
            }
                       

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // A timeout of zero or less makes the loop wait with no limit, until StopScript clears
            // ScriptRunning. It spins without sleeping, so it keeps one core busy while it waits.
            while(ScriptEngine.ScriptRunning && (HowLongMS <= 0 || (DateTime.UtcNow - CommandStarted).TotalMilliseconds < HowLongMS))
            {                
                // Taking the signal clears it in one step, so each SIGNAL frees only one
                // WAITSIGNAL, and a StopScript that clears Signals meanwhile can't break the read.
                if(ScriptEngine.Signals.TryUpdate(SignalID, false, true))
                {
                    IsRunning = false;
                    return LogErrorCodes.OK;
                }
            }
            IsRunning = false;            
            return LogErrorCodes.CommandTimeout;
        }
    }
}
