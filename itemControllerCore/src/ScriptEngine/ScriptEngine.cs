/*
 * Runs a parsed script on its own thread, one command per loop pass, against the controller
 * service given to the constructor. LoadScript stops any running script, parses the text through
 * ScriptParser and stores the command list. StartScript clears the signal flags, resets
 * CurrentCommand to zero and starts or restarts the thread running Heartbeat. SendScriptSignal
 * sets flags in Signals that WAITSIGNAL commands take and clear, while TransmitScriptSignal passes
 * a signal outward through the ScriptSignal event. ScriptRunning is the shared stop flag that both
 * the loop and waiting commands check.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using item.Logger;

namespace item.ControllerCore.ScriptEngine
{
    class ScriptEngine
    {
        /// <summary>
        /// Raised on the script thread for a disconnect, a failed command and completion, and on
        /// the calling thread of SendScriptSignal for a rejected signal, so handlers run on those
        /// threads.
        /// </summary>
        public event Action<ScriptEngine, LogMessageEventArgs> LogMessage;
        /// <summary>
        /// Raised only by TransmitScriptSignal, after Source has been stamped.
        /// </summary>
        public event Action<ScriptEngine, ScriptSignal> ScriptSignal;

        internal string RawScript;
        /// <summary>
        /// Stays null until LoadScript runs, so GetScript needs a loaded script first.
        /// </summary>
        internal List<ScriptCommand> Script;
        /// <summary>
        /// Shared between the script thread and callers of SendScriptSignal and Start/StopScript,
        /// so it is a ConcurrentDictionary.
        /// </summary>
        internal System.Collections.Concurrent.ConcurrentDictionary<int, bool> Signals = new System.Collections.Concurrent.ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Index of the next command Heartbeat runs; raised by one after each command and set
        /// directly by GotoLine.
        /// </summary>
        internal int CurrentCommand;
        /// <summary>
        /// Set on start and reset to DateTime.MinValue on stop; not read within this class.
        /// </summary>
        internal DateTime ScriptStarted;
        /// <summary>
        /// Volatile so a write from StopScript on another thread is seen by the running loop and by
        /// waiting commands.
        /// </summary>
        internal volatile bool ScriptRunning;

        #region Properties

        /// <summary>
        /// Null before the first start and again after a stop that joined the thread.
        /// </summary>
        internal Thread ScriptEngineThread = null;
        internal IControllerCore Service;

        #endregion
                
        #region Constructors, Helpers        

        internal ScriptEngine(IControllerCore _Service)
        {
            Service = _Service;
        }

        /// <summary>
        /// ScriptRunning is set before anything starts, so a new thread's loop doesn't exit at
        /// once. A new thread is made only if none exists or the old one has ended or is ending; an
        /// old thread still running or sleeping is kept and just goes on looping, now from
        /// CurrentCommand zero.
        /// </summary>
        private void ReStartScriptingThread()
        {
            ScriptRunning = true;
            if (this.ScriptEngineThread != null)
            {
                switch (this.ScriptEngineThread.ThreadState)
                {
                    case ThreadState.Stopped:
                    case ThreadState.Aborted:
                    case ThreadState.AbortRequested:
                    case ThreadState.StopRequested:
                        this.ScriptEngineThread = new Thread(this.Heartbeat);
                        ScriptEngineThread.Name = "ScriptingEngine";
                        this.ScriptEngineThread.Start();
                        break;
                }
            }
            else
            {
                this.ScriptEngineThread = new Thread(this.Heartbeat);
                ScriptEngineThread.Name = "ScriptingEngine";
                this.ScriptEngineThread.Start();
            }
        }

        /// <summary>
        /// Each pass sleeps 1 ms, checks the connection and runs one command. A non-OK result is
        /// logged as a warning and the script goes on with the next command. Example: with three
        /// commands, after index 2 runs CurrentCommand becomes 3, the next pass finds 3 &gt; 3
        /// false, and the script completes.
        /// </summary>
        internal void Heartbeat()
        {
            while(ScriptRunning)
            {
                Thread.Sleep(1);

                if (!Service.IsConnected)
                {
                    ScriptRunning = false;
                    this.LogMessage?.Invoke(this, new LogMessageEventArgs() { EventType = LogType.Fatal, ReportToUser = true, Message = "DISCONNECTED" });
                    return;
                }

                if (Script.Count > CurrentCommand)
                {
                    ScriptCommand cmd = Script[CurrentCommand];
                    var rslt = cmd.Execute();
                    if(rslt != LogErrorCodes.OK)
                    {
                        // The number shown is the command's index in Script, not its source line,
                        // because lines that produce no command are left out of the list.
                        this.LogMessage?.Invoke(this, new LogMessageEventArgs() { ErrorCode = (int)rslt, EventType = LogType.Warn, ReportToUser = true, Message = "Script Error Line " + CurrentCommand.ToString() + ": '" + cmd.ToString() + "' returned: " + rslt.ToString() });
                    }
                    // Runs after every command, failed or not, and after any GotoLine made during
                    // it.
                    CurrentCommand++;
                }
                else
                {
                    ScriptRunning = false;
                    this.LogMessage?.Invoke(this, new LogMessageEventArgs() { EventType = LogType.Success, ReportToUser = true, Message = "COMPLETED" });
                }
                
            }

        }
        #endregion

        #region perform actions on the script

        /// <summary>
        /// Stopping first joins the old thread, so it can't be executing commands while Script is
        /// replaced. The returned errors are keyed by the zero-based index of each CRLF-separated
        /// source line.
        /// </summary>
        internal Dictionary<int,string> LoadScript(string rawScript)
        {
            StopScript();
            this.RawScript = rawScript;
            Dictionary<int, string> ScriptErrors = new Dictionary<int, string>();
            this.Script = ScriptParser.ParseToCommandQueue(this, rawScript, ref ScriptErrors);
            return ScriptErrors;
        }

        /// <summary>
        /// Rebuilds text from the parsed commands rather than RawScript, numbering each line by its
        /// list index, with CRLF endings.
        /// </summary>
        public string GetScript()
        {
            string rslt = "STARTSCRIPT\r\n";
            for(int i = 0; i < Script.Count; i++)
            {
                rslt += i.ToString() + " " + Script[i].ToString() + "\r\n";
            }
            rslt += "ENDSCRIPT\r\n";
            return rslt;
        }

        internal bool StartScript()
        {
            // Nothing to start if no script has been loaded, while Script is still null.
            if (Script == null || Script.Count == 0)
                return false;
            // Flags left from an earlier run would otherwise release the new run's first waits at
            // once.
            this.Signals.Clear();
            ScriptStarted = DateTime.UtcNow;
            CurrentCommand = 0;
            ReStartScriptingThread();
            return true;
        }

        internal void StopScript()
        {
            ScriptRunning = false;
            ScriptStarted = DateTime.MinValue;
            this.Signals.Clear();
            // A ScriptSignal handler runs on the script thread itself, which can't wait for its own
            // end; it keeps the reference, so a later stop waits for it.
            if(ScriptEngineThread != null && ScriptEngineThread != Thread.CurrentThread)
            {                
                // ScriptRunning is false now, so the thread leaves its loop after the current
                // command; the waiting commands check it too.
                ScriptEngineThread.Join();
                ScriptEngineThread = null;
            }
        }

        internal void SendScriptSignal(ScriptSignal signal)
        {
            try
            {
                // Only the "SIGNAL" key sets a flag. Any other key is silently ignored, and a Value
                // that does not unbox to int is reported as a warning.
                if (signal.Key == "SIGNAL")
                {
                    int signalNR = (int)signal.Value;
                    // The indexer adds or overwrites, so several sends before one wait collapse
                    // into a single release.
                    this.Signals[signalNR] = true;
                }
            }
            catch(Exception ex)
            {
                // A null signal fails at signal.Key and lands here; the null-conditional keeps
                // building the message from throwing again.
                this.LogMessage?.Invoke(this, new LogMessageEventArgs() { EventType = LogType.Warn, ReportToUser = true, Message = "Script Signal '" + signal?.Value + "' ignored: " + ex.Message, Exception = ex });
            }
        }

        /// <summary>
        /// A trailing colon is added so "A" and "A:" both match; the comparison is exact and
        /// case-sensitive, the first matching tag wins, and -1 means no script or no match.
        /// </summary>
        internal int GetTagIndex(string tag)
        {
            if (this.Script == null)
                return -1;

            if (!tag.EndsWith(":"))
                tag = tag + ":";

            for (int i = 0; i < this.Script.Count; ++i)
            {
                var cmd = this.Script[i];
                if(cmd.Command == ScriptCommandType.TAG)
                {
                    if ((cmd as ScriptCommand_TAG).TagName == tag)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same search over a given list, so the parser can resolve tags before the engine's Script
        /// is assigned.
        /// </summary>
        internal static int GetTagIndex(List<ScriptCommand> Script, string tag)
        {
            if (Script == null)
                return -1;

            if (!tag.EndsWith(":"))
                tag = tag + ":";

            for (int i = 0; i < Script.Count; ++i)
            {
                var cmd = Script[i];
                if (cmd.Command == ScriptCommandType.TAG)
                {
                    if ((cmd as ScriptCommand_TAG).TagName == tag)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// No range check is made. When a command calls this while it runs, Heartbeat then adds
        /// one, so execution resumes at the command after the tag.
        /// </summary>
        internal void GotoLine(int tagIndex)
        {
            CurrentCommand = tagIndex;
        }

        internal void TransmitScriptSignal(ScriptSignal signal)
        {
            // Overwrites any Source the caller set; the same object is then handed to the event
            // handlers.
            signal.Source = this.Service.SerialNumber;
            this.ScriptSignal?.Invoke(this, signal);
        }

        #endregion

        #region perform actions on the controller

        /// <summary>
        /// The methods below forward to the service given at construction and run on the calling
        /// thread.
        /// </summary>
        internal LogErrorCodes SendMovementCommandToController(MovementMode MoveAction, double Position, double Speed, double Accel, PositioningMode Mode)
        {
            return this.Service.SendMovementCommandToController(MoveAction, Position, Speed, Accel, Mode, true);
        }

        internal LogErrorCodes SetPosition(int PositionIndex, PositioningMode Modus, double Ziel, double Speed, double Accel, int Successor1, int Successor2, double EndSpeed)
        {
            return Service.SetPosition(PositionIndex, Modus, Ziel, Speed, Accel, 5, Successor1, Successor2, EndSpeed);
        }

        internal LogErrorCodes StartReferencing()
        {
            return Service.StartReferencing(ReferenceDirection.CURRENTLY_SET, true);
        }

        internal LogErrorCodes EnableController()
        {
            return Service.SendDeviceCommandToController(IlmuCmd.EnableController);
        }

        internal LogErrorCodes DisableController()
        {
            return Service.SendDeviceCommandToController(IlmuCmd.DisableController);
        }

        internal LogErrorCodes ClearWarningsAndErrors()
        {
            return Service.ClearWarningsAndErrors();
        }

        internal bool GetDigitalIn(int DIN)
        {
            return Service.IsDinEnabled(DIN);
        }

        internal LogErrorCodes SetDOUT(int DOUT, bool Value)
        {
            // The cast to DigitalOut does no range check; an int with no named member is passed as
            // it is.
            return Service.SetDigitalOutput((DigitalOut)DOUT, Value);
        }
        #endregion
    }
}
