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

			Controller = new ControllerCore(ControllerCoreMode.full, LoggingMode.debug, false, "EN");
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
				new SubscriptionRequest{ ComObject = ComObjectType.pos_value, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.speed_act_scaled_16bit, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.zsw1, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.pos_command_value, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.stw2, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.pos_value_absolute_encoder_full, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.pos_value_absolute_encoder_single, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.speed_command_value, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.warn_1, IntervalInMS = 250, SendHistory = false},
				new SubscriptionRequest{ ComObject = ComObjectType.torque, IntervalInMS = 250, SendHistory = false}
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
				case ComObjectType.Statusword:

					uint Statusword = register.GetValue<uint>();
					this.LastStatusWord = Statusword;
					break;

				case ComObjectType.speed_act_scaled_16bit:
					break;

				case ComObjectType.zsw1:
					break;

				case ComObjectType.pos_value:
					break;

				case ComObjectType.pos_command_value:
					break;

				case ComObjectType.pos_value_absolute_encoder_single:
					break;

				case ComObjectType.speed_command_value:
					break;

				case ComObjectType.torque:
					break;

				case ComObjectType.err_1:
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

			Dictionary<string, ConnectionInfo> FoundControllers = await Controller.DetectILMUHardwareAsync(new List<string> { "192.168.0.0" }, new List<int> { 8802 });
			Console.WriteLine("Found " + FoundControllers.Count + " controller(s) on IP range 192.168.0.0");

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
			bool HasTorqueLimit = ((CheckBox)FindControl<CheckBox>("CheckboxTorqueLimited")).IsChecked == true;


			try { Position = double.Parse(((TextBox)FindControl<TextBox>("TextboxPosition")).Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { }
			try { Speed = double.Parse(((TextBox)FindControl<TextBox>("TextboxSpeed")).Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { }
			try { Acceleration = double.Parse(((TextBox)FindControl<TextBox>("TextboxAcceleration")).Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { }
			try { TorqueLimit = double.Parse(((TextBox)FindControl<TextBox>("TextboxLimit")).Text.Replace(',', '.'), CultureInfo.InvariantCulture); } catch (Exception e0) { }


			double SoftwareEndswitchMaximum = await Controller.GetComObjectValueAsync<double>(ComObjectType.Endschalter_SW_Max_Value);
			double SoftwareEndswitchMinimum = await Controller.GetComObjectValueAsync<double>(ComObjectType.Endschalter_SW_Min_Value);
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
			PositionControlword2 ControlWord2 = (PositionControlword2)await Controller.GetComObjectValueAsync<double>(ComObjectType.Controlword2, 0, ComObjectType.PosListIndex);

			ControlWord2 |= PositionControlword2.SetTorqueFlagWarn;
			ControlWord2 &= ~(PositionControlword2.AbortTorqueLimited | PositionControlword2.AbortLatchTorqueLimited);


			PositionControlword ControlWord = PositionControlword.StartWithAbsoluteMotion | PositionControlword.ImmediateStart | PositionControlword.NoIntermediateStop;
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


			LogErrorCodes MoveResultCode = await Controller.SendMovementCommandToControllerAsync(MovementMode.ba_IgnoreLN_LoadPosLine, 0, 0, 0, PositioningMode.direct_Controlword, true);

			return MoveResultCode;
		}


		/// <summary>
		/// Moves to a requested position.
		/// </summary>
		private async Task<LogErrorCodes> MovementMethod2_AutomaticPositioning(double Position, double Speed, double Acceleration)
		{
			LogErrorCodes MoveResultCode = await Controller.SendMovementCommandToControllerAsync(MovementMode.ephd_IgnoreLN_HandMotionWithPosBorders, Position, Speed, Acceleration, PositioningMode.direct_Controlword, true);
			return MoveResultCode;
		}


		private async void ButtonEnable_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.ClearWarningsAndErrorsAsync();
			await Controller.SetClearanceSelectorAsync(ReglerFreigabeSelector.regler_Controlword);
			var error = await Controller.SendDeviceCommandToControllerAsync(IlmuCmd.RF_mit_Kl_Geber_ein);

			if (error == LogErrorCodes.E_KLEMMEN_INVALID)
			{
				Console.WriteLine("Controller can not be enabled. Check if Din4 + Din5 are set up properly.");
			}
		}


		private async void ButtonDisable_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.SendDeviceCommandToControllerAsync(IlmuCmd.RF_mit_Kl_Geber_aus);
		}


		private async void ButtonReference_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.StartReferencingAsync(ReferenceDirection.positive, true);
		}


		private async void ButtonStop_Click(Object sender, RoutedEventArgs e)
		{
			await Controller.SendMovementStopToControllerAsync();
		}


		private void UpdateConnectionStatus()
		{
			if (!Dispatcher.UIThread.CheckAccess())
			{
				Dispatcher.UIThread.InvokeAsync(() => UpdateConnectionStatus(), DispatcherPriority.Normal);
				return;
			}

			if (Controller != null && Controller.IsConnected)
				((Button)FindControl<Button>("ButtonConnect")).Background = new SolidColorBrush(Color.FromRgb(0, 255, 0));
			else
				((Button)FindControl<Button>("ButtonConnect")).Background = new SolidColorBrush(Color.FromRgb(255, 0, 0));
		}
	}
}
