/*
 * Provides catalogue lookups, current-device data, hardware detection, bus and error housekeeping,
 * and polling waits for the controller class. Catalogue getters read the lists held by obraVels
 * and hand out the result of Clone() for each entry instead of the stored object. Detection
 * methods serialize on DetectionLocker, call Disconnect, run under
 * ControllerCoreMode.JustWatching_ReadOnly and restore the previous ServiceMode in finally. Wait
 * methods poll a controller value every 50 ms until a flag condition or TimeoutMS is reached. Many
 * methods have an Async twin that runs the blocking version through TaskConverter.ToTaskAsync with
 * ConfigureAwait(false).
 */
using item.Logger;
using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Threading;
using System.Reflection;
using item.Translation;
using System.Threading.Tasks;

namespace item.ControllerCore
{
	#region Controller
	#region Interface
	/// <summary>
	/// Bibliothek für Zugriff auf ILMU-Hardware.
	/// </summary>
	public sealed partial class ControllerCore : IControllerCore, IDisposable
	{
		/// <summary>
		/// Builds a new list holding Clone() of every entry in obraVels.LimitSwitchList, in source
		/// order; an empty source gives an empty list. The next four list getters follow the same
		/// pattern for their own catalogue lists.
		/// </summary>
		public List<LimitSwitchData> GetLimitSwitchList()
		{
			List<LimitSwitchData> ret = new List<LimitSwitchData>();
			foreach (LimitSwitchData item in obraVels.LimitSwitchList)
			{
				ret.Add(item.Clone());
			}
			return ret;
		}

		public List<ModuleData> GetModuleList()
		{
			List<ModuleData> ret = new List<ModuleData>();
			foreach (ModuleData item in obraVels.ModuleList)
			{
				ret.Add(item.Clone());
			}
			return ret;
		}

		public List<ControllerData> GetControllerList()
		{
			List<ControllerData> ret = new List<ControllerData>();
			foreach (ControllerData item in obraVels.ControllerList)
			{
				ret.Add(item.Clone());
			}
			return ret;
		}

		public List<LinearUnitData> GetLinearUnitList()
		{
			List<LinearUnitData> ret = new List<LinearUnitData>();
			foreach (LinearUnitData item in obraVels.LinearUnitList)
			{
				ret.Add(item.Clone());
			}
			return ret;
		}

		public List<GearboxUnitData> GetGearboxList()
		{
			List<GearboxUnitData> ret = new List<GearboxUnitData>();
			foreach (GearboxUnitData item in obraVels.GearboxUnitList)
			{
				ret.Add(item.Clone());
			}
			return ret;
		}

		/// <summary>
		/// Returns a clone of the first motor whose ProductNumber equals MotorNr, or null when none
		/// matches. Any exception thrown during the lookup is swallowed and also yields null, so
		/// null does not tell a missing entry apart from a failure. The query is enumerated twice,
		/// once by Count() and once by First().
		/// </summary>
		public MotorData GetMotorData(int MotorNr)
		{
			try
			{
				var list = from x in obraVels.MotorList where x.ProductNumber == MotorNr select x;

				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Same lookup as GetMotorData, over obraVels.SensorList by ProductNumber; null on no match
		/// or on any exception.
		/// </summary>
		public TempSensorData GetTempSensorData(int SensorNr)
		{
			try
			{
				var list = from x in obraVels.SensorList where x.ProductNumber == SensorNr select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// Private overload that matches on Name with ordinal, case-sensitive string equality
		/// instead of ProductNumber; null on no match or exception.
		/// </summary>
		private TempSensorData GetTempSensorData(string SensorName)
		{
			try
			{
				var list = from x in obraVels.SensorList where x.Name == SensorName select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// First limit switch with the given ProductNumber, cloned; null on no match or exception.
		/// </summary>
		public LimitSwitchData GetLimitSwitchData(int LimitSwitchNr)
		{
			try
			{
				var list = from x in obraVels.LimitSwitchList where x.ProductNumber == LimitSwitchNr select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// First module with the given ProductNumber, cloned; null on no match or exception.
		/// </summary>
		public ModuleData GetModuleData(int ModuleNr)
		{
			try
			{
				var list = from x in obraVels.ModuleList where x.ProductNumber == ModuleNr select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}
		/// <summary>
		/// First controller entry with the given ProductNumber, cloned; null on no match or
		/// exception.
		/// </summary>
		public ControllerData GetControllerData(int ControllerNr)
		{
			try
			{
				var list = from x in obraVels.ControllerList where x.ProductNumber == ControllerNr select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}
		/// <summary>
		/// First linear unit with the given ProductNumber, cloned; null on no match or exception.
		/// </summary>
		public LinearUnitData GetLinearUnitData(int LinearUnitNr)
		{
			try
			{
				var list = from x in obraVels.LinearUnitList where x.ProductNumber == LinearUnitNr select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}
		/// <summary>
		/// First gearbox unit with the given ProductNumber, cloned; null on no match or exception.
		/// </summary>
		public GearboxUnitData GetGearboxUnitData(int GearboxUnitNr)
		{
			try
			{
				var list = from x in obraVels.GearboxUnitList where x.ProductNumber == GearboxUnitNr select x;
				if (list.Count() > 0)
				{
					return list.First().Clone();
				}
				else
				{
					return null;
				}
			}
			catch (Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// The server object is created and its four event handlers attached only on the first
		/// call, so repeated start calls do not subscribe the handlers twice; StartDHCPServer on
		/// the instance is still invoked every time.
		/// </summary>
		public void StartDHCPServer()
		{
			if (this.DHCPServer == null)
			{
				DHCPServer = new DHCPServer();
				DHCPServer.LogMessage += DHCPServer_OnLogMessage;
				DHCPServer.DiscoverReceived += DHCPServer_OnDiscover;
				DHCPServer.RequestReceived += DHCPServer_OnRequest;
				DHCPServer.OfferReceived += DHCPServer_OnOffer;
			}
			DHCPServer.StartDHCPServer();
		}
		/// <summary>
		/// Does nothing if the server was never started; the instance is kept, so a later
		/// StartDHCPServer reuses it with its existing handlers.
		/// </summary>
		public void StopDHCPServer()
		{
			if (DHCPServer != null)
				DHCPServer.StopDHCPServer();
		}
		/// <summary>
		/// Tests one digital input bit from the DIGITALINPUTS value. If Get returns null, casting
		/// the null result to uint throws InvalidOperationException.
		/// </summary>
		public bool IsDinEnabled(int din)
		{
			uint dinActive;
			uint filterActive = (uint)Get(ComObjectType.DIGITALINPUTS)?.GetValue<uint>(-1);

			// Digi Input
			dinActive = filterActive >> 1;
			return ((dinActive & (1 << din)) != 0);

		}

		/// <summary>
		/// Runs WritePositionBackupIntoController on a task; the result is the same error code.
		/// </summary>
		public async Task<LogErrorCodes> WritePositionBackupIntoControllerAsync()
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WritePositionBackupIntoController();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Refuses to write unless the stored BackupControllerSerial equals the connected
		/// SerialNumber; otherwise nothing is sent. The loop keeps going after a failed index, so
		/// every index is attempted.
		/// </summary>
		public LogErrorCodes WritePositionBackupIntoController()
		{
			LogErrorCodes logerr = LogErrorCodes.OK;

			if (BackupControllerSerial != SerialNumber)
				return LogErrorCodes.NoWrite_BackupNoValidSerial;

			// Indices 0 to 254 are written. The last failing write result of any index is
			// returned.
			for (int i = 0; i < 255; i++)
			{
				ExecuteAndMergeError(ref logerr, WritePositionTotalFeedConstantDependables(i));
			}

			return logerr;
		}

		/// <summary>
		/// Matches LanguageID against each culture's two-letter ISO name (for example "de") and
		/// selects the first hit; returns false and leaves the selection unchanged when no language
		/// matches.
		/// </summary>
		public bool SetLanguage(string LanguageID)
		{
			LanguageModel m = (from x in Languages where x.Culture.TwoLetterISOLanguageName == LanguageID select x).FirstOrDefault();
			if (m != null)
			{
				SetSelectedLanguage(m);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Clones every value of ComObjects in dictionary enumeration order; unlike
		/// GetPositionDataList it takes no lock.
		/// </summary>
		public List<ComObjectValue> GetComObjectList()
		{
			List<ComObjectValue> list = new List<ComObjectValue>();
			
			foreach (var item in ComObjects.Values)
			{
				list.Add(item.Clone());
			}
			return list;
		}
		
		/// <summary>
		/// Returns clones of all cached position entries; the lock statement has no braces, so it
		/// covers exactly the following foreach.
		/// </summary>
		public List<PositionInfo> GetPositionDataList()
		{
			List<PositionInfo> list = new List<PositionInfo>();
			// The background loop adds to the cache under this lock while it fills it.
			lock (PointerAccessLocker)
			foreach (var item in PositionData.Values)
			{
				list.Add(item.Clone());
			}
			return list;
		}

		/// <summary>
		/// Nutze bitte nur eien Kopie: MotorData.Clone()
		/// <br/><br/>
		/// <see cref="CurrentMotor"/>
		/// </summary>
		public MotorData GetCurrentMotorData()
		{
			// CurrentMotor must be set; a null CurrentMotor makes this call throw
			// NullReferenceException. The next current-data getters have the same precondition on
			// their own field.
			return CurrentMotor.Clone();
		}
		
		/// <summary>
		/// Nutze bitte nur eien Kopie: LinearUnitData.Clone()
		/// <br/><br/>
		/// <see cref="CurrentILMU"/>
		/// </summary>
		public LinearUnitData GetCurrentLMUData()
		{
			return CurrentILMU.Clone();
		}
		
		/// <summary>
		/// Nutze bitte nur eien Kopie: GearboxUnitData.Clone()
		/// <br/><br/>
		/// <see cref="CurrentGearbox"/>
		/// </summary>
		public GearboxUnitData GetCurrentGearboxData()
		{
			return CurrentGearbox.Clone();
		}

		/// <summary>
		/// Nutze bitte nur eien Kopie: TempSensorData.Clone()
		/// <br/><br/>
		/// <see cref="CurrentTempSensor"/>
		/// </summary>
		public TempSensorData GetCurrentTempSensorData()
		{
			return CurrentTempSensor.Clone();
		}

		/// <summary>
		/// Nutze bitte nur eien Kopie: LimitSwitchData.Clone()
		/// <br/><br/>
		/// <see cref="CurrentLimitSwitch"/>
		/// </summary>
		public LimitSwitchData GetCurrentLimitSwitchData()
		{
			return CurrentLimitSwitch.Clone();
		}
		
		/// <summary>
		/// Runs GetCurrentModuleData on a task.
		/// </summary>
		public async Task<List<ModuleData>> GetCurrentModuleDataAsync()
		{
			return await TaskConverter.ToTaskAsync<List<ModuleData>>(() =>
			{
				return GetCurrentModuleData();
			}).ConfigureAwait(false);
		}
		
		/// <summary>
		/// Reads the FSM type and both tech-module types from the com objects and maps each enum
		/// name to the first catalogue module whose Name contains it, ignoring case. Each match is
		/// cloned and tagged with its slot; a slot with no match is left out, so the list has
		/// between zero and three entries.
		/// </summary>
		public List<ModuleData> GetCurrentModuleData()
		{
			List<ModuleData> list = new List<ModuleData>();

			FsmType Fsm				= (FsmType)GetComObjectValue<int>(ComObjectType.FSMTYP);
			TechModuleType Tech1	= (TechModuleType)(int)GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL1); // cast from uint in int first, so that neg. numbers are correct!
			TechModuleType Tech2	= (TechModuleType)(int)GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL2); // cast from uint in int first, so that neg. numbers are correct!

			// The FSM search looks for "- " followed by the enum name, so only names with the type
			// after a dash separator match; the tech-module searches use the bare enum name.
			ModuleData mod1 = obraVels.ModuleList.Find(x => x.Name.ToUpper().Contains(("- " + Fsm.ToString()).ToUpper()))?.Clone();
			if (mod1 != null)
			{
				mod1.Slot = ModuleSlot.FSM;
				list.Add(mod1);
			}

			ModuleData mod2 = obraVels.ModuleList.Find(x => x.Name.ToUpper().Contains(Tech1.ToString().ToUpper()))?.Clone();
			if (mod2 != null)
			{
				mod2.Slot = ModuleSlot.Module1;
				list.Add(mod2);
			}

			ModuleData mod3 = obraVels.ModuleList.Find(x => x.Name.ToUpper().Contains(Tech2.ToString().ToUpper()))?.Clone();
			if (mod3 != null)
			{
				mod3.Slot = ModuleSlot.Module2;
				list.Add(mod3);
			}

			return list;
		}

		/// <summary>
		///Nutze bitte nur eien Kopie: ControllerData.Clone()
		/// <br/><br/>
		/// <see cref="CurrentController"/>
		/// </summary>
		public ControllerData GetCurrentControllerData()
		{
			return CurrentController.Clone();
		}
				
		/// <summary>
		/// Runs DeactivateAllBusSystems on a task.
		/// </summary>
		public async Task<LogErrorCodes> DeactivateAllBusSystemsAsync()
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return DeactivateAllBusSystems();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Clears only bit 0 of the PROFICOMM mask and writes the rest back unchanged, e.g. mask 5
		/// becomes 4. CANOPENCOMM is then written 0 even if the first write failed, and both
		/// results are merged into the returned code.
		/// </summary>
		public LogErrorCodes DeactivateAllBusSystems()
		{
			uint lMask = GetComObjectValue<uint>(ComObjectType.PROFICOMM);
			LogErrorCodes logError = WriteComObject(ComObjectType.PROFICOMM, Bit.Unset(lMask, 0));
			ExecuteAndMergeError(ref logError, WriteComObject(ComObjectType.CANOPENCOMM, 0));

			return logError;
		}

		/// <summary>
		/// Runs SetClearanceSelector on a task.
		/// </summary>
		public async Task<LogErrorCodes> SetClearanceSelectorAsync(ReglerFreigabeSelector NewSelector)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return SetClearanceSelector(NewSelector);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Writes the selector value straight into REGLERFREIGABESELECTOR and returns that write's
		/// result.
		/// </summary>
		public LogErrorCodes SetClearanceSelector(ReglerFreigabeSelector NewSelector)
		{
			return WriteComObject(ComObjectType.REGLERFREIGABESELECTOR, NewSelector);
		}

		/// <summary>
		/// Runs DetectILMUHardware on a task; may yield null, as the blocking version does.
		/// </summary>
		public async Task<Dictionary<string, ConnectionInfo>> DetectILMUHardwareAsync(List<string> IP, List<int> Port)
		{
			return await TaskConverter.ToTaskAsync<Dictionary<string, ConnectionInfo>>(() =>
			{
				return DetectILMUHardware(IP, Port);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Uses Monitor.TryEnter, so when another detection, find or serial check holds
		/// DetectionLocker it returns null at once instead of waiting. The serial scan runs first,
		/// then the UDP scan, both filling the same dictionary. Exceptions are not caught here;
		/// they propagate after finally restores ServiceMode and releases the monitor.
		/// </summary>
		public Dictionary<string, ConnectionInfo> DetectILMUHardware(List<string> IP, List<int> Port)
		{
			if (Monitor.TryEnter(this.DetectionLocker))
			{
				ControllerCoreMode oldServiceMode = ServiceMode;
				try
				{
					// The current connection is closed before scanning and is not reopened
					// afterwards.
					Disconnect();
					ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;

					Dictionary<string, ConnectionInfo> dic = new Dictionary<string, ConnectionInfo>();

					DetectILMUDevices_Serial(dic);
					DetectILMUDevices_UDP(IP, Port, dic);

					return dic;
				}
				finally
				{
					ServiceMode = oldServiceMode;
					Monitor.Exit(DetectionLocker);
				}
			}
			return null;
		}

		/// <summary>
		/// Runs FindILMUHardware on a task.
		/// </summary>
		public async Task<ConnectionInfo> FindILMUHardwareAsync(List<string> IP, List<int> Port, uint Serial)
		{
			return await TaskConverter.ToTaskAsync<ConnectionInfo>(() =>
			{
				return FindILMUHardware(IP, Port, Serial);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Waits for DetectionLocker, unlike DetectILMUHardware. The serial search comes first and
		/// the UDP search runs only when it returns null. Any exception is swallowed and gives
		/// null, and ServiceMode is restored in every case.
		/// </summary>
		public ConnectionInfo FindILMUHardware(List<string> IP, List<int> Port, uint Serial)
		{
			lock (DetectionLocker)
			{
				ControllerCoreMode oldServiceMode = ServiceMode;
				try
				{
					Disconnect();
					ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;

					ConnectionInfo ret = FindILMUDevice_Serial(Serial);

					if (ret != null)
					{
						return ret;
					}

					ret = FindILMUDevice_UDP(IP, Port, Serial);

					return ret;
				}
				catch
				{

				}
				finally
				{
					ServiceMode = oldServiceMode;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Runs ExistsSerialAtURL on a task.
		/// </summary>
		public async Task<bool> ExistsSerialAtURLAsync(string URL, uint Serial)
		{
			return await TaskConverter.ToTaskAsync<bool>(() =>
			{
				return ExistsSerialAtURL(URL, Serial);
			}).ConfigureAwait(false);
		}
		
		/// <summary>
		/// Parses the URL into COM port, IP, port and connect method, applies both the RS232 and
		/// UDP settings, connects, and compares the reported serial with Serial. Returns false when
		/// no device answers, the serial differs, or anything throws, including a parse failure.
		/// </summary>
		public bool ExistsSerialAtURL(string URL, uint Serial)
		{
			lock (DetectionLocker)
			{
				ControllerCoreMode oldServiceMode = ServiceMode;
				try
				{
					bool success = false;
					Disconnect();
					ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;

					ConnectionURL cUrl = ConnectionURL.Parse(URL);

					Connection.SetRS232Port(cUrl.COMPort);
					Connection.SetUDPIPAddress(cUrl.IP, cUrl.Port);

					if (Connection.Connect(cUrl.ConnectMethod) != ComDeviceType.NONE)
					{
						success = GetConnectionSerial() == Serial;
					}

					return success;
				}
				catch
				{
				}
				finally
				{
					ServiceMode = oldServiceMode;
				}
			}

			return false;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForReferencingOnAndThenOffAsync(int TimeoutMS)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForReferencingOnAndThenOff(TimeoutMS);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForReferencingOnAndThenOff(int TimeoutMS)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			StatusWord m_MotorStatus;
			bool startReferencing = false;

			do
			{
				// TimeDelta is taken before the read and the 50 ms sleep, so the last pass can run
				// slightly beyond TimeoutMS.
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				m_MotorStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

				if (m_MotorStatus.HasFlag(StatusWord.ReferenceFahrtAktiv))
					startReferencing = true;

				if (startReferencing == false && TimeDelta > 1000)
					break;

				Thread.Sleep(50);
			} while ((startReferencing == false || (m_MotorStatus.HasFlag(StatusWord.ReferenceFahrtAktiv) && m_MotorStatus.HasFlag(StatusWord.EndstufeAktiv))) && TimeDelta < TimeoutMS);
			
			if (startReferencing == false)
			{
				return LogErrorCodes.CommandFailed;
			}

			// A timeout wins over the reference check; without a timeout, ReferenceIsValid in the
			// last status read decides between OK and NoReferencePosition.
			return (TimeDelta < TimeoutMS) ? m_MotorStatus.HasFlag(StatusWord.ReferenceIsValid) ? LogErrorCodes.OK : LogErrorCodes.NoReferencePosition : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForPowerStageToggleOnAndThenOffAsync(int TimeoutMS)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForPowerStageToggleOnAndThenOff(TimeoutMS);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForPowerStageToggleOnAndThenOff(int TimeoutMS)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			StatusWord m_MotorStatus;
			bool starttoggle = false;

			//idle time 1s to get start signal
			do
			{
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				m_MotorStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

				if (m_MotorStatus.HasFlag(StatusWord.EndstufeAktiv))
					starttoggle = true;

				if (starttoggle == false && TimeDelta > 1000)
					break;
				Thread.Sleep(50);
			} while ((starttoggle == false || m_MotorStatus.HasFlag(StatusWord.EndstufeAktiv)) && TimeDelta < TimeoutMS);

			if (starttoggle == false)
				return LogErrorCodes.CommandFailed;

			return (TimeDelta < TimeoutMS) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForPowerStageToggleOnAsync(int TimeoutMS)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForPowerStageToggleOn(TimeoutMS);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForPowerStageToggleOn(int TimeoutMS)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			StatusWord m_MotorStatus;

			do
			{
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				m_MotorStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

				Thread.Sleep(50);
			} while (!m_MotorStatus.HasFlag(StatusWord.EndstufeAktiv) && TimeDelta < TimeoutMS);
			
			return (TimeDelta < TimeoutMS) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForOperatingModeToggleAsync(int TimeoutMS, BetriebsArt DesiredOperatingMode)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForOperatingModeToggle(TimeoutMS, DesiredOperatingMode);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForOperatingModeToggle(int TimeoutMS, BetriebsArt DesiredOperatingMode)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			BetriebsArt m_OperatingMode;

			do
			{
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				m_OperatingMode = (BetriebsArt)ReadComObjectFromController_Internal(ComObjectType.BETRIEBSART).GetValue<uint>(-1);

				Thread.Sleep(50);
			} while (m_OperatingMode != DesiredOperatingMode && TimeDelta < TimeoutMS);
			
			return (TimeDelta < TimeoutMS) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForPowerStageToggleOffAsync(int TimeoutMS)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForPowerStageToggleOff(TimeoutMS);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForPowerStageToggleOff(int TimeoutMS)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			StatusWord m_MotorStatus;

			do
			{
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				m_MotorStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

				Thread.Sleep(50);
			} while (m_MotorStatus.HasFlag(StatusWord.EndstufeAktiv) && TimeDelta < TimeoutMS);

			return (TimeDelta < TimeoutMS) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForMovementStartAndEndAsync(int TimeoutMS, double Endpos)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForMovementStartAndEnd(TimeoutMS, Endpos);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForMovementStartAndEnd(int TimeoutMS, double Endpos)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			StatusWord m_MotorStatus;
			bool startMovement = false;
			double SpeedAct = 0;
			double PosAct = 0;

			//idle time 1s to get start signal
			do
			{
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				// The position is taken as an absolute value before comparing with Endpos, so an
				// actual position of -20 matches Endpos 20.
				PosAct = Math.Abs(ReadComObjectFromController_Internal(ComObjectType.POSACTUAL).GetValue<double>(-1));

				if (Math.Abs(PosAct - Endpos) < 0.01)
				{
					startMovement = true;
					// Leaving here skips the status read, so the loop condition is never
					// evaluated; the result is OK unless TimeDelta already reached TimeoutMS.
					break;
				}

				m_MotorStatus = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
				SpeedAct = Math.Abs(ReadComObjectFromController_Internal(ComObjectType.SPEEDACTUAL).GetValue<double>(-1));

				if (!m_MotorStatus.HasFlag(StatusWord.IstPositionErreicht) && SpeedAct > 0.25)
					startMovement = true;

				if (startMovement == false)
				{
					if (TimeDelta > 1000)
						break;
				}
				else
				{
					if (SpeedAct < 0.1)
						break;
				}

				Thread.Sleep(50);

			} while ((!startMovement || (!m_MotorStatus.HasFlag(StatusWord.IstPositionErreicht) && m_MotorStatus.HasFlag(StatusWord.EndstufeAktiv))) && TimeDelta < TimeoutMS);

			if (startMovement == false)
				return LogErrorCodes.CommandFailed;

			return (TimeDelta < TimeoutMS) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// NotBlocking
		/// </summary>
		public async Task<LogErrorCodes> WaitForIdentStartAndEndAsync(int TimeoutMS)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return WaitForIdentStartAndEnd(TimeoutMS);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking
		/// </summary>
		public LogErrorCodes WaitForIdentStartAndEnd(int TimeoutMS)
		{
			System.DateTime starttime = DateTime.UtcNow;
			double TimeDelta;
			IdentMOKStatus m_MotorStatus;
			bool startMovement = false;

			//idle time 1s to get start signal
			do
			{
				TimeDelta = (DateTime.UtcNow - starttime).TotalMilliseconds;
				m_MotorStatus = IdentMOKStatus;

				if (m_MotorStatus.HasFlag(IdentMOKStatus.IdentRunning))
					startMovement = true;

				if (startMovement == false)
				{
					if (TimeDelta > 1000)
						break;
				}

				Thread.Sleep(50);

			} while ((!startMovement || m_MotorStatus.HasFlag(IdentMOKStatus.IdentRunning)) && TimeDelta < TimeoutMS);

			if (startMovement == false)
				return LogErrorCodes.CommandFailed;

			return (TimeDelta < TimeoutMS) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
		}

		/// <summary>
		/// If some module contains error or warning messages, call this funtion to clear them.
		/// </summary>
		/// <returns>Returns the result</returns>
		public async Task<LogErrorCodes> ClearWarningsAndErrorsAsync()
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return ClearWarningsAndErrors();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// If some module contains error or warning messages, call this funtion to clear them.
		/// </summary>
		/// <returns>Returns the result</returns>
		public LogErrorCodes ClearWarningsAndErrors()
		{
			CurrentErrorCodes = new List<string>();
			ErrorsReported?.Invoke(this, CurrentErrorCodes);

			// Both clear commands are written as 1 and both are attempted; their results are
			// merged into one code.
			LogErrorCodes logerr = WriteComObject(ComObjectType.CLEARWARNINGS, 1);
			ExecuteAndMergeError(ref logerr, WriteComObject(ComObjectType.CLEARERRORS, 1));
			return logerr;
		}

		/// <summary>
		/// Dumps all error and warning messages into "ErrorDumpLog.xml"
		/// </summary>
		/// <returns>Returns the result</returns>
		public async Task<LogErrorCodes> DumpErrorsAsync()
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return DumpErrors();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads the operating time once, then selects each buffer slot through ERRORINDEX and
		/// reads its fields. Each loop stops at the first failed index write or the first empty
		/// entry, which is not added. The returned code comes only from the last ERRORINDEX write,
		/// so an error-loop failure is overwritten by the warning loop's result.
		/// </summary>
		public LogErrorCodes DumpErrors()
		{
			LogErrorCodes logerr = LogErrorCodes.OK;
			ErrorDump dpError = new ErrorDump();

			uint opTime = GetComObjectValue<uint>(ComObjectType.BETRIEBSDAUER);

			// Module is not allowed to reset the pointer during readout ...
			lock (PointerAccessLocker)
			{
				// Error Dump

				for (int i = 0; i < 32; i++)
				{
					ErrorDescription errDesc = new ErrorDescription();

					logerr = WriteComObject(ComObjectType.ERRORINDEX, i);
					if (logerr != LogErrorCodes.OK)
						break;

					errDesc.Index = i;
					errDesc.ErrorValue = GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_NR);
					errDesc.Info = GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO);
					// Subtracting the entry's stored time from the operating time gives the
					// entry's age, which is later formatted as seconds.
					errDesc.TimeValue = opTime - GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_TIME);
					errDesc.Info2 = GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO2);

					// Mapped Values
					errDesc.Const = errDesc.ErrorValue & 0xFFFF;
					// Code is the top byte and bits 16 to 19 in two digits each. Example:
					// ErrorValue 0x0A030005 gives "10-03", Const 5 and message key "Error_10-03".
					errDesc.Code = ((errDesc.ErrorValue & 0xFF000000) >> 24).ToString("00") + "-" + ((errDesc.ErrorValue & 0xF0000) >> 16).ToString("00");
					errDesc.Msg = Translate("Error_" + errDesc.Code);
					TimeSpan ts = TimeSpan.FromSeconds((double)errDesc.TimeValue);
					// Example: TimeValue 90061 gives "1d 1h 1m 1s".
					errDesc.Time = $"{ts.Days}d {ts.Hours}h {ts.Minutes}m {ts.Seconds}s";
					if (errDesc.ErrorValue == 0 || errDesc.TimeValue == 0)
						break;

					dpError.Add(errDesc);
				}

				// Warning Dump

				for (int i = int.MinValue; i < int.MinValue + 16; i++)
				{
					WarningDescription warnDesc = new WarningDescription();

					logerr = WriteComObject(ComObjectType.ERRORINDEX, i);
					if (logerr != LogErrorCodes.OK)
						break;

					// Adding int.MinValue again wraps in the default unchecked context, so Index
					// runs 0 to 15.
					warnDesc.Index = i + int.MinValue;
					warnDesc.ErrorValue = GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_NR);
					warnDesc.Info = GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO);
					warnDesc.TimeValue = opTime - GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_TIME);
					warnDesc.Info2 = GetComObjectValue<uint>(ComObjectType.ERRORBUFFER_INFO2);

					// Mapped Values
					warnDesc.Const = warnDesc.ErrorValue & 0xFFFF;
					warnDesc.Code = ((warnDesc.ErrorValue & 0xFF000000) >> 24).ToString("00") + "-" + ((warnDesc.ErrorValue & 0xF0000) >> 16).ToString("00");
					warnDesc.Msg = Translate("Error_" + warnDesc.Code);
					TimeSpan ts = TimeSpan.FromSeconds((double)warnDesc.TimeValue);
					warnDesc.Time = $"{ts.Days}d {ts.Hours}h {ts.Minutes}m {ts.Seconds}s";
					if (warnDesc.ErrorValue == 0 || warnDesc.TimeValue == 0)
						break;

					dpError.Add(warnDesc);
				}
			}

			// The file name is relative, so it is resolved against the process's current
			// directory.
			dpError.SerializeToXML("ErrorDumpLog.xml");

			return logerr;
		}
		
		/// <summary>
		/// Runs SendDeviceCommandToController on a task and returns its error code.
		/// </summary>
		public async Task<LogErrorCodes> SendDeviceCommandToControllerAsync(IlmuCmd Command)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
			{
				return SendDeviceCommandToController(Command);
			}).ConfigureAwait(false);
		}
	}
	#endregion
	#endregion
}
