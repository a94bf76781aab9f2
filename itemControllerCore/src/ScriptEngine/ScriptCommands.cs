/*
 * Turns one line of script text into a command object and runs it against the script engine.
 * ParseScriptCommand uppercases the line, treats a single word ending in a colon as a jump label,
 * and otherwise maps the first word to a ScriptCommandType and builds the matching subclass. Each
 * subclass's Parse fills its fields from the line and returns an error text or null, and only
 * after that does the factory attach the engine. Execute then passes those fields to one engine
 * call or waits in a polling loop; every subclass except TAG marks IsRunning and CommandStarted
 * while it runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;

namespace item.ControllerCore.ScriptEngine
{
    /// <summary>
    /// Base of every script command. A command is built and parsed once from its text and run later
    /// through Execute; subclasses differ only in the fields Parse fills and the engine call
    /// Execute makes.
    /// </summary>
    abstract class ScriptCommand
    {
        /// <summary>
        /// Set by each subclass constructor to the type that subclass handles.
        /// </summary>
        public ScriptCommandType Command;
        /// <summary>
        /// UTC time taken at the start of Execute; PAUSE and WAITDIN measure their elapsed time
        /// against it.
        /// </summary>
        public DateTime CommandStarted;
        /// <summary>
        /// True only while Execute is in progress; TAG never sets it.
        /// </summary>
        public bool IsRunning;
        /// <summary>
        /// Assigned by ParseScriptCommand after Parse has returned, so Parse must not use it, while
        /// Execute relies on it being set.
        /// </summary>
        public ScriptEngine ScriptEngine;

        public abstract string Parse(string line);  // Parse Line to set Parameters, parsing must not take effect on real device!
        public abstract LogErrorCodes Execute(); // Execute the stuff, return OK (Execution in progress) or <ERROR> (failure)


        public ScriptCommand(ScriptCommandType _Command)
        {
            Command = _Command;
        }


        /// <summary>
        /// Builds the command for one script line. Returns null for a blank line, and also null
        /// with LineError left null when the translated first word matches no ScriptCommandType
        /// name. Otherwise returns the command with LineError holding the Parse error text or null.
        /// </summary>
        public static ScriptCommand ParseScriptCommand(ScriptEngine engine, string line, out string LineError)
        {
            ScriptCommand command = null;

            LineError = null;

            // A blank line returns null here with no LineError.
            if (string.IsNullOrWhiteSpace(line)) return null;

            // All parsing below, including mode words, truthy words and label names, compares
            // against uppercase text, so script input is case-insensitive.
            line = line.ToUpper();

            // A label is one word ending in a colon, e.g. "start:" becomes "START:", the same form
            // GOTO normalises its target to.
            if (!line.Contains(" ") && line.EndsWith(":"))
            {
                command = new ScriptCommand_TAG();
                if (command != null)
                {
                    LineError = command.Parse(line);
                    command.ScriptEngine = engine;
                }
                return command;
            }



            // rip off possible unit or value; a single word such as "REF" is the command itself
            string cmd = ScriptParser.Translate(line.Split(' ')[0]);
            // Names are searched so the matching value can be fetched at the same position i from
            // GetValues; both arrays are ordered the same way, by underlying value.
            string[] names = Enum.GetNames(typeof(ScriptCommandType));

            int i = 0;
            foreach (string name in names)
            {
                if (cmd == name)
                {
                    ScriptCommandType command_type = (ScriptCommandType)Enum.GetValues(typeof(ScriptCommandType)).GetValue(i);

                    // Any enum member without a case here leaves command null, so such a line is
                    // treated like an unknown word.
                    switch (command_type)
                    {
                        case ScriptCommandType.MOVE:
                            command = new ScriptCommand_MOVE();
                            break;
                        case ScriptCommandType.WAITSIGNAL:
                            command = new ScriptCommand_WAITSIGNAL();
                            break;
                        case ScriptCommandType.PAUSE:
                            command = new ScriptCommand_PAUSE();
                            break;
                        case ScriptCommandType.SIGNAL:
                            command = new ScriptCommand_SIGNAL();
                            break;
                        case ScriptCommandType.GOTO:
                            command = new ScriptCommand_GOTO();
                            break;
                        case ScriptCommandType.TAG:
                            command = new ScriptCommand_TAG();
                            break;
                        case ScriptCommandType.ENABLE:
                            command = new ScriptCommand_ENABLE();
                            break;
                        case ScriptCommandType.DISABLE:
                            command = new ScriptCommand_DISABLE();
                            break;
                        case ScriptCommandType.RESET:
                            command = new ScriptCommand_RESET();
                            break;
                        case ScriptCommandType.REF:
                            command = new ScriptCommand_REF();
                            break;
                        case ScriptCommandType.WAITDIN:
                            command = new ScriptCommand_WAITDIN();
                            break;
                        case ScriptCommandType.SETWP:
                            command = new ScriptCommand_SETWP();
                            break;
                        case ScriptCommandType.MOVEWP:
                            command = new ScriptCommand_MOVEWP();
                            break;
                        case ScriptCommandType.SETDOUT:
                            command = new ScriptCommand_SETDOUT();
                            break;
                    }

                    // Stops at the first match; enum names are unique, so no later name could
                    // match.
                    break;
                }

                i++;
            }

            if (command != null)
            {
                LineError = command.Parse(line);
                command.ScriptEngine = engine;
            }
            return command;
        }
    }


    /// <summary>
    /// Takes no arguments; Parse ignores anything after the keyword and Execute returns whatever
    /// DisableController reports. ENABLE, REF and RESET below follow the same pattern with their
    /// own engine call.
    /// </summary>
    class ScriptCommand_DISABLE : ScriptCommand
    {
        public ScriptCommand_DISABLE() : base(ScriptCommandType.DISABLE)
        {
        }

        public override string ToString()
        {
            return "DISABLE";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            LogErrorCodes res = ScriptEngine.DisableController();

            IsRunning = false;
            return res;
        }
    }

    class ScriptCommand_ENABLE : ScriptCommand
    {
        public ScriptCommand_ENABLE() : base(ScriptCommandType.ENABLE)
        {
        }

        public override string ToString()
        {
            return "ENABLE";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            LogErrorCodes res = ScriptEngine.EnableController();

            IsRunning = false;
            return res;
        }
    }

    /// <summary>
    /// Jumps to a label. Parse only records the label text in Tag, while Execute uses TagIndex, so
    /// TagIndex must be filled in before Execute runs.
    /// </summary>
    class ScriptCommand_GOTO : ScriptCommand
    {
        /// <summary>
        /// Label name in the same form as a TAG line: uppercase with a trailing colon.
        /// </summary>
        public string Tag;

        public int TagIndex;


        public ScriptCommand_GOTO() : base(ScriptCommandType.GOTO)
        {
        }

        public override string ToString()
        {
            return "GOTO " + Tag;
        }

        public override string Parse(string line)
        {
            string[] vals = line.Split(' '); // split command stirng
            if (vals.Length < 2)                            // at least 2 parts must be given
                return line + " -> Error: Command missing arguments";


            Tag = vals[1];
            // Adds the colon so "GOTO START" and "GOTO START:" both give "START:", equal to the
            // TagName of the line "START:". Words after the label are ignored.
            if (!Tag.EndsWith(":"))
                Tag += ":";

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // Always returns OK; moving to the target line is left to GotoLine.
            ScriptEngine.GotoLine(TagIndex);

            IsRunning = false;
            return LogErrorCodes.OK;
        }


    }

    /// <summary>
    /// Move to Position with Speed, Accel and Mode, passed to the engine as a MoveToPosition
    /// movement; ToString shows the units as MM, MM/S and MM/S2.
    /// </summary>
    class ScriptCommand_MOVE : ScriptCommand
    {
        public double Position;
        public double Speed;
        public double Accel;
        public PositioningMode Mode;


        public ScriptCommand_MOVE() : base(ScriptCommandType.MOVE)
        {
        }

        public override string ToString()
        {
            // Numbers are printed without decimals, e.g. Position 12.6 prints as "13".
            return "MOVE " + Position.ToString("0.") + " MM " + Speed.ToString("0.") + " MM/S " + Accel.ToString("0.") + " MM/S2 " + Mode.ToString();
        }

        public override string Parse(string line) //MOVE 500 MM 2000 MM/S 20000 MM/S2 REPLACE
        {
            // Defaults survive when no number is found for them, so "MOVE 500 MM" keeps Speed 100.
            Position = 0.0;
            Speed = 100.0;
            Accel = 3000.0;
            Mode = PositioningMode.PosAppend;

            // Splits on single spaces, so two spaces in a row give an empty token, which the scans
            // below skip like any other non-number.
            string[] vals = line.Split(' '); // split command stirng

            if (vals.Length < 2)                            // at least 2 parts must be given
                return line + " -> Error: Command missing arguments";

            // The second token is always the position; a failed parse leaves Position at 0. Commas
            // become points so "12,5" reads as 12.5 under the invariant culture.
            double.TryParse(vals[1].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out Position);  // Postion double to parse, ignore point

            // Each scan starts where the previous one stopped and skips tokens until one fits, so
            // unit words are stepped over. Example "MOVE 500 MM 2000 MM/S 20000 MM/S2 REPLACE":
            // speed skips MM and takes 2000, accel skips MM/S and takes 20000, mode skips MM/S2
            // and matches REPLACE.
            int consumed = 2;
            while (vals.Length > consumed)  // parse following parameters
            {
                if (double.TryParse(vals[consumed].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double speed))
                {
                    Speed = speed;
                    consumed++;
                    break;
                }
                consumed++;
            }


            while (vals.Length > consumed)  // parse following parameters
            {
                if (double.TryParse(vals[consumed].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double accel))
                {
                    Accel = accel;
                    consumed++;
                    break;
                }
                consumed++;
            }


            // Mode words match by substring or by their first letter alone; IGNORE is tested
            // first. If no token matches, Mode keeps PosAppend.
            while (vals.Length > consumed)  // parse following parameters
            {
                if (vals[consumed].Contains("IGNORE") || vals[consumed] == "I")
                {
                    Mode = PositioningMode.PosIgnore;
                    consumed++;
                    break;
                }
                else if (vals[consumed].Contains("REPLACE") || vals[consumed] == "R")
                {
                    Mode = PositioningMode.PosReplace;
                    consumed++;
                    break;
                }
                else if (vals[consumed].Contains("APPEND") || vals[consumed] == "A")
                {
                    Mode = PositioningMode.PosAppend;
                    consumed++;
                    break;
                }

                consumed++;
            }


            return null;
        }

        /// <summary>
        /// Returns the engine's result directly; IsRunning is true only for the duration of the
        /// call.
        /// </summary>
        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;
            
            LogErrorCodes res = ScriptEngine.SendMovementCommandToController(MovementMode.MoveToPosition, Position, Speed, Accel, Mode);

            IsRunning = false;
            return res;
        }
    }

    /// <summary>
    /// Moves to the waypoint with index WPIndex.
    /// </summary>
    class ScriptCommand_MOVEWP : ScriptCommand
    {
        public int WPIndex;

        public ScriptCommand_MOVEWP() : base(ScriptCommandType.MOVEWP)
        {
        }

        public override string ToString()
        {
            return "MOVEWP " + WPIndex.ToString();
        }

        public override string Parse(string line) //MOVEWP WPIndex
        {
            string[] vals = line.Split(' '); // split command stirng

            if (vals.Length < 2)                            // at least 2 parts must be given
                return line + " -> Error: Command missing arguments";

            // A non-numeric index leaves WPIndex at 0 and Parse still returns null.
            int.TryParse(vals[1], NumberStyles.Number, CultureInfo.InvariantCulture, out WPIndex);  // waypoint index to parse
            
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // The waypoint index travels in the position argument; speed, acceleration and mode
            // are passed as 0, 0 and PosAppend.
            LogErrorCodes res = ScriptEngine.SendMovementCommandToController(MovementMode.MoveToWaypoint, WPIndex, 0.0, 0.0, PositioningMode.PosAppend);

            IsRunning = false;
            return res;
        }
    }

    /// <summary>
    /// Waits for a time given in milliseconds, seconds or minutes.
    /// </summary>
    class ScriptCommand_PAUSE : ScriptCommand
    {
        public double DurationMS;

        public ScriptCommand_PAUSE() : base(ScriptCommandType.PAUSE)
        {
        }

        public override string ToString()
        {
            return "PAUSE " + DurationMS.ToString() + " MS";
        }

        public override string Parse(string line) //PAUSE 250 MS
        {
            // 1000 ms is set first, so it remains only when Parse returns an error.
            DurationMS = 1000.0;
            // With a limit of 2, "PAUSE 250 MS" yields "PAUSE" and "250 MS", so ReadValueWithUnit
            // sees number and unit together.
            string[] vals = line.Split(new char[]{' '}, 2); // split command stirng, value can be 50ms etc so combined as well

            if (vals.Length < 2)                            // at least 2 parts must be given
                return line + " -> Error: Command missing arguments";

            KeyValuePair<double, string> valunit = ScriptParser.ReadValueWithUnit(vals[1]);

            if (Double.IsNaN(valunit.Key))
                return line + " -> Error: Parsing Duration failed";

            DurationMS = valunit.Key;

            // Only a unit read back as SEC or MIN scales the value; any other unit, MS included,
            // or none keeps it as milliseconds. E.g. "PAUSE 2 MIN" gives 2 × 60 × 1000 = 120000.
            if (!String.IsNullOrWhiteSpace(valunit.Value))
            {
                switch (valunit.Value)
                {
                    case "SEC":
                        DurationMS *= 1000.0;
                        break;

                    case "MIN":
                        DurationMS *= 60.0 * 1000.0;
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Spins on the calling thread until DurationMS has passed or StopScript clears ScriptRunning,
        /// then always returns OK.
        /// </summary>
        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            while (ScriptEngine.ScriptRunning && (DateTime.UtcNow - CommandStarted).TotalMilliseconds < DurationMS) ; //busy wait for the duration, no sleep here as we have no task time to give away yet!
          
            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

    class ScriptCommand_REF : ScriptCommand
    {
        public ScriptCommand_REF() : base(ScriptCommandType.REF)
        {
        }

        public override string ToString()
        {
            return "REF";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            LogErrorCodes res = ScriptEngine.StartReferencing();

            IsRunning = false;
            return res;
        }
    }

    class ScriptCommand_RESET : ScriptCommand
    {
        public ScriptCommand_RESET() : base(ScriptCommandType.RESET)
        {
        }

        public override string ToString()
        {
            return "RESET";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            LogErrorCodes res = ScriptEngine.ClearWarningsAndErrors();

            IsRunning = false;
            return res;
        }
    }

    /// <summary>
    /// Sets digital output DOUT on or off.
    /// </summary>
    class ScriptCommand_SETDOUT : ScriptCommand
    {
        public int DOUT;
        public bool Value;
        public ScriptCommand_SETDOUT() : base(ScriptCommandType.SETDOUT)
        {
        }
        public override string ToString()
        {
            return "SETDOUT " + DOUT.ToString() + " " + Value.ToString().ToUpper();
        }
        public override string Parse(string line)
        {
            DOUT = 0;
            Value = false;
            // Needs the keyword, the output number and a value, e.g. "SETDOUT 2 1".
            string[] vals = line.Split(' '); // split command stirng
            if (vals.Length < 3)                            // at least 3 parts must be given
                return line + " -> Error: Command missing arguments";
            // Parsed with the current culture; unlike MOVEWP, a bad number is reported as an error
            // instead of becoming 0.
            if (!int.TryParse(vals[1], out DOUT))
                return line + " -> Error: Parsing DOUT failed";

            // Only these words turn the output on: 1, TRUE, WAHR, YES, ACTIVE, or any word
            // containing ENABLE such as ENABLED. Every other word, including 0 and ON, leaves
            // Value false without an error.
            if (vals[2] == "1" || vals[2].ToUpper() == "TRUE" || vals[2].ToUpper() == "WAHR" || vals[2].ToUpper().Contains("ENABLE") || vals[2].ToUpper() == "YES" ||
                vals[2].ToUpper() == "ACTIVE")
                Value = true;

            return null;
        }
        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // Returns OK whatever SetDOUT does.
            ScriptEngine.SetDOUT(DOUT, Value);

            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

    /// <summary>
    /// Defines waypoint WPIndex through the engine's SetPosition, with target, motion values, mode,
    /// two successors and an end speed.
    /// </summary>
    class ScriptCommand_SETWP : ScriptCommand
    {
        public int WPIndex;

        public double Position;
        public double Speed;
        public double Accel;
        public PositioningMode Mode;
        public int Successor1;
        public int Successor2;
        public double EndSpeed;

        public ScriptCommand_SETWP() : base(ScriptCommandType.SETWP)
        {
        }

        public override string ToString()
        {
            return "SETWP " + WPIndex.ToString() + " " + Position.ToString("0.") + " MM " + Speed.ToString("0.") + " MM/S " + Accel.ToString("0.") + " MM/S2 " + Mode.ToString() + " S1: " + Successor1.ToString() + " S2: " + Successor2.ToString() + " EndSpeed: " + EndSpeed.ToString("0.");
        }

        public override string Parse(string line) //SETWP WPIndex Position Velocity Acceleration Mode Succ1 Succ2 EndVel
        {
            WPIndex = 264; //256 is default but this usually is reserved in the onboard firmware...

            Position = 0.0;
            Speed = 100.0;
            Accel = 3000.0;
            Mode = PositioningMode.PosAppend;
            Successor1 = -1; //stop, end of sequence
            Successor2 = -1; //stop, end of sequence
            EndSpeed = 0.0; //stop at this point

            string[] vals = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); // split command stirng

            // Index and position are required, e.g. "SETWP 5 100"; everything after them is
            // optional.
            if (vals.Length < 3)                            // at least 3 parts must be given
                return line + " -> Error: Command missing arguments";

            int.TryParse(vals[1], NumberStyles.Number, CultureInfo.InvariantCulture, out WPIndex);  // waypoint index to parse

            double.TryParse(vals[2].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out Position);  // Postion double to parse, ignore point

            // The scans mirror MOVE. A field keeps its default, such as -1 for Successor1 and
            // Successor2, when no number is found for it.
            int consumed = 3;
            while (vals.Length > consumed)  // parse following parameters
            {
                if (double.TryParse(vals[consumed].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double speed))
                {
                    Speed = speed;
                    consumed++;
                    break;
                }
                consumed++;
            }


            while (vals.Length > consumed)  // parse following parameters
            {
                if (double.TryParse(vals[consumed].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double accel))
                {
                    Accel = accel;
                    consumed++;
                    break;
                }
                consumed++;
            }


            // If no mode word follows, this scan consumes the rest of the line, so the successor
            // and end-speed scans see nothing and keep -1, -1 and 0.
            while (vals.Length > consumed)  // parse following parameters
            {
                if (vals[consumed].Contains("IGNORE") || vals[consumed] == "I")
                {
                    Mode = PositioningMode.PosIgnore;
                    consumed++;
                    break;
                }
                else if (vals[consumed].Contains("REPLACE") || vals[consumed] == "R")
                {
                    Mode = PositioningMode.PosReplace;
                    consumed++;
                    break;
                }
                else if (vals[consumed].Contains("APPEND") || vals[consumed] == "A")
                {
                    Mode = PositioningMode.PosAppend;
                    consumed++;
                    break;
                }

                consumed++;
            }


            // Example "SETWP 5 100 MM 200 MM/S 1000 MM/S2 A 6 -1 50": index 5, position 100, speed
            // 200, accel 1000, PosAppend, Successor1 6, Successor2 -1 (the sign is allowed by
            // NumberStyles.Number), EndSpeed 50.
            while (vals.Length > consumed)  // parse following parameters
            {
                if (int.TryParse(vals[consumed], NumberStyles.Number, CultureInfo.InvariantCulture, out int successor1))
                {
                    Successor1 = successor1;
                    consumed++;
                    break;
                }
                consumed++;
            }


            while (vals.Length > consumed)  // parse following parameters
            {
                if (int.TryParse(vals[consumed], NumberStyles.Number, CultureInfo.InvariantCulture, out int successor2))
                {
                    Successor2 = successor2;
                    consumed++;
                    break;
                }
                consumed++;
            }


            while (vals.Length > consumed)  // parse following parameters
            {
                // Parses straight into EndSpeed; each token that fails sets it to 0 before the
                // scan moves on, so only a later number changes the result.
                if (double.TryParse(vals[consumed].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out EndSpeed))
                {
                    consumed++;
                    break;
                }
                consumed++;
            }


            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // All eight values go to SetPosition in one call and its result is returned.
            LogErrorCodes res = ScriptEngine.SetPosition(WPIndex, Mode, Position, Speed, Accel, Successor1, Successor2, EndSpeed);

            IsRunning = false;
            return res;
        }
    }

    /// <summary>
    /// Sends a numbered signal to the destination ILMUSerial.
    /// </summary>
    class ScriptCommand_SIGNAL : ScriptCommand
    {
        public UInt32 ILMUSerial;

        public int SignalID;

        public ScriptCommand_SIGNAL() : base(ScriptCommandType.SIGNAL)
        {
        }

        public override string ToString()
        {
            return "SIGNAL <" + ILMUSerial + "> " + SignalID.ToString();
        }

        public override string Parse(string line) //SIGNAL SN SignalID
        {
            ILMUSerial = 0;
            SignalID = 0;

            string[] vals = line.Split(' '); // split command stirng

            if (vals.Length < 3)                            // at least 3 parts must be given
                return line + " -> Error: Command missing arguments";

            // Both numbers must parse with the current culture; the serial must also fit an
            // unsigned 32-bit value, so a negative serial is an error.
            if (!UInt32.TryParse(vals[1], out ILMUSerial))
                return line + " -> Error: Parsing ILMUSerial failed";

            if (!int.TryParse(vals[2], out SignalID))
                return line + " -> Error: Parsing SignalID failed";

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // Sent with key "SIGNAL" and SignalID as value; Execute returns OK whatever the
            // transmission does.
            ScriptEngine.TransmitScriptSignal(new ScriptSignal { Destination = ILMUSerial, Key = "SIGNAL", Value = SignalID });

            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

    /// <summary>
    /// Jump target line that does nothing when executed; GOTO's Tag is kept in the same form as
    /// TagName.
    /// </summary>
    class ScriptCommand_TAG : ScriptCommand
    {
        public string TagName;

        public ScriptCommand_TAG() : base(ScriptCommandType.TAG)
        {
        }

        public override string ToString()
        {
            return TagName;
        }

        public override string Parse(string line)
        {
            // Keeps the whole uppercased line, colon included, e.g. "START:".
            TagName = line;
            return null;
        }

        public override LogErrorCodes Execute()
        {
            return LogErrorCodes.OK; // Ignore TAG on compile
        }
    }

    /// <summary>
    /// Waits until digital input DIN reads true, optionally with a time limit.
    /// </summary>
    class ScriptCommand_WAITDIN : ScriptCommand
    {
        public int DIN;

        public double HowLongMS;

        public ScriptCommand_WAITDIN() : base(ScriptCommandType.WAITDIN)
        {
        }

        public override string ToString()
        {
            // The time appears only when a limit was set, e.g. 2000 prints as " 2000 MS".
            return "WAITDIN " + DIN.ToString() + (HowLongMS > 0.0 ? " " + HowLongMS.ToString() + " MS" : "");
        }

        public override string Parse(string line) //WAITDIN DIN WAITTIME MS
        {
            DIN = 0;
            HowLongMS = 0.0;

            // A limit of 3 keeps the time and its unit in one token, e.g. "WAITDIN 4 2 SEC" gives
            // "WAITDIN", "4" and "2 SEC".
            string[] vals = line.Split(new char[] { ' ' }, 3); // split command stirng, value can be 50ms etc so combined as well

            if (vals.Length < 2)                            // at least 2 parts must be given
                return line + " -> Error: Command missing arguments";

            if (!int.TryParse(vals[1], out DIN))
                return line + " -> Error: Parsing DIN failed";

            // Without a third part HowLongMS stays 0. With one, "2 SEC" becomes 2000 ms; as in
            // PAUSE, only SEC and MIN scale the value.
            if (vals.Length > 2)
            {
                KeyValuePair<double, string> valunit = ScriptParser.ReadValueWithUnit(vals[2]);

                if (Double.IsNaN(valunit.Key))
                    return line + " -> Error: Parsing HowLongMS failed";

                HowLongMS = valunit.Key;

                if (!String.IsNullOrWhiteSpace(valunit.Value))
                {
                    switch (valunit.Value)
                    {
                        case "SEC":
                            HowLongMS *= 1000.0;
                            break;

                        case "MIN":
                            HowLongMS *= 60.0 * 1000.0;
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

            // With HowLongMS at 0 or below the loop waits for the input with no limit. Otherwise
            // it returns CommandTimeout once the time has passed without the input going high,
            // or once StopScript has cleared ScriptRunning.
            while (ScriptEngine.ScriptRunning && (HowLongMS <= 0.0 || (DateTime.UtcNow - CommandStarted).TotalMilliseconds < HowLongMS))            //busy wait until input is set or time is up, no sleep here as we have no task time to give away yet!
                if (ScriptEngine.GetDigitalIn(DIN))
                {
                    // Returns OK as soon as one poll sees the input true.
                    IsRunning = false;
                    return LogErrorCodes.OK;
                }

            IsRunning = false;
            return LogErrorCodes.CommandTimeout;
        }
    }
}
