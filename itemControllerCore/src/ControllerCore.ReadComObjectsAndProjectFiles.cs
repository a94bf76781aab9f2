using item.Logger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Position functions
        /* SuccessorMode - use these ControllerCore functions to work with SuccessorMode in an abstract way
         * the only direct access to the controller would be to check the bits of each position */

        public LogErrorCodes SetPositionSuccessorMode(int PositionIndex, SuccessorMode mode)
        {
            PositionInfo pos = null;
            LogErrorCodes ret = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                LogEvent("SetPositionSuccessorMode: " + PositionIndex, 0, true, LogType.Debug);
                pos = GetCachedPosition(PositionIndex);

                // The position pointer must be written before the control word is read or written,
                // because the control word object always refers to whichever position the pointer
                // selects. The lock keeps other pointer users from moving it in between.
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return LogErrorCodes.NoWrite_ErrorReturned;
                uint newControlword = GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                // The raw control word is wrapped in a temporary PositionInfo so that only the
                // successor mode bits change and every other bit read from the controller is kept.
                PositionInfo newPosCNTRLinfo = new PositionInfo(TotalFeedConstant) { Controlword = (PositionControlword)newControlword };
                newPosCNTRLinfo.SuccessorMode = mode;
                newControlword = newPosCNTRLinfo.ControlwordInt32;
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD, newControlword));
                // The cache gets the new control word only if the write succeeded.
                if (ret == LogErrorCodes.OK) pos.ControlwordInt32 = newControlword;
            }
            // The event is raised outside the lock and with a clone, so handlers can call back
            // into pointer functions without deadlocking and cannot alter the cached entry.
            if (PositionChanged != null) PositionChanged(this, pos.Clone());
            return ret;
        }

        public async Task<PositionInfo> ReadPositionAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<PositionInfo>(() =>
            {
                return ReadPosition(PositionIndex);
            });
        }

        public PositionInfo ReadPosition(int PositionIndex)
        {
            PositionInfo cachedPos = GetCachedPosition(PositionIndex);
            // The cache is used only when the whole parameter set was read within
            // CacheValidIntervalInMins; otherwise every parameter is fetched again from the
            // controller.
            if ((DateTime.UtcNow - cachedPos.LastReadCompletely).TotalMinutes < CacheValidIntervalInMins)
            {
                return cachedPos.Clone();
            }

            return GetPositionFromController(PositionIndex);
        }

        /// <summary>
        /// quick function to read a positions validity and only read all parameters if the position is valid
        /// </summary>
        /// <returns>null if position is invalid, the parameter set otherwize</returns>
        public async Task<PositionInfo> ReadPositionIfValidAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<PositionInfo>(() =>
            {
                return ReadPositionIfValid(PositionIndex);
            });
        }
        /// <summary>
        /// quick function to read a positions validity and only read all parameters if the position is valid
        /// </summary>
        /// <returns>null if position is invalid, the parameter set otherwize</returns>
        public PositionInfo ReadPositionIfValid(int PositionIndex)
        {
            PositionInfo cachedPos = GetCachedPosition(PositionIndex);
            if ((DateTime.UtcNow - cachedPos.LastReadCompletely).TotalMinutes < CacheValidIntervalInMins)
            {
                if (cachedPos.IsInvalid) return null;
                return cachedPos.Clone();
            }
            else
            { // read only one variable
                lock (PointerAccessLocker)
                {
                    if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return null;
                    // If the read fails, GetValue falls back to -1, which is non-zero, so the
                    // position counts as valid and a full read follows.
                    cachedPos.Endpos = ReadComObjectFromController_Internal(ComObjectType.POSITIONENDH).GetValue<double>(-1);
                    cachedPos.LastReadEndpos = DateTime.UtcNow;
                    // An end position of 0 marks the position as invalid, and returning here skips
                    // the full parameter read.
                    if (cachedPos.Endpos == 0) return null;
                    // GetPositionFromController runs while the lock is still held, so the pointer
                    // stays on this position for the full read.
                    return GetPositionFromController(PositionIndex);
                }
            }
        }
        /// <summary>
        /// validity is "true" if both successors are different from position
        /// </summary>
        public async Task<bool> IsPositionValidAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<bool>(() =>
            {
                return IsPositionValid(PositionIndex);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// validity is "true" if both successors are different from position
        /// </summary>
        public bool IsPositionValid(int PositionIndex)
        {
            PositionInfo cachedPos = GetCachedPosition(PositionIndex);
            // This uses the end position timestamp, not LastReadCompletely, so a recent
            // validity-only read from ReadPositionIfValid is enough to answer from cache.
            if ((DateTime.UtcNow - cachedPos.LastReadEndpos).TotalMinutes < CacheValidIntervalInMins)
            {
                return !cachedPos.IsInvalid;
            }
            return GetIsPositionValidFromController(PositionIndex);
        }

        /// <summary>
        /// getter for REFERENCING POSITIONS
        /// </summary>
        /// <param name="PositionIndex">Index of Position</param>
        /// <param name="IncludeInvalidPositions">include positions that are invalid</param>
        /// <returns>list of referencing positions</returns>
        public async Task<List<int>> GetReferencingPositionsAsync(int PositionIndex, bool IncludeInvalidPositions = false)
        {
            return await TaskConverter.ToTaskAsync<List<int>>(() =>
            {
                return GetReferencingPositions(PositionIndex, IncludeInvalidPositions);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// getter for REFERENCING POSITIONS
        /// </summary>
        /// <param name="PositionIndex">Index of Position</param>
        /// <param name="IncludeInvalidPositions">include positions that are invalid</param>
        /// <returns>list of referencing positions</returns>
        public List<int> GetReferencingPositions(int PositionIndex, bool IncludeInvalidPositions = false)
        {
            List<int> referencingPositions = new List<int>();

            // Every position up to MAXPOSITIONS is checked, and each check can reach the
            // controller when its successor cache has expired, so the first call can be slow.
            for (int i = 0; i < MAXPOSITIONS; i++)
            {
                Tuple<uint, uint> succ = GetPositionSuccessors(i);
                if (succ.Item1 == PositionIndex || succ.Item2 == PositionIndex)
                {
                    // Validity is only checked for positions that actually reference the index,
                    // which saves controller reads for all other positions.
                    if (IncludeInvalidPositions || IsPositionValid(i))
                    {
                        referencingPositions.Add(i);
                    }
                }
            }
            return referencingPositions;
        }

        /// <summary>
        /// get the finito successors in a tuple: item1:= nextpos1, item2:= nextpos2
        /// </summary>
        /// <param name="PositionIndex">index of  position</param>
        /// <returns>success1 in item 1, succ2 in item2. If position is of type [Single(=0),Endless(=1),Slave(=2)] nextpos2 is always equal Item1</returns>
        public async Task<Tuple<uint, uint>> GetPositionSuccessorsAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<Tuple<uint, uint>>(() =>
            {
                return GetPositionSuccessors(PositionIndex);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// get the finito successors in a tuple: item1:= nextpos1, item2:= nextpos2
        /// </summary>
        /// <param name="PositionIndex">index of  position</param>
        /// <returns>success1 in item 1, succ2 in item2. If position is of type [Single(=0),Endless(=1),Slave(=2)] nextpos2 is always equal Item1</returns>
        public Tuple<uint, uint> GetPositionSuccessors(int PositionIndex)
        {
            PositionInfo cachedPos = GetCachedPosition(PositionIndex);
            if ((DateTime.UtcNow - cachedPos.LastReadSuccessor).TotalMinutes < CacheValidIntervalInMins)
            {
                return new Tuple<uint, uint>(cachedPos.Successor1, cachedPos.Successor2);
            }

            return GetPositionSuccessorsFromController(PositionIndex);
        }
        #endregion

        #region read/write Comobjects
        /* ReadComObjectFromController - use these ControllerCore functions to read ComObjects from the controller
         * FORCE_READ      - force reading from controller (no caching)
         * CACHED_READ     - use ControllerCore' internal cache (read parameters from controller once after increasing a counter (1,024 times currently))
         * PERIODIC_UPDATE - values that don't change (i.e. Productinfo) once after startup, values that change (i.e. Controlword or Actual speed) every loop
         */
        /// <summary>
        /// external read() functions, will update internal cache
        /// </summary>
        public async Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectType)
        {
            return await TaskConverter.ToTaskAsync<T>(() =>
            {
                return GetComObjectValue<T>(ObjectType);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// external read() functions, will update internal cache
        /// </summary>
        public T GetComObjectValue<T>(ComObjectType ObjectType)
        {
            ComObject obj = ReadComObjectFromController_Internal(ObjectType);
            if (obj == null)
            {
                throw new Exception("Trying to GetComObjectValue a Non Controller object");
            }
            return obj.GetValue<T>();
        }
        /// <summary>
        /// external read() functions, will update internal cache
        /// </summary>
        public async Task<object> GetComObjectValueAsync(ComObjectType ObjectType)
        {
            return await TaskConverter.ToTaskAsync<object>(() =>
            {
                return GetComObjectValue(ObjectType);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// external read() functions, will update internal cache
        /// </summary>
        public object GetComObjectValue(ComObjectType ObjectType)
        {
            ComObject obj = ReadComObjectFromController_Internal(ObjectType);
            if (obj == null)
            {
                throw new Exception("Trying to GetComObjectValue a Non Controller object");
            }
            return obj.GetValue();

        }
        /// <summary>
        /// external read functions --- CONVERTS IN A SPECIFIC WAY, direct read
        /// </summary>
        public async Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectType, ComUnitType Type)
        {
            return await TaskConverter.ToTaskAsync<T>(() =>
            {
                return GetComObjectValue<T>(ObjectType, Type);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// external read functions --- CONVERTS IN A SPECIFIC WAY, direct read
        /// </summary>
        public T GetComObjectValue<T>(ComObjectType ObjectType, ComUnitType Type)
        {
            ComObject obj = ReadComObjectFromController_Internal(ObjectType);
            if (obj == null) return default(T);
            T ret;
            // The unit type is swapped on the shared cached object only for this conversion and
            // then restored. This runs without a lock, so a concurrent reader of the same object
            // can see the temporary unit.
            if (Type != obj.OutUnitType)
            {
                ComUnitType saveType = obj.OutUnitType;
                obj.SetUnitType(Type);
                ret = obj.GetValue<T>();
                obj.SetUnitType(saveType);
            }
            else
            {
                ret = obj.GetValue<T>();
            }
            return ret;
        }

        /// <summary>
        /// external read functions --- CONVERTS IN A SPECIFIC WAY, direct read
        /// </summary>
        public async Task<string> GetComObjectTextAsync(ComObjectType ObjectType)
        {
            return await TaskConverter.ToTaskAsync<string>(() =>
            {
                return GetComObjectText(ObjectType);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// external read functions --- CONVERTS IN A SPECIFIC WAY, direct read
        /// </summary>
        public string GetComObjectText(ComObjectType ObjectType)
        {
            ComObject obj = ReadComObjectFromController_Internal(ObjectType);
            if (obj == null) return "";
            return obj.ToString();
        }

        /// <summary>
        /// ComObjects with pointer access (Positions):
        /// reads the specific ComObjectType after setting the ComObjectIndex with a standard index=0 (use an overloaded sister function to set specific value) 
        /// </summary>
        /// <param name="ObjectIndex">Pointer ComObject</param>
        /// <param name="ObjectNr">Readonly or Readwrite ComObject</param>
        public async Task<object> GetComObjectValueAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectNr)
        {
            return await TaskConverter.ToTaskAsync<object>(() =>
            {
                return GetComObjectValue(ObjectIndex, index, ObjectNr);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// ComObjects with pointer access (Positions): 
        /// reads the specific ComObjectType after setting the ComObjectIndex with a standard index=0 (use an overloaded sister function to set specific value) 
        /// </summary>
        /// <param name="ObjectIndex">Pointer ComObject</param>
        /// <param name="ObjectNr">Readonly or Readwrite ComObject</param>
        public object GetComObjectValue(ComObjectType ObjectIndex, int index, ComObjectType ObjectNr)
        {
            lock (PointerAccessLocker)
            {
                ComObject obj;
                // If the pointer type has no ComObject entry, no pointer is written and the read
                // returns whatever position the pointer currently selects.
                if (ComObjects.ContainsKey(ObjectIndex))
                {
                    LogErrorCodes res = WriteComObject(ComObjects[ObjectIndex], index);
                    if (res != LogErrorCodes.OK) return null;
                }
                obj = ReadComObjectFromController_Internal(ObjectNr);
                if (obj == null)
                {
                    throw new Exception("Trying to GetComObjectValue a Non Controller object");
                }
                return obj.GetValue();
            }
        }
        /// <summary>
        /// ComObjects with pointer access:
        /// reads the specific ComObjectType after setting the ComObjectIndex with a standard index=0 (use an overloaded sister function to set specific value) 
        /// </summary>
        /// <param name="ObjectIndex">Pointer ComObject</param>
        /// <param name="ObjectType">Readonly or Readwrite ComObject</param>
        public async Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
        {
            return await TaskConverter.ToTaskAsync<T>(() =>
            {
                return GetComObjectValue<T>(ObjectIndex, index, ObjectType);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// ComObjects with pointer access (Positions): use overloaded function to include index
        /// </summary>
        public T GetComObjectValue<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
        {
            lock (PointerAccessLocker)
            {
                ComObject obj;
                if (ComObjects.ContainsKey(ObjectIndex))
                {
                    LogErrorCodes res = WriteComObject(ComObjects[ObjectIndex], index);
                    if (res != LogErrorCodes.OK) return default(T);
                }
                obj = ReadComObjectFromController_Internal(ObjectType);
                if (obj == null)
                {
                    throw new Exception("Trying to GetComObjectValue a Non Controller object");
                }
                return obj.GetValue<T>();
            }
        }
        /// <summary>
        /// ComObjects with pointer access:
        /// reads the specific ComObjectType after setting the ComObjectIndex with a standard index=0 (use an overloaded sister function to set specific value) 
        /// </summary>
        /// <param name="ObjectIndex">Pointer ComObject</param>
        /// <param name="ObjectType">Readonly or Readwrite ComObject</param>
        public async Task<string> GetComObjectTextAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
        {
            return await TaskConverter.ToTaskAsync<string>(() =>
            {
                return GetComObjectText(ObjectIndex, index, ObjectType);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// ComObjects with pointer access:
        /// reads the specific ComObjectType after setting the ComObjectIndex with a standard index=0 (use an overloaded sister function to set specific value) 
        /// </summary>
        /// <param name="ObjectIndex">Pointer ComObject</param>
        /// <param name="ObjectType">Readonly or Readwrite ComObject</param>
        public string GetComObjectText(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
        {
            lock (PointerAccessLocker)
            {
                ComObject obj;
                if (ComObjects.ContainsKey(ObjectIndex))
                {
                    LogErrorCodes res = WriteComObject(ComObjects[ObjectIndex], index);
                    if (res != LogErrorCodes.OK) return "";
                }
                obj = ReadComObjectFromController_Internal(ObjectType);
                if (obj == null) return "";
                return obj.ToString();
            }
        }

        /// <summary>
        /// ComObjects from Registers that aren't listed in ComObjectType - usually advanced registers 
        /// </summary>
        /// <param name="Index">16-bit index without MSB</param>
        /// <param name="SubIndex">8-bit subindex</param>
        public async Task<int> GetComObjectValueAsync(int Index, int SubIndex)
        {
            return await TaskConverter.ToTaskAsync<int>(() =>
            {
                return GetComObjectValue(Index, SubIndex);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// ComObjects from Registers that aren't listed in ComObjectType - usually advanced registers 
        /// </summary>
        /// <param name="Index">16-bit index without MSB</param>
        /// <param name="SubIndex">8-bit subindex</param>
        public int GetComObjectValue(int Index, int SubIndex)
        {
            // determine registertype by checking the index range
            RegisterType RegType = RegisterType.Controller;
            // Indices from 0x1000 upward are read as CAN registers; lower ones are read as
            // controller registers.
            if (Index >= 0x1000)
            {	// CAN-Register
                RegType = RegisterType.CAN;
            }

            // read value from connection and return result
            int result = 0;
            int readSuccess = Connection.ReadComObjectFromController(RegType, 'R', Index, SubIndex, ref result);

            // Connection result codes: 1 means success, 0 means connection failure (logged only
            // while connected), 2 means a controller error, 3 and anything else mean an unknown
            // error. Every failure returns 0, which callers cannot tell apart from a real value of
            // 0.
            if (readSuccess == (int)ParametrierResult.PARAMETRIER_OK)
            {
                LogEvent(string.Format("Read: {0}:{1} = {2}", Index.ToString(), SubIndex.ToString(), result.ToString()), (int)LogErrorCodes.ReadCompleted, false, LogType.Debug);
                return result;
            }
            else if (readSuccess == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
            {
                if (IsConnected)
                {
                    LogEvent(string.Format("ComObject: 0x{0:X4}:{1} - Unable to read - Connection failed", Index, SubIndex), 17, true, LogType.Error);
                }
            }
            else if (readSuccess == (int)ParametrierResult.PARAMETRIER_ERROR)
            {
                ComError comError = (ComError)GetConnectionErrorValue();
                LogEvent(string.Format("ComObject: 0x{0:X4}:{1} - Unable to read - Error: {2}", Index, SubIndex, comError.ToString()), 18, true, LogType.Error);
            }
            else if (readSuccess == (int)ParametrierResult.PARAMETRIER_UNKNOWN_ERROR)
            {
                ComError comError = (ComError)GetConnectionErrorValue();
                LogEvent(string.Format("ComObject: 0x{0:X4}:{1} - Unable to read - Unknown error: {2}", Index, SubIndex, comError.ToString()), 19, true, LogType.Error);
            }
            else
            {
                LogEvent(string.Format("ComObject: 0x{0:X4}:{1} - Unable to read - Unknown error.", Index, SubIndex), 19, true, LogType.Error);
            }
            return 0;
        }

        /// <summary>
        /// reads only unit type from cache (doesnt update it)
        /// </summary>
        public string GetComObjectUnit(ComObjectType ObjectNr)
        {
            ComObject obj = Get(ObjectNr);
            if (obj != null)
            {
                return ComObject.GetUnit(obj.OutUnitType, true);
            }
            return "";
        }

        public async Task<ComObjectValue> GetComObjectAsync(ComObjectType ObjectType)
        {
            return await TaskConverter.ToTaskAsync<ComObjectValue>(() =>
            {
                return GetComObject(ObjectType);
            }).ConfigureAwait(false);
        }

        public ComObjectValue GetComObject(ComObjectType ObjectType)
        {
            // A type that ReadComObjectFromController_Internal returns as null causes a
            // NullReferenceException here rather than the explicit exception thrown by
            // GetComObjectValue.
            return ReadComObjectFromController_Internal(ObjectType).Clone();
        }

        public void Subscribe(List<SubscriptionRequest> RequestedSubscriptions)
        {
            foreach (var sub in RequestedSubscriptions)
            {
                Subscribe(sub);
            }
        }

        public void Unsubscribe(List<ComObjectType> ComObjectList)
        {
            foreach (var com in ComObjectList)
            {
                Unsubscribe(com);
            }
        }

        public void Subscribe(SubscriptionRequest RequestedSubscription)
        {
            lock (SubscriptionLocker)
            {
                RequestedSubscription.ComObjectPtr = Get(RequestedSubscription.ComObject);
                // A POSL-unit object is redirected to the object just before it in the enum, so
                // the subscription is stored under that preceding type and not under the requested
                // one.
                if (RequestedSubscription.ComObjectPtr != null && RequestedSubscription.ComObjectPtr.OutUnitType == ComUnitType.POSL)
                {
                    RequestedSubscription.ComObject = RequestedSubscription.ComObject - 1;
                    RequestedSubscription.ComObjectPtr = Get(RequestedSubscription.ComObject);
                }
                if (RequestedSubscription.ComObjectPtr != null)
                {
                    SubscribedComObjects[RequestedSubscription.ComObject] = RequestedSubscription;
                    // The queue keeps each type only once; subscribing again just replaces the
                    // stored request.
                    if (!SubscribedComObjectQueue.Contains(RequestedSubscription.ComObject)) SubscribedComObjectQueue.Add(RequestedSubscription.ComObject);
                }
            }
        }

        public void Unsubscribe(ComObjectType ComObject)
        {
            lock (SubscriptionLocker)
            {
                SubscribedComObjects.Remove(ComObject);
                SubscribedComObjectQueue.Remove(ComObject);
                // The round-robin index resets to 0 because removing an entry can leave the old
                // index past the end of the queue.
                NextUpdatedSubscribedComObject = 0;
            }
        }

        public bool IsSubscribed(ComObjectType ComObject)
        {
            lock (SubscriptionLocker)
            {
                return SubscribedComObjects.ContainsKey(ComObject);
            }
        }

        public void SubscribeToTelegram()
        {
            SubscribedToTelegram = true;
        }

        public void UnsubscribeFromTelegram()
        {
            SubscribedToTelegram = false;
        }
        #endregion

        #region IMD Persistence
        /// <summary>
        /// builtin function to un-XML iMD files
        /// allows importing  of productinfo, controllersettings, positions and application parameters (parts)
        /// </summary>
        public async Task<LogErrorCodes> LoadiMSiMDFileAsync(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return LoadiMSiMDFile(Filename, ProductInfo, ControllerSettings, Positions);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// builtin function to un-XML iMD files
        /// allows importing  of productinfo, controllersettings, positions and application parameters (parts)
        /// </summary>
        public LogErrorCodes LoadiMSiMDFile(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
        {
            double version = IdentifyIMDVersion(Filename);
            // If the version cannot be detected, 9999999 is used so the switch falls through to
            // the default, V2 parser.
            if (version == -1)
            {
                LogEvent("LoadConfigurationFile failed - Version not detected. Defaulting to newest supported version and trying to import.", (int)LogErrorCodes.IMD_IMS_Read_VersionNotDetected, true, LogType.Warn);
                version = 9999999;
            }
            LogErrorCodes ret = LogErrorCodes.OK;

            // The version is truncated to an integer, so 2.5 is handled as 2 and 1.9 as 1.
            switch ((int)version)
            {
                case 1:
                    IMDFile_V1 d1;
                    ret = IMDFile_V1.DeserializeFromXML(this, Filename, out d1);
                    if (ret == LogErrorCodes.OK && d1 != null)
                    {
                        ret = ProcessIMDv1Data(d1, ProductInfo, ControllerSettings, Positions);
                    }
                    break;
                case 2:
                default:
                    IMDFile_V2 d2;
                    ret = IMDFile_V2.DeserializeFromXML(this, Filename, out d2);
                    // Project name and comment are taken whenever d2 exists, even if
                    // deserialization returned an error; the data itself is applied only when the
                    // result is OK.
                    if (d2 != null)
                    {
                        ProjectName = d2.Project.name;
                        ProjectComment = d2.Project.comment;
                        if (ret == LogErrorCodes.OK && d2 != null)
                        {
                            ret = ProcessIMDv2Data(d2, ProductInfo, ControllerSettings, Positions);
                        }
                    }
                    break;
            }
            return ret;
        }

        private double IdentifyIMDVersion(string Filename)
        {
            int ret = -1;
            // A file that cannot be opened, or that is not valid XML, throws from here; only a bad
            // FileVersion attribute value is caught and turned into -1.
            using (FileStream fs = File.OpenRead(Filename))
            {
                var doc = XDocument.Load(fs);
                var xVers = doc.XPathSelectElement("/item_C_Series/Version");
                if (xVers != null)
                { // v1 documents has element "Version"
                    return 1;
                }
                xVers = doc.XPathSelectElement("/iMDFile");
                if (xVers != null)
                { // v2 documents has attribute file version in root element
                    try
                    {
                        double version = double.Parse(xVers.Attribute("FileVersion").Value, CultureInfo.InvariantCulture);
                        return version;
                    }
                    catch { } // error on (double) cast possible
                }
            }
            return ret;
        }

        private LogErrorCodes ProcessIMDv1Data(IMDFile_V1 Data, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            // Periodic updating is paused so that background reads do not move the position
            // pointer or overwrite values while the import writes. ResumeUpdating runs after the
            // catch, so it is reached on every path.
            PauseUpdating();
            try
            {
                #region DeviceSetFactoryValuesAndReset
                // A factory reset runs first, so that only values present in the file differ from
                // the defaults.
                if (ProductInfo) SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset);
                #endregion

                #region ProjectName&Comment
                if (!String.IsNullOrWhiteSpace(Data.iMD.Project.name)) ProjectName = Data.iMD.Project.name;
                else ProjectName = "MotionSoft Project";
                if (!String.IsNullOrWhiteSpace(Data.iMD.Project.comment)) ProjectComment = Data.iMD.Project.comment;
                else ProjectComment = "";
                #endregion

                #region ProductInfo
                if (ProductInfo)
                {
                    // The feed constant must be set before the product numbers, because the
                    // hardware limits and velocity limits derived from them depend on it.
                    TotalFeedConstant = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.FEEDCONSTANT, (int)Data.iMS.ApplicationParameters.TotalFeedConstant, 0);
                    // basic settings again with correct feedconstant
                    // required for hwlimits (inputdevice) & velocitylimits (speed)
                    Get(ComObjectType.PRODNOGEARBOX).SetValue(Data.iMS.ApplicationParameters.ProductNumber_Gearbox, false);
                    Get(ComObjectType.PRODNOLINEARUNIT).SetValue(Data.iMS.ApplicationParameters.ProductNumber_LinearUnit, false);
                    Get(ComObjectType.PRODNOMOTOR).SetValue(Data.iMS.ApplicationParameters.ProductNumber_Motor, false);
                    SetBasicComponentSetup(Data.iMS.ApplicationParameters.ProductNumber_Gearbox, Data.iMS.ApplicationParameters.ProductNumber_LinearUnit, Data.iMS.ApplicationParameters.ProductNumber_Motor, GetComObjectValue<int>(ComObjectType.PRODNOTEMPSENSOR), GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH));
                }
                #endregion

                #region ControllerSettings
                if (ControllerSettings)
                {
                    // only use set values that are in the comobject-list
                    foreach (var com in Data.iMS.ComObjects.Values)
                    {
                        try
                        {
                            // Entries with an unknown ID or a non-integer value throw and are
                            // skipped one by one, so one bad entry does not stop the rest of the
                            // import.
                            Get((ComObjectType)com.ID).SetValueFromController(int.Parse(com.Value), false);
                            WriteComObject((ComObjectType)com.ID);
                        }
                        catch { }
                    }
                }
                #endregion

                #region Positions
                if (Positions)
                {
                    lock (PointerAccessLocker)
                    {
                        foreach (IMDFile_V1.ControllerPositionInfo Position in Data.iMS.Positions)
                        {
                            PositionInfo pos = PositionInfo.CreateFromControllerPosition(Position.Index, Position, TotalFeedConstant, TorqueConstant);
                            PositionData[Position.Index] = pos;
                            WritePositionData(pos.Index, pos, false);
                        }
                    }
                }
                #endregion
                if (ProductInfo | ControllerSettings)
                { // if Product needs specific settings for Position sizes/speed/.. do this after loading positions
                  // if Controller (CAN/Profibus) requires specific settings for Inputs, .. do this after loading positions
                    CheckObjects();
                }
                ClearWarningsAndErrors();

                // SaveData persists the imported values. A device reset follows only when product
                // info was imported, so the new components take effect.
                SendDeviceCommandToController(IlmuCmd.SaveData);
                if (ProductInfo) SendDeviceCommandToController(IlmuCmd.DeviceReset);
            }
            catch (Exception ex)
            {
                LogEvent("Importing iMD/iMS file failed", (int)LogErrorCodes.NoWrite_UnknownError, true, LogType.Error, ex);
                ret = LogErrorCodes.NoWrite_UnknownError;
            }
            ResumeUpdating();
            return ret;
        }

        /// <summary>
        /// builtin function to XML write iMD files
        /// </summary>
        public async Task<LogErrorCodes> SaveiMSiMDFileAsync(string Filename, int Version = 2)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SaveiMSiMDFile(Filename, Version);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// builtin function to XML write iMD files
        /// </summary>
        public LogErrorCodes SaveiMSiMDFile(string Filename, int Version = 2)
        {
            // All objects are refreshed first so that the written file reflects the controller's
            // current state rather than stale cache.
            LoadAllComObjectsFromController(true); // reduce forcereads to parameters that are not monitored
            LogErrorCodes ret = LogErrorCodes.OK;
            switch (Version)
            {
                case 1:
                    ret = IMDFile_V1.SerializeCurrentStateToXML(this, Filename);
                    break;
                case 2:
                    ret = IMDFile_V2.SerializeCurrentStateToXML(this, Filename);
                    break;
                default:
                    LogEvent("SaveConfigurationFile failed - Version not supported. Defaulting to newest supported version and saving.", (int)LogErrorCodes.IMD_IMS_Write_UnsupportedVersion, true, LogType.Warn);
                    ret = IMDFile_V2.SerializeCurrentStateToXML(this, Filename);
                    // On an unsupported version, the file is still written as V2, but the caller
                    // gets a distinct code to show that the requested version was ignored.
                    if (ret == LogErrorCodes.OK) return LogErrorCodes.IMD_IMS_Write_UnsupportedVersion;
                    break;
            }
            return ret;
        }


        /// <summary>
        /// command controller to read settings from its SD
        /// </summary>
        public async Task<LogErrorCodes> ReadFromSDCardAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return ReadFromSDCard();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// command controller to read settings from its SD
        /// </summary>
        public LogErrorCodes ReadFromSDCard()
        {
            return SendDeviceCommandToController(IlmuCmd.ReadFromSD);
        }
        /// <summary>
        /// command controller to write settings to its SD
        /// </summary>
        public async Task<LogErrorCodes> SaveToSDCardAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SaveToSDCard();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// command controller to write settings to its SD
        /// </summary>
        public LogErrorCodes SaveToSDCard()
        {
            return SendDeviceCommandToController(IlmuCmd.SaveToSD);
        }
        #endregion

        #region FWdownload
        /// <summary>
        /// Controls for value: &lt; 0: cancelled, =0: return current status, &gt;0 currently unused
        /// </summary>
        public int FirmwareDownloadControl(int Control)
        {
            // While the method waits for the boot loader after a download, the count is -1, so a
            // status poll can tell that phase apart from the line upload.
            if (Control == 0) return DownloadLineCnt;
            else if (Control < 0) DownloadCancelled = true;
            return 0;
        }
        public int FirmwareDownload(string Filename)
        {
            PauseUpdating();
            int result = 0;
            try
            {
                DownloadLineCnt = 0;
                DownloadCancelled = false;
                bool baudchanged = false;
                using (StreamReader s = new StreamReader(Filename))
                {
                    if (ConnectInfo.ConnectMethod == ComDeviceType.UDP) Connection.SetUDPForwardMessageMode(true);
                    string line;
                    while (!DownloadCancelled && (line = s.ReadLine()) != null)
                    {
                        // Only the first line gets the handshake: clear the buffers, cancel any
                        // forward in progress, and send the S0 header record. All later lines go
                        // as plain S-records.
                        if (DownloadLineCnt == 0)
                        {
                            while (true) // using this  while - jumptarget in case Comport-connection is down, send again
                            {
                                Connection.ClearConnection(); // empty receive/transmit buffers before comand
                                result = Connection.SendForwardCancel();
                                // If the first cancel fails over RS232, the boot baud rate is set
                                // once at 9600 and the link switches to 115200, then the cancel is
                                // retried. baudchanged limits this to one retry.
                                if (result == -1 && !baudchanged)
                                {
                                    if (ConnectInfo.ConnectMethod == ComDeviceType.RS232)
                                    {
                                        Connection.SetBaudrate(9600);
                                        Connection.SetBootBaudrate();
                                        Connection.SetBaudrate(115200);
                                        baudchanged = true;
                                        continue; // try again
                                    }
                                }
                                break; // do not try again
                            }
                            if ((result = Connection.SendS0Record(line)) != 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            if ((result = Connection.SendSRecord(line)) != 0)
                            {
                                break;
                            }
                        }
                        DownloadLineCnt++;
                    }
                    if (DownloadCancelled)
                    {
                        result = Connection.SendForwardCancel();
                    }
                    else if (result == 0 && DownloadLineCnt > 0)
                    {
                        result = Connection.SendForwardEnd();

                        if (ConnectInfo.ConnectMethod == ComDeviceType.RS232) Connection.SetBaudrate(9600);

                        int tries = 0;
                        DownloadLineCnt = -1;
                        // The boot state is polled about once a second for at most 29 tries, and
                        // reconnects each time because the device restarts after the download.
                        while (!DownloadCancelled && ++tries < 30)
                        {
                            Thread.Sleep(1000);
                            Connection.Connect(ComDeviceType.NONE);
                            Connection.ClearConnection(); // empty receive/transmit buffers before comand
                            if (Connection.GetBoot())
                            {
                                break;
                            }
                        }
                        // A device that never reported its boot state is reported as -1.
                        if (tries >= 30) result = -1;
                        DownloadLineCnt = 0;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during the download is reported as -2. The cleanup below still
                // runs, so UDP forward mode is turned off and updating resumes.
                result = -2;
            }
            try
            {
                if (ConnectInfo.ConnectMethod == ComDeviceType.UDP) Connection.SetUDPForwardMessageMode(false);
                // The firmware version objects are read again so the cache shows the newly
                // installed version.
                ReadComObjectFromController_Internal(ComObjectType.FWVERSION);
                ReadComObjectFromController_Internal(ComObjectType.FWREVISION);
                ReadComObjectFromController_Internal(ComObjectType.FWSUBREVISION);
            }
            catch (Exception) { }
            ResumeUpdating();
            return result;
        }

        public async Task<LogErrorCodes> SetCANFeedConstantAsync(double FeedConstant)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetCANFeedConstant(FeedConstant);
            }).ConfigureAwait(false);
        }

        public LogErrorCodes SetCANFeedConstant(double FeedConstant)
        {
            Int32 CountNum;
            Int32 SpeedNum;
            Int32 AccelNum;
            UInt32 CountDiv;
            UInt32 SpeedDiv;
            UInt32 AccelDiv;

            Byte CANPosUnit = (Byte)Get(ComObjectType.CANPOSUNITS).GetValue<uint>();
            Byte CANSpeedUnit = (Byte)Get(ComObjectType.CANSPEEDUNITS).GetValue<uint>();
            Byte CANAccelUnit = (Byte)Get(ComObjectType.CANACCELUNITS).GetValue<uint>();

            UInt32 CANAbTrieb = ComObjects[ComObjectType.CANABTRIEB].GetValue<uint>();

            // The stored decimal counts are negated before GetCANFactors turns them into a
            // multiplier and a decimal count.
            SByte CANPosDecimals = (SByte)(-ComObjects[ComObjectType.CANPOSDECIMALS].GetValue<int>());
            SByte CANSpeedDecimals = (SByte)(-ComObjects[ComObjectType.CANSPEEDDECIMALS].GetValue<int>());
            SByte CANAccelDecimals = (SByte)(-ComObjects[ComObjectType.CANACCELDECIMALS].GetValue<int>());

            Int32 GearRatio = (int)CurrentGearbox.GearReduction;

            int unitmul;
            int decimals;

            // Set CAN Position unit with selected decimals
            GetCANFactors(CANPosDecimals, out unitmul, out decimals);
            // Position, speed and acceleration numerators use the scale factors 65536, 4096 and
            // 256 times the gear ratio and the decimal multiplier, all in Int32. Example: gear
            // ratio 10 with multiplier 1000 gives 10*65536*1000 = 655,360,000, close to the Int32
            // limit, so a larger ratio or multiplier would overflow before Reduce runs.
            CountNum = GearRatio * 65536 * unitmul;
            CountDiv = GetCANDivisor(CANPosUnit, CANAbTrieb, decimals, FeedConstant);
            Reduce(ref CountNum, ref CountDiv);

            // Set CAN Speed unit with selected decimals
            GetCANFactors(CANSpeedDecimals, out unitmul, out decimals);
            SpeedNum = GearRatio * 4096 * unitmul;
            // The speed and acceleration divisors are also built from the position unit byte, not
            // from the speed or acceleration unit.
            SpeedDiv = GetCANDivisor(CANPosUnit, CANAbTrieb, decimals, FeedConstant);
            // Unit code 209 multiplies the speed numerator by 60, and unit codes 225 and 226 below
            // scale the acceleration numerator or divisor by 60; these codes are compared as raw
            // bytes read from the unit objects.
            if (CANSpeedUnit == 209) SpeedNum = SpeedNum * 60;
            Reduce(ref SpeedNum, ref SpeedDiv);

            // Set CAN Acceleration unit with selected decimals
            GetCANFactors(CANAccelDecimals, out unitmul, out decimals);
            AccelNum = GearRatio * 256 * unitmul;
            AccelDiv = GetCANDivisor(CANPosUnit, CANAbTrieb, decimals, FeedConstant);
            if (CANAccelUnit == 225) AccelNum = AccelNum * 60;
            if (CANAccelUnit == 226) AccelDiv = AccelDiv * 60;
            Reduce(ref AccelNum, ref AccelDiv);

            // Write all changes to controller
            LogErrorCodes CANWriteErrors = WriteComObject(ComObjectType.CANANTRIEB, GearRatio);
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANPOSFACTORNUMERATOR, CountNum));
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANPOSFACTORDIVISOR, CountDiv));
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANSPEEDFACTORNUMERATOR, SpeedNum));
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANSPEEDFACTORDIVISOR, SpeedDiv));
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANACCELFACTORNUMERATOR, AccelNum));
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANACCELFACTORDIVISOR, AccelDiv));

            // Calculate CAN (pre gearbox) feed constant and set [(x/y) x>1, y>1]
            int numerator = 1;
            UInt32 divisor = 1;
            GetNumDivfromFeedConstant(FeedConstant, ref numerator, ref divisor);
            WriteComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, (UInt32)numerator);
            WriteComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, divisor);
            // The same two values are written a second time and only this second pair of results
            // is merged into the returned error code, so a failure in the first pair is not
            // reported.
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, (UInt32)numerator));
            ExecuteAndMergeError(ref CANWriteErrors, WriteComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, divisor));

            // re-read Feedconstant from cache	
            UInt32 readnumerator = GetComObjectValue<UInt32>(ComObjectType.CANFEEDCONSTANTNUMERATOR);
            UInt32 readdivisor = GetComObjectValue<UInt32>(ComObjectType.CANFEEDCONSTANTDIVISOR);
            // The cached numerator is clamped to at least 1 and a zero divisor is treated as 1, so
            // the stored feed constant is never zero or infinite. Example: numerator 0 and divisor
            // 0 give 1/1 = 1.
            CANFeedConstant = Math.Max(1, (double)readnumerator) / ((readdivisor == 0) ? 1 : readdivisor);

            return CANWriteErrors;
        } // SetCANFeedConstant

        public async Task<LogErrorCodes> SetProfibusFeedConstantAsync(double FeedConstant)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetProfibusFeedConstant(FeedConstant);
            }).ConfigureAwait(false);
        }

        public LogErrorCodes SetProfibusFeedConstant(double FeedConstant)
        {
            // calculate value & write
            int numerator = 1;
            UInt32 divisor = 1;
            GetNumDivfromFeedConstant(FeedConstant, ref numerator, ref divisor);
            LogErrorCodes result = LogErrorCodes.OK;
            WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, numerator);
            WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, (int)divisor);
            // Only this second pair of writes feeds the returned result; the first pair's return
            // values are discarded.
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, numerator));
            ExecuteAndMergeError(ref result, WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, (int)divisor));

            int readnumerator = GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR);
            int readdivisor = GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR);
            // Same clamp as for CAN: numerator at least 1, a zero divisor replaced by 1.
            ProfibusFeedConstant = Math.Max(1, (double)readnumerator) / ((readdivisor == 0) ? 1 : readdivisor);
            return result;
        }
        #endregion
    }
}
