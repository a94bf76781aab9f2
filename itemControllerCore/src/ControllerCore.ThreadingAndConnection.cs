using item.ControllerCore.ScriptEngine;
using item.Logger;
using item.Translation;
using static item.Translation.TranslationEngine;
using LogLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Threading

        /// <summary>
        /// Background loop for the worker thread. Each task keeps its own due time, and a task that
        /// ran sets DidWork to false, so DidWork stays true only on a tick where nothing was due.
        /// </summary>
        private void Heartbeat()
        {
            // Runs once per thread start, before the first tick. InitCompleted keeps it from
            // running again after a restart.
            if (!InitCompleted) InitializeControllerCore();
            while (!StopThread)
            {
                // A 1 ms sleep each pass keeps the loop from spinning a core at full load.
                Thread.Sleep(1);
                // While updating is paused (for example while OnStopConnection clears all
                // objects), the loop only waits about 10 ms per pass and does no controller
                // traffic.
                if (IsUpdatingInhibited) { Thread.Sleep(9); }
                else if (IsConnected)
                {
                    // Starts true and is set to false by any task that runs. Idle work is only
                    // done when it is still true at the end of the pass.
                    bool DidWork = true;

                    //Read one controller object from the controller and update the ComObject value
                    double _DeltaPoll = (DateTime.UtcNow - LastSubscriptionUpdate).TotalMilliseconds;
                    // A due time can lie in the future because of the jitter below, so the delta
                    // can be negative until the jitter has passed.
                    if (_DeltaPoll >= SubscriptionInterval)
                    {
                        // The next due time is pushed into the future by a random 0 to 25% of the
                        // interval. For example, with an interval of 100 ms the next read comes
                        // 100 to 124 ms later, so tasks with equal intervals do not keep landing
                        // on the same tick.
                        LastSubscriptionUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * SubscriptionInterval)));//Introduce Jitter to Average out synchronism effects
                        // Counts as work only if a subscription existed. With an empty queue this
                        // tick can still be used for idle work.
                        lock (SubscriptionLocker) { if (SubscribedComObjectQueue.Count > 0) { UpdateNextVolatileComObjectFromController(); DidWork = false; } }
                    }

                    //Read these parameters always at the set interval
                    double _DeltaAlways = (DateTime.UtcNow - LastAlwaysReadUpdate).TotalMilliseconds;
                    // Actual position and digital I/O are read on every interval, whether or not
                    // anything is subscribed.
                    if (_DeltaAlways >= AlwaysReadInterval)
                    {
                        DidWork = false;
                        LastAlwaysReadUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * AlwaysReadInterval)));//Introduce Jitter to Average out synchronism effects
                        UpdateAlwaysReadObjects();
                        // Telegram data is read together with the always-read objects and at the
                        // same rate.
                        if (SubscribedToTelegram) ReadTelegramData();
                    }
                    double _DeltaDrehmoment = (DateTime.UtcNow - LastDrehmomentCheck).TotalMilliseconds;
                    if (_DeltaDrehmoment >= UpdateDrehmomentInterval)
                    {
                        DidWork = false;
                        LastDrehmomentCheck = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * UpdateDrehmomentInterval)));//Introduce Jitter to Average out synchronism effects
                        // The torque check only runs while bit value 4 is set in BETRIEBSART.
                        // Otherwise the due time still advances and nothing is read.
                        if ((GetComObjectValue<uint>(ComObjectType.BETRIEBSART) & 4) != 0) CheckDrehmoment();
                    }

                    //Do expensive movement Operations every x ms
                    double _DeltaMovement = (DateTime.UtcNow - LastUpdateMovement).TotalMilliseconds;
                    // Error codes and the start-torque search run here. Their jitter is a fixed 0
                    // to 5 ms, not a share of the interval.
                    if (_DeltaMovement >= UpdateMovementInterval)
                    {
                        DidWork = false;
                        // rand.Next(6) returns 0 to 5, so this task drifts by at most 5 ms.
                        LastUpdateMovement = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next(6));//Introduce Jitter to Average out synchronism effects

                        //Update Motor Error Codes
                        GetAllErrors();

                        //Do Anfahrmoment Calculation every x ms while movement is ongoing
                        if (MovementActive) if ((DateTime.UtcNow - LastMovementSwitch).TotalMilliseconds > 50) if(MovementMode == MovementMode.MoveBackwards || MovementMode == MovementMode.MoveForward) DoAnfahrmomentCalculation();
                    }

                    //If more time is available within one Heartbeat time interval (think 10ms), use the idle time to read additional data from the controller and cache it
                    if (DidWork)
                    {
                        // Idle work has its own interval on top of the DidWork condition, so a run
                        // of quiet ticks does not read positions back to back.
                        double _DeltaIdleWork = (DateTime.UtcNow - LastIdleWork).TotalMilliseconds;
                        if (_DeltaIdleWork >= IdleWorkInterval)
                        {
                            LastIdleWork = DateTime.UtcNow + TimeSpan.FromMilliseconds(rand.Next((int)(0.25 * IdleWorkInterval)));
                            DoIdleWork();
                        }
                    }
                    
                }
                else if (ComStatus == ComStatus.TRYCONNECTION)
                {
                    //Try to connect endlessly at regular intervals
                    double _Delta = (DateTime.UtcNow - LastUpdateConnection).TotalMilliseconds;
                    // An interval of 0 or less turns reconnect attempts off. ComStatus then stays
                    // TRYCONNECTION until Connect gives up by timeout.
                    if (UpdateConnectionInterval > 0 && _Delta >= UpdateConnectionInterval)
                    {
                        // The attempt time is taken before Connect, so a slow Connect shortens the
                        // wait before the next attempt.
                        LastUpdateConnection = DateTime.UtcNow;
                        ConnectionAttempts += 1;
                        try
                        {
                            // The returned device type is the one actually found. With AUTO this
                            // becomes the concrete method for the rest of the session.
                            ComDeviceType _ReturnValue = Connection.Connect(ConnectInfo.ConnectMethod);
                            switch (_ReturnValue)
                            {
                                // Any type other than NONE counts as success.
                                case ComDeviceType _Value when _Value != ComDeviceType.NONE:
                                    ConnectInfo.ConnectMethod = _ReturnValue;
                                    LogEvent("Connection established");
                                    ComStatus = item.ControllerCore.ComStatus.CONNECTED;
                                    // Status is set to CONNECTED before OnStartConnection. The
                                    // polling loop in Connect can therefore return OK before the
                                    // startup reads and forced defaults have finished.
                                    OnStartConnection();
                                    break;
                                default:
                                    LogEvent("Connection attempt #" + ConnectionAttempts + " failed", (int)LogErrorCodes.ConnectionAttemptFailed, _EventType: LogType.Warn);
                                    // After the third failed attempt the core goes offline for
                                    // good. OnStopConnection(true) resets ConnectionAttempts to 0
                                    // and disconnects.
                                    if (ConnectionAttempts >= MaxConnectionAttempts)
                                    {
                                        ComStatus = item.ControllerCore.ComStatus.OFFLINE;
                                        OnStopConnection(true);
                                        LogEvent("Maximum attempts reached, going offline", (int)LogErrorCodes.Connection_TriedTooManyTimes, _EventType: LogType.Error);
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception counts as a failed attempt, just like a NONE result,
                            // and is also reported to the user through LogMessage.
                            LogEvent("Connection attempt #" + ConnectionAttempts + " failed", (int)LogErrorCodes.ConnectionAttemptFailed, _ReportToUser: true, _EventType: LogType.Warn, ex: ex);
                            // Same three-attempt limit as the non-exception path, so both paths
                            // share one attempt counter.
                            if (ConnectionAttempts >= MaxConnectionAttempts)
                            {
                                ComStatus = item.ControllerCore.ComStatus.OFFLINE;
                                OnStopConnection(true);
                                LogEvent("Maximum attempts reached, going offline", (int)LogErrorCodes.Connection_TriedTooManyTimes, _EventType: LogType.Error, ex: ex);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Connect and Disconnect

        /// <summary>
        /// Runs on the worker thread before its first tick. STATUSWORD is subscribed here at 250 ms
        /// without history, so it is polled from the start.
        /// </summary>
        private void InitializeControllerCore()
        {
            CheckObjects();
            Subscribe(new SubscriptionRequest { ComObject = ComObjectType.STATUSWORD, IntervalInMS = 250, SendHistory = false });
            InitCompleted = true;
        }

        /// <summary>
        /// If the worker thread was killed, this will restart it
        /// </summary>
        private void ReStartThread()
        {
            // StopThread is cleared first. A thread that is still running picks up the cleared
            // flag and keeps going, and no second thread is started.
            StopThread = false;
            if (ParametrierThread != null)
            {
                // Only a thread that has ended, or is ending, is replaced. An unstarted or running
                // thread is left as it is.
                switch (ParametrierThread.ThreadState)
                {
                    case ThreadState.Stopped:
                    case ThreadState.Aborted:
                    case ThreadState.AbortRequested:
                    case ThreadState.StopRequested:
                        ParametrierThread = new Thread(Heartbeat) { Name = "ParametrierController" };
                        ParametrierThread.Start();
                        break;
                }
            }
            else
            {
                ParametrierThread = new Thread(Heartbeat) { Name = "ParametrierController" };
                ParametrierThread.Start();
            }
        }

        /// <summary>
        /// Called on the worker thread right after the status becomes CONNECTED. ForceDefaults
        /// writes default settings to the controller before anything is loaded.
        /// </summary>
        private void OnStartConnection(bool ForceDefaults = true)
        {
            //First record if this is a new controller, that manes its serial number has changed
            //If we are connecting to a new controller different about everything we knew so far, so we should reset everything
            //We also want to know here if this connect, is different than the last one, i.e. another controller, or the same one as before
            //This again is important when we want to cut off stuff from the update backlog.
            if (LastConnectedControllerSerial != this.SerialNumber) OnStopConnection(false);
            else CurrentController = new ControllerData();

            //Next particular neat function. Some controllers show up, with absolutely no initialization and nonsense in their motor settings
            //so we just try to brute force a save point here, to enable a smooth operation for the initialization process.
            if (ForceDefaults)
            {
                //Make sure controllers are switched to translational mode
                ForceTranslationalMode();
                // Each Force call writes to the controller. Only the two that return true can
                // request the SaveData command below.
                ForceDefaultBluetoothMode();
                // The two results are OR-ed, so SaveData is sent at most once even when both
                // report a change.
                bool _NegativeStroke = ForceNoPositioningWithoutReference();
                // The |= operator still runs ForceAngleEncoderLoadAndSaveMasks when the first
                // result was already true.
                _NegativeStroke |= ForceAngleEncoderLoadAndSaveMasks();

                //If we switched to a negative stroke, update SAVE_DATA
                if(_NegativeStroke) { SendDeviceCommandToController(IlmuCmd.SaveData); }
            }

            // On RS232 the baud rate of the open port is applied to the connection again before
            // the object reads begin.
            if (ConnectInfo.ConnectMethod == ComDeviceType.RS232) Connection.SetBaudrate(Connection.SerialConnection._serialPort.BaudRate);
            // Objects are set up from the product numbers before the full load or CheckObjects,
            // which rely on that setup.
            InitializeComObjectsFromControllersProductNumbers();
            // When the full load is off, CheckObjects runs instead, as it does at thread startup.
            if (ServiceLoadAllComObjects)
            {
                //This one does the whole magic of loading a complete set of parameters, described via SPI objects into an internally used buffer
                LoadAllComObjectsFromController(includePositions: false);
            }
            else
            {
                // The same check as at thread startup, run again now that a controller is
                // attached.
                CheckObjects();
            }

            // Connected is raised before CurrentController is looked up. Handlers of this event
            // still see the blank ControllerData set above.
            Connected?.Invoke(this);
            // The controller is matched by ArsType in the product list. A type that is not in the
            // list gets a record named "Unknown" below.
            CurrentController = obraVels.ControllerList.Find(x => x.ArsType == ControllerType);
            // The software version and hardware configuration are written into the entry taken
            // from the product list.
            if (CurrentController != null)
            {
                CurrentController.SoftwareVersion = ControllerSoftwareVersion;
                CurrentController.HWConfig = ControllerHardware;
            }
            else
            {
                // A blank record still carries the version, hardware and type, so
                // ControllerChanged always gets a non-null controller.
                CurrentController = new ControllerData();
                CurrentController.SoftwareVersion = ControllerSoftwareVersion;
                CurrentController.Name = "Unknown";
                CurrentController.ArsType = ControllerType;
                CurrentController.HWConfig = ControllerHardware;
            }

            // Stored only at the end, so the next connect compares against the controller that
            // finished starting up.
            LastConnectedControllerSerial = this.SerialNumber;
            // ControllerChanged is raised on every connect, even when the serial number did not
            // change.
            ControllerChanged?.Invoke(this, CurrentController);
        }

        /// <summary>
        /// With Permanently false the link stays open and only the cached state is dropped. This is
        /// used when a different controller shows up on the same connection.
        /// </summary>
        private void OnStopConnection(bool Permanently)
        {
            // ConnectionAttempts is reset here, so reaching the three-attempt limit also starts
            // the next Connect from zero.
            CurrentController = new ControllerData();
            ConnectionAttempts = 0;
            // Updating is paused while objects are cleared, so the heartbeat does not read values
            // into objects that are half reset.
            PauseUpdating();
            // Every object loses VALID, HASVALUE and its value, and a change event is raised for
            // each one so listeners see the empty state.
            foreach (ComObject _com in ComObjects.Values)
            {
                _com.ClearFlag(ComStatusFlags.VALID);
                _com.ClearFlag(ComStatusFlags.HASVALUE);
                _com.ClearValue();
                //Raise exposed event on com object change
                //No backlog, since controller is disconnected
                RaiseComObjectChangedEvent(_com);
            }
            // Cached positions are cleared as well. DoIdleWork fills them again after the next
            // connect.
            ClearPositionData();
            // ResumeUpdating also raises events for any types that piled up in UpdateBacklog while
            // updating was paused.
            ResumeUpdating();
            // Only a permanent stop closes the link, forgets the method and raises Disconnected.
            if (Permanently)
            {
                Connection.Disconnect();
                ConnectInfo.ConnectMethod = ComDeviceType.NONE;
                ComStatus = item.ControllerCore.ComStatus.OFFLINE;
                LogEvent("Connection closed");
                Disconnected?.Invoke(this);
            }
        }

        #endregion

        #region Communication

        /// <summary>
        /// Reads at most one subscribed object per call. The caller holds SubscriptionLocker and
        /// has checked that the queue is not empty.
        /// </summary>
        private void UpdateNextVolatileComObjectFromController()
        {
            if (IsConnected)
            {
                //Not so straight forward as it seems.
                //We use a queue to read all the subscribed objects and not have to repeat the same reads in the same order.
                //Since it is hard to know how often every single ComObject was read last time, the work queue will
                //go ahead and attempt to read a value, even if it is already up to date.
                //Using a TimeStamp for the last reading, we can then not really continue with this read cycle
                //We therefore skip the out-of-date read and move on to the next read.
                //To avoid endless loops for obsolete reads or faulty timestamps, we try to read every one of the n-subscribed objects before.
                ComObjectType _SubscribedComObjectType;
                // SubscriptionRequest is a reference, so the LastUpdated and History changes below
                // are written into the stored subscription.
                SubscriptionRequest _SubscriptionData; //reference to subscription data, makes updates easier and faster
                // Counts the entries looked at in this call, so a full pass over the queue can
                // stop the search.
                int _DidReads = 0;
                // Round-robin search. NextUpdatedSubscribedComObject carries over between calls,
                // so each call goes on where the last one stopped.
                while (true)
                {
                    // The index wraps to 0 here. This also covers a queue that got shorter since
                    // the last call.
                    if (NextUpdatedSubscribedComObject >= SubscribedComObjectQueue.Count) NextUpdatedSubscribedComObject = 0;
                    // Every queued type must have an entry in SubscribedComObjects, or the lookup
                    // below throws.
                    _SubscribedComObjectType = SubscribedComObjectQueue[NextUpdatedSubscribedComObject];
                    _SubscriptionData = SubscribedComObjects[_SubscribedComObjectType];
                    NextUpdatedSubscribedComObject++;
                    _DidReads++;

                    //Exit the read-skip loop if the value needs to be read, i.e. the timestamp says it is too old
                    if ((DateTime.UtcNow - _SubscriptionData.LastUpdated).TotalMilliseconds > _SubscriptionData.IntervalInMS)
                    {
                        // The first object older than its own interval is the one read.
                        break;
                    }

                    //Let's be save and not get into an endless outdated-skip read
                    //If this case, the loop is running much faster than the set interval
                    if (_DidReads > SubscribedComObjectQueue.Count)
                    {
                        // Returns after Count + 1 checks. With 3 subscriptions that are all fresh,
                        // 4 entries are looked at and nothing is read.
                        return;
                    }
                }

                //Remember when last time the data was read
                _SubscriptionData.LastUpdated = DateTime.UtcNow;
                // LastUpdated is set before the read, so a failed read still waits a full interval
                // before it is tried again.
                try {
                    //Read the object data from the controller
                    //Invalidate is only neccecarry for solid data, since it will not flicker when invalidated and valid again
                    _SubscriptionData.ComObjectPtr.ClearFlag(ComStatusFlags.VALID);
                    // VALID is cleared first, so a read that fails or throws leaves the object
                    // marked invalid.
                    if (ReadComObjectFromController_Internal(_SubscriptionData.ComObjectPtr.ID) != null)
                    {
                        // Only objects subscribed with SendHistory keep a history.
                        if (_SubscriptionData.SendHistory)
                        {
                            //Add data to History
                            _SubscriptionData.History.Enqueue(new SubscriptionDataPoint { ComObject = _SubscriptionData.ComObject, Time = DateTime.UtcNow, Value = _SubscriptionData.ComObjectPtr.GetValue<double>() });
                            while (_SubscriptionData.History.Count > 20) _SubscriptionData.History.Dequeue();
                            //Raise exposed event on data history change
                            DataHistoryChanged?.Invoke(this, _SubscriptionData.History.ToList());
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Three fixed reads, done on every AlwaysReadInterval no matter what is subscribed.
        /// </summary>
        private void UpdateAlwaysReadObjects()
        {
            ReadComObjectFromController_Internal(ComObjectType.POSACTUAL);
            ReadComObjectFromController_Internal(ComObjectType.DIGITALINPUTS);
            ReadComObjectFromController_Internal(ComObjectType.DIGITALOUTPUTS);
        }

        /// <summary>
        /// Turns out we have some CPU time left every Heartbeat-Interval, lets cache positions for later buttery smooth position change.
        /// </summary>
        private void DoIdleWork()
        {
            //find the next gap
            PositionInfo _Position;
            // Index of the first invalid position found in this scan, used only when no valid,
            // stale position comes after it.
            int _FirstInvalidIndex = -1;
            int _StaleValidIndex = -1;
            // The scan starts after the last index that was read and runs to MAXPOSITIONS, so
            // repeated calls walk through the table in order.
            for (int _I = LastCachedPositionIndex + 1; _I < MAXPOSITIONS; _I++)
            {
                //First look for invalid entries
                _Position = GetCachedPosition(_I);
                // Positions read less than half of CacheValidIntervalInMins ago are skipped. With
                // a 10 minute validity, anything read within 5 minutes is left alone.
                double _TimeDiffMins = (DateTime.UtcNow - _Position.LastReadCompletely).TotalMinutes;
                if (_TimeDiffMins < CacheValidIntervalInMins * 0.5)
                {
                    //Position read only second before, nevermind it, move on
                    continue;
                }
                else if (!IsPositionValid(_I))
                {
                    //Store last invalid position index
                    if (_FirstInvalidIndex == -1) _FirstInvalidIndex = _I;
                    // The scan goes on after an invalid entry in case a valid, stale one comes
                    // later. Such an entry is read first.
                    continue;
                }
                else
                {
                    //Position index is valid and old enough, update it whenever there is time for it.
                    _StaleValidIndex = _I;
                    // Stops at the first valid position that is old enough, so each call reads at
                    // most one position.
                    break;
                }
            }
            // A valid, stale position takes priority over an invalid one.
            if (_StaleValidIndex >= 0)
            {
                //There is CPU time left and we found an invalid index, go and read the position
                _Position = GetPositionFromController(_StaleValidIndex);
                //Raise exposed event on position cache change
                if (_Position != null) PositionChanged?.Invoke(this, _Position);
                //Use this read to determine the position read progress
                if (CacheReads < MAXPOSITIONS)
                {
                    CacheReads++;
                    // Progress is CacheReads out of 268, limited to 0 to 100. For example, 134
                    // reads give 50. CacheReads stops growing at MAXPOSITIONS.
                    PositionCachePercentage = Math.Min(100, Math.Max(0, (int)(((double)CacheReads / MAXPOSITIONS) * 100.0)));
                }
                // The next call starts its scan after this index.
                LastCachedPositionIndex = _StaleValidIndex;
            }
            //No invalid ones found, repeat this in case of an invalidated position index
            else if (_FirstInvalidIndex >= 0)
            {
                //There is CPU time left but there are no new positions available, but we found one that is invalid - renew!
                _Position = GetPositionFromController(_FirstInvalidIndex);
                //Raise exposed event on position cache change
                if (_Position != null) PositionChanged?.Invoke(this, _Position);
                //Use this read to determine the position read progress
                if (CacheReads < MAXPOSITIONS)
                {
                    CacheReads++;
                    // Same progress count as above. Re-reading an invalid position also counts as
                    // a cache read.
                    PositionCachePercentage = Math.Min(100, Math.Max(0, (int)(((double)CacheReads / MAXPOSITIONS) * 100.0)));
                }
                // Same as above: the next call starts after the position just read.
                LastCachedPositionIndex = _FirstInvalidIndex;
            }
            else
            {
                // Nothing left in this part of the table: the next call scans from index 0 again,
                // and the cache counts as full. CacheReads is capped too, so reading the invalid
                // slots this pass skipped does not drop the progress below 100 again.
                LastCachedPositionIndex = -1;
                CacheReads = MAXPOSITIONS;
                PositionCachePercentage = 100;
            }
        }

        #endregion

        #region Errors

        /// <summary>
        /// Builds the list of active error codes. A main bit at position i in group 1, 2 or 3
        /// stands for error i+1, i+33 or i+65, and its sub-error word gives the detail bits.
        /// </summary>
        private void GetAllErrors()
        {
            int _E1 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_1_32);
            int _E2 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_33_64);
            int _E3 = GetComObjectValue<int>(ComObjectType.ERRORS_MAIN_65_96);
            bool _NewErrorsDetected = false;

            //Prepare a new error code list, if there is nothing to report, then take the short path!
            List<string> _ErrorCodes = null;
            // The list is only built when one of the three main words is not 0. A word with only
            // the sign bit set (error 32, 64 or 96) is negative and still counts as an error.
            if (_E1 != 0 || _E2 != 0 || _E3 != 0)
            {
                _ErrorCodes = new List<string>();
                //Append all error codes, reported atm.
                for (int _I = 0; _I < 32; _I++)
                {
                    //Now adding... group 1...
                    if (Bit.IsSet(_E1, _I))
                    {
                        // The sub-error word is read with the error number as
                        // ERRORS_SUB_ERROR_INDEX, so each set main bit costs one more controller
                        // read.
                        int _EErrorSuberr = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, (_I + 1), ComObjectType.ERRORS_SUB_ERROR_0_9);
                        // If a set main bit has a sub-error value of 0, the method returns without
                        // changing CurrentErrorCodes or raising an event.
                        if (_EErrorSuberr > 0)
                        {
                            for (int _J = 0; _J < 10; _J++)
                            {
                                if (Bit.IsSet(_EErrorSuberr, _J))
                                {
                                    // The code is the error number and sub-bit, two digits each.
                                    // For example, bit 4 of group 1 with sub-bit 3 gives "05-03".
                                    string _Ecode = (_I + 1).ToString("00") + "-" + _J.ToString("00");
                                    // The translation key is "Error_" plus the code. The message
                                    // stored and compared is the code plus its translated text.
                                    string _Emessage = _Ecode + " " + Translate("Error_" + _Ecode);
                                    // Comparison is by the full translated text, so a language
                                    // change makes existing errors count as new.
                                    if (!CurrentErrorCodes.Contains(_Emessage)) _NewErrorsDetected = true;
                                    _ErrorCodes.Add(_Emessage);
                                }
                            }
                        }
                        else return;
                    }

                    //Now adding... group 2... 
                    if (Bit.IsSet(_E2, _I))
                    {
                        // Group 2 starts at error 33, so bit 0 here reads sub-errors for index 33.
                        int _EErrorSuberr = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, (_I + 33), ComObjectType.ERRORS_SUB_ERROR_0_9);
                        if (_EErrorSuberr > 0)
                        {
                            for (int _J = 0; _J < 10; _J++)
                            {
                                if (Bit.IsSet(_EErrorSuberr, _J))
                                {
                                    // For example, bit 0 of group 2 with sub-bit 1 gives "33-01".
                                    string _Ecode = (_I + 33).ToString("00") + "-" + _J.ToString("00");
                                    string _Emessage = _Ecode + " " + Translate("Error_" + _Ecode);
                                    if (!CurrentErrorCodes.Contains(_Emessage)) _NewErrorsDetected = true;
                                    _ErrorCodes.Add(_Emessage);
                                }
                            }
                        }
                        else return;
                    }

                    //Now adding... group 3... 
                    if (Bit.IsSet(_E3, _I))
                    {
                        // Group 3 starts at error 65.
                        int _EErrorSuberr = GetComObjectValue<int>(ComObjectType.ERRORS_SUB_ERROR_INDEX, (_I + 65), ComObjectType.ERRORS_SUB_ERROR_0_9);
                        if (_EErrorSuberr > 0)
                        {
                            for (int _J = 0; _J < 10; _J++)
                            {
                                if (Bit.IsSet(_EErrorSuberr, _J))
                                {
                                    // For example, bit 2 of group 3 with sub-bit 0 gives "67-00".
                                    string _Ecode = (_I + 65).ToString("00") + "-" + _J.ToString("00");
                                    string _Emessage = _Ecode + " " + Translate("Error_" + _Ecode);
                                    if (!CurrentErrorCodes.Contains(_Emessage)) _NewErrorsDetected = true;
                                    _ErrorCodes.Add(_Emessage);
                                }
                            }
                        }
                        else return;
                    }
                }
            }
            else
            {
                //We have nothing to report at all, clear out all previously reported stuff (since this is the only place things get cleared out)
                if(CurrentErrorCodes.Count > 0)
                {
                    // A new empty list is assigned rather than clearing the old one, so a list
                    // already handed to handlers stays as it was.
                    CurrentErrorCodes = new List<string>();
                    //Raise exposed event on error changed
                    ErrorsReported?.Invoke(this, CurrentErrorCodes);
                }
                // No errors at all: the event fires once when the list empties and not again while
                // it stays empty.
                return;
            }

            //Report faults to the user
            if (_NewErrorsDetected || !(CurrentErrorCodes.Count == _ErrorCodes.Count))
            {
                // An event is raised when a message is new or the count changed. A list with the
                // same size and no new messages is not reported again.
                CurrentErrorCodes = _ErrorCodes;
                //Raise exposed event on error changed
                ErrorsReported?.Invoke(this, CurrentErrorCodes);
            }
        }

        #endregion

        #region Special Functions

        /// <summary>
        /// Called from the movement task while moving forward or backward. Each call either counts
        /// down AnfahrmomentTimer or raises the torque by one step until the axis moves, then
        /// stores that torque.
        /// </summary>
        private void DoAnfahrmomentCalculation()
        {
            //Watch this register very closely from within the cpu queue, the faster we detect movement, the better
            uint _Statusword = GetComObjectValue<uint>(ComObjectType.STATUSWORD);
            double _SpeedActual = GetComObjectValue<double>(ComObjectType.SPEEDACTUAL);

            // While the timer is above 0, each call only counts down by one. The torque is still
            // written below.
            if (AnfahrmomentTimer > 0) { AnfahrmomentTimer--; }
            else
            {
                // Movement_AnfahrenStop is called when bit 0x1000 of the statusword is clear. The
                // search below still runs in the same call.
                if ((_Statusword & 0x1000) == 0) Movement_AnfahrenStop();
                if (MovementMode == MovementMode.MoveForward)
                {
                    if (Anfahrmoment == 0)
                    {
                        // Movement is taken as found once the actual speed reaches at least 1 in
                        // the travel direction.
                        if (_SpeedActual >= 1) //Requirement 1
                        {
                            //Found the torque needed to set the motor moving into the requested direction by a single ms
                            Anfahrmoment = Drehmoment;
                            // The torque is stored once. Anfahrmoment is then non-zero, which ends
                            // the search, and the status change also ends the movement.
                            SetMovementStatus(MovementStatus.NORMALEND);
                        }
                        else
                        {
                            //Continue stepping until there is movement into the right direction
                            if (Drehmoment < MaxAnfahrmoment) Drehmoment += AnfahrmomentAccel;
                        }
                    }
                }
                else //MovementMode.MoveBackwards
                {
                    if (Anfahrmoment == 0)
                    {
                        // Backward uses the mirrored rule: speed at or below -1, and the torque is
                        // stepped toward negative values.
                        if (_SpeedActual <= -1)//Requirement 1
                        {
                            //Found the torque needed to set the motor moving into the requested direction by a single ms
                            Anfahrmoment = Drehmoment;
                            SetMovementStatus(MovementStatus.NORMALEND);
                        }
                        else
                        {
                            //Continue stepping until there is movement into the right direction
                            if (Drehmoment > -MaxAnfahrmoment) Drehmoment -= AnfahrmomentAccel;
                        }
                    }
                }
            }
            // Both registers get the current torque on every call, including calls where the timer
            // only counted down.
            WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, Drehmoment);
            WriteComObject(ComObjectType.ANFAHRMOMENT, Drehmoment);
        }

        #region Scripting

        /// <summary>
        /// Assemble script into internal memory model
        /// </summary>
        /// <param name="rawScript"></param>
        /// <returns></returns>
        public Dictionary<int, string> LoadScript(string rawScript) => ScriptEngine.LoadScript(rawScript);

        /// <summary>
        /// Start a loaded script, if loaded at all
        /// </summary>
        /// <returns></returns>
        public bool StartScript() => ScriptEngine.StartScript();

        /// <summary>
        /// Stop a running script
        /// </summary>
        public void StopScript() => ScriptEngine.StopScript();

        /// <summary>
        /// Get current script as human readable string, if loaded (and started) at all
        /// </summary>
        /// <returns></returns>
        public string GetScript() => ScriptEngine.GetScript();

        /// <summary>
        /// Send signal to the running script
        /// </summary>
        /// <param name="signal"></param>
        public void SendScriptSignal(ScriptEngine.ScriptSignal signal) => ScriptEngine.SendScriptSignal(signal);

        private void ScriptEngine_ScriptSignal(ScriptEngine.ScriptEngine sender, ScriptEngine.ScriptSignal e)
        {
            ScriptSignal?.Invoke(this, e);
        }

        private void ScriptEngine_LogMessage(ScriptEngine.ScriptEngine sender, item.Logger.LogMessageEventArgs e)
        {
            LogScriptOutput?.Invoke(this, e);
        }

        #endregion

        #endregion

        #region Language Handling

        /// <summary>
        /// Fetches a translation for the string provided.
        /// </summary>
        /// <param name="text">Text to be translated.</param>
        /// <returns>Translated string, the engine's fallback for a missing entry, or the given one if translating fails.</returns>
        private string Translate(string text) { try { return Engine.TranslateString(text); } catch { return text; } }

        /// <summary>
        /// Told you! Selects a given language, so it can be used for translations. You should however note, that if your language does not provide a standard
        /// specified translation, it will be used anyway.
        /// </summary>
        /// <param name="language">The language to use</param>
        private void SetSelectedLanguage(LanguageModel language) => Engine.SetCulture(language.Culture);

        /// <summary>
        /// In case if you want to initialize a language other than your OS default, do so here.
        /// </summary>
        /// <param name="SetLanguage"></param>
        private void InitializeSelectedLanguage(string SetLanguage)
        {
            LanguageModel _Lang = null;
            try
            {
                // A culture lookup that throws is swallowed, and the OS language is tried next.
                _Lang = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == SetLanguage);
                if (_Lang != null)
                {
                    // The two matching branches only assign SelectedLanguage. Only the English
                    // fallback calls SetSelectedLanguage directly.
                    SelectedLanguage = _Lang;
                    return;
                }
            }
            catch { }

            //Use current language, if no language was explicitly defined yet
            _Lang = Languages.FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == Engine.CurrentCulture.TwoLetterISOLanguageName);
            if (_Lang != null) {
                SelectedLanguage = _Lang;
                return;
            }

            //if everything failed, revert to english
            SelectedLanguage = Languages.FirstOrDefault(x => x.Culture.Name == "en");
            // If no language named "en" exists, SelectedLanguage is null here and
            // SetSelectedLanguage reads language.Culture from it.
            SetSelectedLanguage(SelectedLanguage);
        }

        #endregion

        /// <summary>
        /// STARTED sets MovementActive. Every end status clears it and forces MovementMode to
        /// NormalStop, which also stops DoAnfahrmomentCalculation from being called.
        /// </summary>
        private void SetMovementStatus(MovementStatus Status)
        {
            MovementStatus = Status;
            //The following code needs to run only once when a movement end condition is reached.
            switch (Status)
            {
                case MovementStatus.STARTED:
                    MovementActive = true;
                    break;
                case MovementStatus.IDLE:
                case MovementStatus.NORMALEND:
                case MovementStatus.STOPPED:
                case MovementStatus.ERROR:
                case MovementStatus.OFFLINE:
                case MovementStatus.NOREFERENCE:
                case MovementStatus.NOENABLE:
                case MovementStatus.NOSWITCH:
                case MovementStatus.EXCEPTION:
                    MovementActive = false;
                    LogEvent("Switching Movement: " + MovementMode + " -> " + MovementMode.NormalStop);
                    MovementMode = MovementMode.NormalStop;
                    break;
            }
        }

        /// <summary>
        /// Just a wrapper
        /// </summary>
        /// <param name="_Message"></param>
        /// <param name="_ErrorCode"></param>
        /// <param name="_ReportToUser"></param>
        /// <param name="_EventType"></param>
        internal void LogEvent(string _Message, int _ErrorCode = 0, bool _ReportToUser = false, LogType _EventType = LogType.Info, Exception ex = null)
        {
            // Debug, Info, Success and Warn obey ServiceLoggingMode. A level that is off returns
            // early, so LogMessage is not raised for it even when the caller asked to report to
            // the user.
            switch (_EventType)
            {
                case LogType.Debug:
                    if (ServiceLoggingMode.HasFlag(LoggingMode.Debug))
                        Log.Debug(_Message, ex);
                    else return;
                    break;
                case LogType.Info:
                    if (ServiceLoggingMode.HasFlag(LoggingMode.Info))
                        Log.Info(_Message, ex);
                    else return;
                    break;
                // Success has its own switch in ServiceLoggingMode but is written through
                // Log.Info.
                case LogType.Success:
                    if (ServiceLoggingMode.HasFlag(LoggingMode.Success))
                        Log.Info(_Message, ex);
                    else return;
                    break;
                case LogType.Warn:
                    if (ServiceLoggingMode.HasFlag(LoggingMode.Warn))
                        Log.Warn(_Message, ex);
                    else return;
                    break;
                // Error and Fatal are always logged, whatever ServiceLoggingMode says.
                case LogType.Error:
                    Log.Error(_Message, ex);
                    break;
                case LogType.Fatal:
                    Log.Fatal(_Message, ex);
                    break;
            }
            // The user event is raised only when _ReportToUser is true and the level was not
            // filtered out above.
            if(_ReportToUser) LogMessage?.Invoke(this, new LogMessageEventArgs { Message = _Message, ErrorCode = _ErrorCode, ReportToUser = _ReportToUser, EventType = _EventType, Exception = ex});
        }

        private void AddComObject(ComObjectType _ComObjectType,
                                                         Type _InVariableType,
                                                         Type _OutVariableType,
                                                         ComStatusFlags _Flags = 0,
                                                         ComUnitType _OutUnitType = ComUnitType.NONE,
                                                         short _Index = 0,
                                                         byte _SubIndex = 0,
                                                         int _Value = 0,
                                                         XMLCategory _Category = XMLCategory.NOCATEGORY,
                                                         ComObjectType _PointerID = default(ComObjectType))
        {
            // The register type comes from the numeric ID range, checked from the highest range
            // down. Above 16711680 gives None, above 327680 Profibus, above 65536 CAN, otherwise
            // Controller. For example, 70000 is CAN. A duplicate type throws from Dictionary.Add.
            if ((int)_ComObjectType > 16711680) ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.None, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
            else if ((int)_ComObjectType > 327680) ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.Profibus, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
            else if ((int)_ComObjectType > 65536) ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.CAN, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
            else ComObjects.Add(_ComObjectType, new ComObject(this, (int)_ComObjectType, RegisterType.Controller, _InVariableType, _OutVariableType, _OutUnitType, _Flags, _Index, _SubIndex, _Value, _Category, _PointerID));
        }

        /// <summary>
        /// Checks run in a fixed order: 0x01, then 0x02, then 0x04, then 0x08. When several switch
        /// flags are set, the first match wins, and 0x20 and 0x40 only choose the variant.
        /// </summary>
        private int GetReferenzMethode(int ReferenzFlags)
        {
            //INFO: this is responsible to convert the reference flags ID register, to attribute to the user selectable register at Referenzmethode
            //Since multiple flags represent one single variation, this routine is the easiest way. We don't need to calculate every time, but once
            //and only when the user changes his preferred reference type.
            //All hail to the god who invented bit-flags ^^

            //When the user selects homing, then next step is to discover flags done by the system, thereafter read from controller:
            //0x01 = any endswitch (negative, left endswitch has priority), also limit switches are internaly mapped to endswitches)
            //0x02 = any endswitch (positive, right endswitch has priority), also limit switches are internaly mapped to endswitches)
            //0x04 = reference switch
            //0x08 = zero pulse
            //0x10 = at positive endswitch(!) insted of any endswitch
            //0x20 = negative direction
            //0x40 = with switch position, else without switch position
            //Use those flags and compare with your selected homing method, the rest is straight forward
            if ((ReferenzFlags & 0x01) != 0 && (ReferenzFlags & 0x40) == 0) return (ReferenzFlags & 0x20) != 0 ? -18 : -17;
            else if ((ReferenzFlags & 0x01) != 0 && (ReferenzFlags & 0x40) != 0) return (ReferenzFlags & 0x20) != 0 ? -2 : -1;
            else if ((ReferenzFlags & 0x02) != 0 && (ReferenzFlags & 0x40) == 0) return (ReferenzFlags & 0x20) != 0 ? 18 : 17;
            else if ((ReferenzFlags & 0x02) != 0 && (ReferenzFlags & 0x40) != 0) return (ReferenzFlags & 0x20) != 0 ? 2 : 1;
            else if ((ReferenzFlags & 0x04) != 0 && (ReferenzFlags & 0x40) == 0) return (ReferenzFlags & 0x20) != 0 ? 23 : 27;
            else if ((ReferenzFlags & 0x04) != 0 && (ReferenzFlags & 0x40) != 0) return (ReferenzFlags & 0x20) != 0 ? 7 : 11;
            else if ((ReferenzFlags & 0x08) != 0) return 34; //Index Puls has no change type, pitty. LOS and SwitchNegativ switch negative instantly
            else return 0;
        }

        /// <summary>
        /// Builds the flag word for a method number. Exactly one of 0x10 and 0x20 is always set.
        /// </summary>
        private int GetReferenzFlags(int method)
        {
            //INFO: this is responsible to convert the user selectable register Referenzmethode, to the needed flags to execute the
            //homing routine inside the controller. All hail to the god who invented bit-flags ^^

            //The following flags are used:
            //0x01 = negative endswitch
            //0x02 = positive endswitch
            //0x04 = reference switch
            //0x08 = zero pulse
            //0x10 = set whenever 0x20 is not set
            //0x20 = negative direction
            //0x40 = with switch position, else without switch position
            int _RetVar = 0;

            // For example, method -17 gives 0x01 | 0x10 = 0x11.
            if (method == -17 || method == -18 || method == -1 || method == -2) _RetVar |= 0x01;
            if (method == 17 || method == 18 || method == 1 || method == 2) _RetVar |= 0x02;
            if (method == 23
             || method == 27
             || method == -23
             || method == -27
             || method == 7
             || method == 11
             || method == 8
             || method == 10
             || method == 12
             || method == 14
            ) _RetVar |= 0x04;
            if (method == 34) _RetVar |= 0x08;
            // Any method not in this list gets 0x10 instead. Method 0 and unknown values therefore
            // return 0x10.
            if (method == 2
             || method == 7
             || method == 18
             || method == 23
             || method == -23
             || method == 33
             || method == -2
             || method == -18
            ) _RetVar |= 0x20;
            else _RetVar |= 0x10;
            // For example, method 7 gives 0x04 | 0x20 | 0x40 = 0x64.
            if (method == -1
             || method == -2
             || method == 1
             || method == 2
             || method == 7
             || method == 11
             || method == 32
             || method == 33
            ) _RetVar |= 0x40;
            return _RetVar;
        }

        /// <summary>
        /// A unit with no gearbox data counts as a 1:1 reduction, so values pass through unchanged.
        /// </summary>
        private double GetGearReduction(int unitnr)
        {
            GearboxUnitData _Data = GetGearboxUnitData(unitnr);
            if (_Data != null) return _Data.GearReduction;
            else return 1;
        }

        private void PauseUpdating() { IsUpdatingInhibited = true; }

        /// <summary>
        /// Change events that were held back while updating was paused are raised here in order,
        /// and the backlog is then emptied.
        /// </summary>
        private void ResumeUpdating() { IsUpdatingInhibited = false; foreach (ComObjectType _Type in UpdateBacklog) { RaiseComObjectChangedEvent(_Type); } UpdateBacklog.Clear(); }

        /// <summary>
        /// The Dispose method finalize the object before beeing garbage collected. Normally you would need a destructor, but the Dispose pattern
        /// allows more performant garbage collection, since it splits the finalization process into two seperate queues for Objects with and without
        /// finalization functions.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing. Once disposed, Connect returns CommandFailed.
            if (!IsDisposed)
            {
                try
                {
                    // The stop flag is set before disconnecting, so the loop ends instead of
                    // starting a new connection attempt. The link is closed as Disconnect closes
                    // it: status OFFLINE and the Disconnected event.
                    StopThread = true;
                    if (Connection != null) OnStopConnection(Permanently: true);
                    if (ParametrierThread != null)
                    {
                        // The thread gets 500 ms to finish its current pass before Abort is used.
                        // Any exception here is swallowed so Dispose always completes.
                        if (!ParametrierThread.Join(500)) ParametrierThread.Abort();
                        ParametrierThread = null;
                    }
                }
                catch { }
                IsDisposed = true;
            }
        }

        #region Connection

        /// <summary>
        /// Uses the device information as string following a naming scheme to connect to the device
        /// Example: ConnectURL = "USB" + usbindex.ToString() + "|Serial" + comport.ToString() + "|UDP" + ipaddress + ":" + ipport.ToString()
        /// </summary>
        /// <param name="ConnectURL"></param>
        /// <returns></returns>
        public async Task<LogErrorCodes> ConnectAsync(string ConnectURL)
            => await TaskConverter.ToTaskAsync(() => Connect(ConnectURL)).ConfigureAwait(false);
        /// <summary>
        /// Uses the device information as string following a naming scheme to connect to the device
        /// Example: ConnectURL = "USB" + usbindex.ToString() + "|Serial" + comport.ToString() + "|UDP" + ipaddress + ":" + ipport.ToString()
        /// </summary>
        /// <param name="ConnectURL"></param>
        /// <returns></returns>
        public LogErrorCodes Connect(string ConnectURL)
        {
            // A URL that cannot be parsed gives method NONE and returns ConnectionLastTryFailed
            // before anything is disconnected.
            ConnectionURL url_encoded = ConnectionURL.Parse(ConnectURL);
            //If parsing of the url fails for any reason, don't try to connect to anything.
            if (url_encoded.ConnectMethod == ComDeviceType.NONE) return LogErrorCodes.ConnectionLastTryFailed;
            return Connect(
                ConnectMethod: url_encoded.ConnectMethod,
                UDP_IPAddress: url_encoded.IP,
                UDP_Port: url_encoded.Port,
                COMPort: url_encoded.COMPort,
                USBIndex: url_encoded.USBIndex
            );
        }

        /// <summary>
        /// Async Version of Connect()
        /// </summary>
        /// <param name="ConnectMethod">Device to attempt connection to. Use ComDeviceType.NONE for a disconnect only</param>
        /// <param name="UDP_IPAddress">UDP IP address to Connect to. Must be a valid device in the network</param>
        /// <param name="UDP_Port">UDP Port to Connect to. Default is 8802</param>
        /// <param name="COMPort">COM Port number of Serial Device. Use AUTO to attempt connection to any available port, except for COM1</param>
        /// <param name="USBIndex">USB Device Number to Connect to</param>
        /// <returns>An error code</returns>
        public async Task<LogErrorCodes> ConnectAsync(
            ComDeviceType ConnectMethod = ComDeviceType.AUTO,
            string UDP_IPAddress = "192.168.0.82",
            int UDP_Port = 8802,
            string COMPort = "AUTO",
            int USBIndex = 0
        ) => await TaskConverter.ToTaskAsync(() => Connect(
            ConnectMethod: ConnectMethod,
            UDP_IPAddress: UDP_IPAddress,
            UDP_Port: UDP_Port,
            COMPort: COMPort,
            USBIndex: USBIndex
        )).ConfigureAwait(false);

        /// <summary>
        /// Connect with ILMU
        /// </summary>
        /// <param name="ConnectMethod">Device to attempt connection to. Use valid ComDeviceType; just NONE will result in error -> disconnect!</param>
        /// <param name="UDP_IPAddress">UDP IP address to Connect to. Must be a valid device in the network</param>
        /// <param name="UDP_Port">UDP Port to Connect to. Default is 8802</param>
        /// <param name="COMPort">COM Port number of Serial Device. Use AUTO to attempt connection to any available port, except for COM1</param>
        /// <param name="USBIndex">USB Device Number to Connect to</param>
        /// <returns>An error code</returns>
        public LogErrorCodes Connect(
            ComDeviceType ConnectMethod = ComDeviceType.AUTO,
            string UDP_IPAddress = "192.168.0.82",
            int UDP_Port = 8802,
            string COMPort = "AUTO",
            int USBIndex = 0)
        {
            // Blocks the calling thread for up to CONNECT_TIMEOUT while the worker thread makes
            // the attempts.
            if (IsDisposed) return LogErrorCodes.CommandFailed;

            //Restart the worker thread, if it was killed/destroyed before
            ReStartThread();

            //Disconnect from current device, if a device is set or it is different from the new device
            if (
                ComStatus == ComStatus.CONNECTED && ConnectInfo.ConnectMethod != ConnectMethod
                || ConnectInfo.ConnectMethod != ComDeviceType.NONE
                || ConnectInfo.ConnectMethod == ComDeviceType.UDP && (ConnectInfo.IP != UDP_IPAddress || ConnectInfo.Port != UDP_Port)
                || ConnectInfo.ConnectMethod == ComDeviceType.RS232 && ConnectInfo.COMPort != COMPort
                || ConnectInfo.ConnectMethod == ComDeviceType.AUTO && (!(ConnectInfo.IP == UDP_IPAddress && ConnectInfo.Port == UDP_Port && ConnectInfo.USBIndex == USBIndex) || ConnectInfo.COMPort != COMPort)
            )
            {
                //Request disconnect from device
                ComStatus = ComStatus.OFFLINE;
                // Only the connection is closed here. Cached values are cleared later by
                // OnStopConnection when the new controller's serial number differs.
                Connection.Disconnect();
            }

            // Passing NONE reuses LastTriedDevice with the stored address and port. The RS232 and
            // UDP settings below still take the arguments passed in.
            if (ConnectMethod != ComDeviceType.NONE)
            {
                //Remember last Try, so its easy to reconnect to something
                LastTriedDevice = ConnectMethod;
                ConnectInfo.ConnectMethod = ConnectMethod;
                ConnectInfo.IP = UDP_IPAddress;
                ConnectInfo.Port = UDP_Port;
                ConnectInfo.COMPort = COMPort;
                ConnectInfo.USBIndex = USBIndex;
            }
            else
                ConnectInfo.ConnectMethod = LastTriedDevice;

            //Only accept something valid here. This can happen when called by a call that only wants to disconnect, since LastTriedDevice is not initialized (but required!)
            if (ConnectInfo.ConnectMethod == ComDeviceType.NONE)
                return LogErrorCodes.ConnectionAttemptFailed;

            //Update connection infos
            Connection.SetRS232Port(COMPort);
            // Port and address are set before the status becomes TRYCONNECTION, so the first
            // attempt by the worker thread uses them.
            Connection.SetUDPIPAddress(UDP_IPAddress, UDP_Port);

            //Initialize connection attempts
            ConnectionAttempts = 0;
            // The worker thread only tries to connect while the status is TRYCONNECTION. It also
            // resets the attempt counter above.
            if (ComStatus == ComStatus.OFFLINE)
                ComStatus = ComStatus.TRYCONNECTION;

            // The USB device type has no case here and logs an empty description.
            string _ConnectMethod = "";
            switch (ConnectInfo.ConnectMethod)
            {
                case ComDeviceType.AUTO:
                    _ConnectMethod = "USB: " + USBIndex + "|Serial: " + COMPort + "|UDP: " + UDP_IPAddress + ":" + UDP_Port;
                    break;
                case ComDeviceType.RS232:
                    _ConnectMethod = "Serial: " + COMPort;
                    break;
                case ComDeviceType.UDP:
                    _ConnectMethod = "UDP: " + UDP_IPAddress + ":" + UDP_Port;
                    break;
            }
            LogEvent("Connecting to ILMU via: " + _ConnectMethod , (int)LogErrorCodes.ConnectingToDevice);
            //Try to connect, but wait for a maximum of x ms
            DateTime _Time = DateTime.UtcNow;
            // Polls every 50 ms. The loop ends on success, when the third failed attempt sets the
            // status to OFFLINE, or at CONNECT_TIMEOUT.
            while (ComStatus == ComStatus.TRYCONNECTION && (DateTime.UtcNow - _Time).TotalMilliseconds < CONNECT_TIMEOUT)
            {
                Thread.Sleep(50);
            }
            // If the status is still TRYCONNECTION at the timeout, the worker thread keeps trying
            // in the background after this returns.
            if (ComStatus == ComStatus.CONNECTED) return LogErrorCodes.OK;
            else if (ComStatus == ComStatus.TRYCONNECTION) return LogErrorCodes.CommandTimeout;
            else return LogErrorCodes.ConnectionAttemptFailed;
        }

        /// <summary>
        /// Calls Controllercore Disconnect
        /// </summary>
        /// <returns>An error code</returns>
        public async Task<LogErrorCodes> DisconnectAsync() => await TaskConverter.ToTaskAsync(() => Disconnect()
        ).ConfigureAwait(false);

        /// <summary>
        /// Disable device communication
        /// </summary>
        public LogErrorCodes Disconnect()
        {
            // Objects are restored while the link is still open, before OnStopConnection closes
            // it.
            RestoreObjects();
            OnStopConnection(Permanently: true);
            try
            {
                StopThread = true;
                if (ParametrierThread != null)
                {
                    // If the thread does not end within 500 ms, CommandTimeout is returned and
                    // ParametrierThread keeps its reference. The next ReStartThread then sees a
                    // thread that is not stopped and does not start a new one.
                    if (!ParametrierThread.Join(500)) throw new Exception("ParametrierThread.Join timed out.");
                    ParametrierThread = null;
                }
            }
            catch
            {
                return LogErrorCodes.CommandTimeout;
            }
            return LogErrorCodes.OK;
        }

        #endregion

        #region XML

        /// <summary>
        /// Return the product xml file version
        /// </summary>
        /// <returns></returns>
        public int GetProductXMLVersion() { return obraVels.FileVersion; }

        /// <summary>
        /// Return a list of all supported motors from the product xml, if you want to know it.
        /// </summary>
        /// <returns></returns>
        public List<MotorData> GetMotorList()
        {
            // Clones are returned, so callers cannot change the shared product data.
            List<MotorData> _Return = new List<MotorData>();
            foreach (MotorData _i in obraVels.MotorList)
                _Return.Add(_i.Clone());
            return _Return;
        }

        /// <summary>
        /// Return a list of supported temperature sensors, as defined in the product xml, if you need it. Can also include controller temperature sensors. (x <= 1)
        /// </summary>
        /// <returns></returns>
        public List<TempSensorData> GetTempSensorList()
        {
            // Same as the motor list: entries are cloned so the product data stays unchanged.
            List<TempSensorData> _Return = new List<TempSensorData>();
            foreach (TempSensorData _i in obraVels.SensorList)
                _Return.Add(_i.Clone());
            return _Return;
        }

        #endregion
    }
}
