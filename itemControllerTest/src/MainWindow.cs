using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Media;

using item.Logger;
using item.ControllerCore;

namespace itemControllerTest
{
	public class MainWindow : Window
	{

		private ControllerCore Controller;
		private uint LastStatusWord = 0;


		public MainWindow()
		{
			InitializeComponent();
#if DEBUG
			this.AttachDevTools();
#endif
		}


		public void OnWindowClose()
		{
			Controller.DisconnectAsync();
		}


		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);

			Controller = new ControllerCore(ControllerCoreMode.full, LoggingMode.Debug, false, "EN");
			Controller.Connected += Controller_Connected;
			Controller.Disconnected += Controller_Disconnected;
			Controller.LogMessage += Controller_LogMessage;
			Controller.MovementStatusChanged += Controller_MovementStatusChanged;
			Controller.RegisterChanged += Controller_RegisterChanged;
			Controller.ErrorsReported += Controller_ErrorsReported;
			Controller.ConnectStatusChanged += Controller_ConnectStatusChanged;

			// Subscribe to some ILMU lists
			Controller.Subscribe(new List<SubscriptionRequest>
			{
				new SubscriptionRequest{ ComObject = ComObjectType.POSACTUAL, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.SPEEDACTUAL, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.PROFIBUSSTATUSWORD, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.LAGESOLLWERT, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.PROFIBUSCONTROLWORD, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.RESOLVER_ABSOLUTE_POSITION, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.GEBERWINKELACTUAL, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.DREHZAHLSOLLWERT, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.TORQUEACTUAL, IntervalInMS = 250, SendHistory = false}
			});
		}


		private void Controller_ErrorsReported(ControllerCore sender, List<string> e)
		{
			Console.WriteLine("Errors: " + String.Join(", ", e));
		}


		private void Controller_RegisterChanged(ControllerCore sender, ComObjectValue register)
		{
			switch (register.ID)
			{
				case ComObjectType.STATUSWORD:

					this.LastStatusWord = register.GetValue<uint>();
					break;

				case ComObjectType.SPEEDACTUAL:
					break;

				case ComObjectType.PROFIBUSSTATUSWORD:
					break;

				case ComObjectType.POSACTUAL:
					break;

				case ComObjectType.LAGESOLLWERT:
					break;

				case ComObjectType.GEBERWINKELACTUAL:
					break;

				case ComObjectType.DREHZAHLSOLLWERT:
					break;

				case ComObjectType.TORQUEACTUAL:
					break;

				case ComObjectType.ERRORS_MAIN_1_32:
					break;
			}
		}


		private void Controller_MovementStatusChanged(ControllerCore sender)
		{
			Console.WriteLine("MoveStatus: " + sender.MovementStatus.ToString() + " | MoveMode: " + sender.MovementMode.ToString());
		}


		private void Controller_LogMessage(ControllerCore sender, LogMessageEventArgs e)
		{
			Console.WriteLine(e.Message + " [" + ((LogErrorCodes)e.ErrorCode).ToString() + "]");
		}


		private void Controller_ConnectStatusChanged(ControllerCore sender)
		{
			Console.WriteLine("Connect Status: " + sender.ComStatus.ToString());
			UpdateConnectionStatus();
		}


		private void Controller_Disconnected(ControllerCore sender)
		{
			Console.WriteLine("ILMU Disconnected");
			UpdateConnectionStatus();
		}


		private void Controller_Connected(ControllerCore sender)
		{
			Console.WriteLine("ILMU Connected");
			UpdateConnectionStatus();
		}


		private async void ButtonConnect_Click(Object sender, RoutedEventArgs e)
		{
			Console.WriteLine("Searching for item Linear Motion Units...");

			// Scan range and port: environment variables ILMU_SCAN_RANGE / ILMU_SCAN_PORT, else 192.168.0.0 / 8802
			string ScanRange = Environment.GetEnvironmentVariable("ILMU_SCAN_RANGE") ?? "192.168.0.0";
			int ScanPort = int.TryParse(Environment.GetEnvironmentVariable("ILMU_SCAN_PORT"), out int p) ? p : 8802;
			Dictionary<string, ConnectionInfo> FoundControllers = await Controller.DetectILMUHardwareAsync(new List<string> { ScanRange }, new List<int> { ScanPort });
			Console.WriteLine("Found " + FoundControllers.Count + " controller(s) on IP range " + ScanRange);

			if (FoundControllers.Count > 0)
			{
				ConnectionInfo ControllerInfo = FoundControllers.First().Value;
				Console.WriteLine("Connecting to ILMU serial: " + ControllerInfo.Serial + " [" + ControllerInfo.LinearUnitName + " / " + ControllerInfo.MotorName + " / " + ControllerInfo.GearboxName + " / " + ControllerInfo.ControllerName + " / " + ControllerInfo.LimitSwitchName);

				await Controller.ConnectAsync(ControllerInfo.URL);
			}
		}


		private async void ButtonDisconnect_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.DisconnectAsync();
		}


		private async void ButtonMove_Click(Object sender, RoutedEventArgs e)
		{
			double Position = 0;
			double Speed = 50;
			double Acceleration = 3000;

			double TorqueLimit = 0.8;
			bool HasTorqueLimit = FindControl<CheckBox>("CheckboxTorqueLimited").IsChecked == true;


			try { Position = double.Parse(FindControl<TextBox>("TextboxPosition").Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { Console.WriteLine("Invalid position: " + e0.Message); return; }
			try { Speed = double.Parse(FindControl<TextBox>("TextboxSpeed").Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { Console.WriteLine("Invalid speed: " + e0.Message); return; }
			try { Acceleration = double.Parse(FindControl<TextBox>("TextboxAcceleration").Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { Console.WriteLine("Invalid acceleration: " + e0.Message); return; }
			try { TorqueLimit = double.Parse(FindControl<TextBox>("TextboxLimit").Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { if (HasTorqueLimit) { Console.WriteLine("Invalid torque limit: " + e0.Message); return; } }


			double SoftwareEndswitchMaximum = await Controller.GetComObjectValueAsync<double>(ComObjectType.SWENDSWITCHMAXIMUMH);
			double SoftwareEndswitchMinimum = await Controller.GetComObjectValueAsync<double>(ComObjectType.SWENDSWITCHMINIMUMH);
			Position = Math.Min(SoftwareEndswitchMaximum - 0.5, Math.Max(SoftwareEndswitchMinimum + 0.5, Position));


			LogErrorCodes MoveResultCode;

			if (HasTorqueLimit)
			{
				MoveResultCode = await MovementMethod1_ManualWithTorqueLimit(Position, Speed, Acceleration, TorqueLimit);
			}
			else
			{
				MoveResultCode = await MovementMethod2_AutomaticPositioning(Position, Speed, Acceleration);
			}


			Console.WriteLine("Movement Result: " + MoveResultCode.ToString());
		}


		/// <summary>
		/// Moves to a requested position with respect to a torque limit, where the breaking position is variable
		/// </summary>
		private async Task<LogErrorCodes> MovementMethod1_ManualWithTorqueLimit(double Position, double Speed, double Acceleration, double TorqueLimit)
		{
			PositionControlword2 ControlWord2 = (PositionControlword2)await Controller.GetComObjectValueAsync<uint>(ComObjectType.POSITIONPOINTER, 0, ComObjectType.POSITIONCONTROLWORD2);

			ControlWord2 |= PositionControlword2.SetTorqueFlagWarn;
			ControlWord2 &= ~(PositionControlword2.AbortTorqueLimited | PositionControlword2.AbortLatchTorqueLimited);


			PositionControlword ControlWord = PositionControlword.PositioningType1 | PositionControlword.StartPositioningMode1 | PositionControlword.CantStopAfterSet;
			await Controller.WritePositionDataAsync(0, new PositionInfo
			{
				Endpos = Position,
				Accel = Acceleration,
				Decel = Acceleration,
				Speed = Speed,
				Controlword2 = ControlWord2,
				TorqueThreshold = TorqueLimit,
				Successor = 1,
				Controlword = ControlWord
			}, false);


			// (!) This is a dirty fix, because we do not know the position ahead
			// Our positioning list starts with position 0 where we accelerate into rated torque
			// Once our torque threshold is reached our controller breaks down immediately ("NoIntermediateStop")
			// (!) It would be better if we would detect our speed being 0 while still having torque and then overriding our position.
			// This workaround will mostly work (for small accel/decel) as our motors will not be able to move to endPos in the
			// time that it takes for our torque limit to be breached. In practice this should never happen. This workaround is free and easy
			await Controller.WritePositionDataAsync(1, new PositionInfo
			{
				Endpos = 0,
				Accel = Acceleration,
				Decel = Acceleration,
				Speed = Speed * 2, // Still, override by x2 as a cheap bandage
				Controlword2 = ControlWord2,
				TorqueThreshold = TorqueLimit,
				Successor = 0,
				Controlword = 0
			}, false);


			return await Controller.SendMovementCommandToControllerAsync(MovementMode.MoveToWaypoint, 0, 0, 0, PositioningMode.NoChange, true);
		}


		/// <summary>
		/// Moves to a requested position.
		/// </summary>
		private async Task<LogErrorCodes> MovementMethod2_AutomaticPositioning(double Position, double Speed, double Acceleration)
		{
			return await Controller.SendMovementCommandToControllerAsync(MovementMode.MoveToPosition, Position, Speed, Acceleration, PositioningMode.NoChange, true);
		}


		private async void ButtonEnable_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.ClearWarningsAndErrorsAsync();
			await Controller.SetClearanceSelectorAsync(ReglerFreigabeSelector.regler_Controlword);
			var error = await Controller.SendDeviceCommandToControllerAsync(IlmuCmd.EnableController);

			if (error == LogErrorCodes.CommandTimeout)
			{
				Console.WriteLine("Controller can not be enabled. Check if Din4 + Din5 are set up properly.");
			}
		}


		private async void ButtonDisable_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.SendDeviceCommandToControllerAsync(IlmuCmd.DisableController);
		}


		private async void ButtonReference_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.StartReferencingAsync(ReferenceDirection.POSITIVE, true);
		}


		private async void ButtonStop_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.SendMovementStopToControllerAsync();
		}


		// FindControl is an extension method since Avalonia 11
		private T FindControl<T>(string name) where T : Control => ControlExtensions.FindControl<T>(this, name);


		private void UpdateConnectionStatus()
		{
			if (!Dispatcher.UIThread.CheckAccess())
			{
				Dispatcher.UIThread.InvokeAsync(() => UpdateConnectionStatus(), DispatcherPriority.Normal);
				return;
			}

			if (Controller != null && Controller.IsConnected)
				FindControl<Button>("ButtonConnect").Background = new SolidColorBrush(Color.FromRgb(0, 255, 0));
			else
				FindControl<Button>("ButtonConnect").Background = new SolidColorBrush(Color.FromRgb(255, 0, 0));
		}
	}
}
