/*
 * Backs the main window's controller views: the localized button and stick labels, the analog
 * stick and trigger readouts, the tournament-mode settings, the firmware and connection warnings,
 * and the firmware update flow. Tournament setters write into FireBirdConfigs and push the change
 * to the device only while GlobalVar.EnabledConfigUpdate is set. BackgroundProcess starts three
 * polling loops: stick preview refresh, port and connection watching, and firmware status with the
 * idle accent color. The loops share the closing flag and report exit through thread_cancel.
 * FormCloseEvent sets closing, waits briefly for those reports, closes the connection and kills
 * the process. FwUpdate chooses the v3 or the legacy download, then puts the controller into its
 * bootloader and waits for its drive to appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using MetroRadiance.UI;
using System.Windows.Media;
using Livet;
using System.Data;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using LibUsbDotNet;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using FireBird_Config_Tool.Views;
using FireBird_Config_Tool.Properties;
using Livet.Commands;

namespace FireBird_Config_Tool.ViewModels;

public partial class MainWindowViewModel : ViewModel
{
	public string Key_PS => LanguageResourceService.GetResource("Common.ButtonLabel.PS");

	public string Key_SHARE => LanguageResourceService.GetResource("Common.ButtonLabel.SHARE");

	public string Key_TOUCHPAD => LanguageResourceService.GetResource("Common.ButtonLabel.Touchpad");

	/// <summary>
	/// In DS4 mode the stick-click labels are the literal L3/R3; otherwise they come from localized
	/// resources. The back button and stick labels below switch resource keys the same way.
	/// </summary>
	public string Key_L3 => UIStateManagementService.IsDS4 ? "L3" : LanguageResourceService.GetResource("Common.StickButton.L");

	public string Key_R3 => UIStateManagementService.IsDS4 ? "R3" : LanguageResourceService.GetResource("Common.StickButton.R");

	public string Key_BackButton => UIStateManagementService.IsDS4 ? LanguageResourceService.GetResource("DS4.BackButtons.Header") : LanguageResourceService.GetResource("KeyConfiguration.Common.Extra.Header");

	public string Key_LStick => UIStateManagementService.IsDS4 ? LanguageResourceService.GetResource("Common.Stick.Left") : LanguageResourceService.GetResource("Common.Stick.L");

	public string Key_RStick => UIStateManagementService.IsDS4 ? LanguageResourceService.GetResource("Common.Stick.Right") : LanguageResourceService.GetResource("Common.Stick.R");

	public string Key_SticksGroup => Key_LStick + "/" + Key_RStick;

	public string Key_MainPlatform => "  Switch  ";

	public string Key_MainPlatform2 => "  PC  ";

	public string Key_Rotom => LanguageResourceService.GetResource("Rumble.Mode.Coin");

	public int LsDistance
	{
		get
		{
			return _lsDistance;
		}
		set
		{
			_lsDistance = value;
			RaisePropertyChanged("LsDistance");
		}
	}

	public int RsDistance
	{
		get
		{
			return _rsDistance;
		}
		set
		{
			_rsDistance = value;
			RaisePropertyChanged("RsDistance");
		}
	}

	public int LTriggerDistance
	{
		get
		{
			return _ltdistance;
		}
		set
		{
			// Values are clamped to 0–100 before comparing, so 150 is stored as 100. Setting an
			// already stored value raises no notifications.
			int clamped = ClampInt(value, 0, 100);
			if (_ltdistance != clamped)
			{
				_ltdistance = clamped;
				RaisePropertyChanged("LTriggerDistance");
				RaisePropertyChanged("LTriggerProcessedPercent");
				RaisePropertyChanged("LTriggerProcessedDistanceLabel");
				RaisePropertyChanged("LTriggerProcessedBrush");
			}
		}
	}

	public int LTriggerRawDistance
	{
		get
		{
			return _ltRawDistance;
		}
		set
		{
			// The raw value is not clamped. Each change goes to trigger calibration tracking
			// before notifying, and the processed percent, label and brush are raised too, so the
			// views re-read them whenever raw input moves.
			if (_ltRawDistance != value)
			{
				_ltRawDistance = value;
				TrackTriggerCalibrationSample(TriggerSlot.Left, value);
				RaisePropertyChanged("LTriggerRawDistance");
				RaisePropertyChanged("LTriggerRawPercent");
				RaisePropertyChanged("LTriggerRawDistanceLabel");
				RaisePropertyChanged("LTriggerProcessedPercent");
				RaisePropertyChanged("LTriggerProcessedDistanceLabel");
				RaisePropertyChanged("LTriggerProcessedBrush");
			}
		}
	}

	public int RTriggerDistance
	{
		get
		{
			return _rtDistance;
		}
		set
		{
			int clamped = ClampInt(value, 0, 100);
			if (_rtDistance != clamped)
			{
				_rtDistance = clamped;
				RaisePropertyChanged("RTriggerDistance");
				RaisePropertyChanged("RTriggerProcessedPercent");
				RaisePropertyChanged("RTriggerProcessedDistanceLabel");
				RaisePropertyChanged("RTriggerProcessedBrush");
			}
		}
	}

	public int RTriggerRawDistance
	{
		get
		{
			return _rtRawDistance;
		}
		set
		{
			if (_rtRawDistance != value)
			{
				_rtRawDistance = value;
				TrackTriggerCalibrationSample(TriggerSlot.Right, value);
				RaisePropertyChanged("RTriggerRawDistance");
				RaisePropertyChanged("RTriggerRawPercent");
				RaisePropertyChanged("RTriggerRawDistanceLabel");
				RaisePropertyChanged("RTriggerProcessedPercent");
				RaisePropertyChanged("RTriggerProcessedDistanceLabel");
				RaisePropertyChanged("RTriggerProcessedBrush");
			}
		}
	}

	public Image PreviewLS
	{
		get
		{
			return previewLS;
		}
		set
		{
			previewLS = value;
			RaisePropertyChanged("PreviewLS");
		}
	}

	public Image PreviewRS
	{
		get
		{
			return previewRS;
		}
		set
		{
			previewRS = value;
			RaisePropertyChanged("PreviewRS");
		}
	}

	public int TournamentToggleEnable
	{
		get
		{
			return FireBirdConfigs.tournament_toggle_enable;
		}
		set
		{
			// Compares the stored byte with the int value, then narrows with a cast on write. The
			// device update runs only while config updates are enabled; the property notification
			// is raised either way.
			if (FireBirdConfigs.tournament_toggle_enable != value)
			{
				FireBirdConfigs.tournament_toggle_enable = (byte)value;
				if (GlobalVar.EnabledConfigUpdate)
				{
					FireBirdConfigs.UpdateTournamentToggleEnable();
				}
				RaisePropertyChanged("TournamentToggleEnable");
			}
		}
	}

	public int TournamentDisableButtons
	{
		get => FireBirdConfigs.tournament_disable_buttons;
		set
		{
			// The upper bound follows the current option list: with three options maxIndex is 2,
			// so 5 is stored as 2. An empty list gives a bound of 0.
			var maxIndex = Math.Max(0, _tournamentDisableButtonOptions.Count - 1);
			var clamped = ClampInt(value, 0, maxIndex);
			// When the clamped value equals the stored one, the notification is still raised, so a
			// bound control holding an out-of-range value re-reads the stored index.
			if (FireBirdConfigs.tournament_disable_buttons == clamped)
			{
				RaisePropertyChanged("TournamentDisableButtons");
				return;
			}

			FireBirdConfigs.tournament_disable_buttons = (byte)clamped;
			if (GlobalVar.EnabledConfigUpdate)
			{
				FireBirdConfigs.UpdateTournamentDisableButtons();
			}

			RaisePropertyChanged("TournamentDisableButtons");
		}
	}

	public IReadOnlyList<TournamentDisableButtonOption> TournamentDisableButtonOptions => _readOnlyTournamentDisableButtonOptions;

	public string TournamentModeTooltip => BuildTournamentModeTooltip();

	public int TournamentEnable
	{
		get
		{
			return FireBirdConfigs.tournament_enable;
		}
		set
		{
			if (FireBirdConfigs.tournament_enable != value)
			{
				FireBirdConfigs.tournament_enable = (byte)value;
				if (GlobalVar.EnabledConfigUpdate)
				{
					FireBirdConfigs.UpdateTournamentEnable();
				}
				RaisePropertyChanged("TournamentEnable");
			}
		}
	}

	private IReadOnlyList<string> BuildTournamentDisableButtonOptions()
	{
		// Each label falls back to a built-in string when the resource is blank. The three results
		// are ordered all / system / two-button, and their positions are the indices stored in
		// tournament_disable_buttons.
		var directionLabel = GetLocalizedText("Tournament.DisableButtons.Direction", "方向キー");

		var isDs4 = UIStateManagementService.IsDS4;
		var homeCaptureLabel = isDs4
			? LanguageResourceService.GetResource("Common.ButtonLabel.OPTIONS")
			: Key_PLUS;
		if (string.IsNullOrWhiteSpace(homeCaptureLabel))
		{
			homeCaptureLabel = isDs4 ? "OPTIONS" : "＋";
		}

		var touchPadLabel = isDs4
			? LanguageResourceService.GetResource("Common.ButtonLabel.Touchpad")
			: Key_MINUS;
		if (string.IsNullOrWhiteSpace(touchPadLabel))
		{
			touchPadLabel = isDs4 ? "Touchpad" : "－";
		}

		var psLabel = isDs4
			? LanguageResourceService.GetResource("Common.ButtonLabel.PS")
			: LanguageResourceService.GetResource("Common.ButtonLabel.Home");
		if (string.IsNullOrWhiteSpace(psLabel))
		{
			psLabel = isDs4 ? "PS" : "ホーム";
		}

		var shareLabel = isDs4
			? LanguageResourceService.GetResource("Common.ButtonLabel.SHARE")
			: LanguageResourceService.GetResource("Common.ButtonLabel.Capture");
		if (string.IsNullOrWhiteSpace(shareLabel))
		{
			shareLabel = isDs4 ? "SHARE" : "キャプチャ";
		}

		var templateAll = GetLocalizedText(
			"Tournament.DisableButtons.Option.Template.All",
			"{0}/{1}/{2}/{3}/{4}");
		var templateSystem = GetLocalizedText(
			"Tournament.DisableButtons.Option.Template.System",
			"{0}/{1}/{2}/{3}");
		var templateHomeCapture = GetLocalizedText(
			"Tournament.DisableButtons.Option.Template.HomeCapture",
			"{0}/{1}");

		var optionAll = string.Format(templateAll, homeCaptureLabel, touchPadLabel, psLabel, shareLabel, directionLabel);
		var optionSystem = string.Format(templateSystem, homeCaptureLabel, touchPadLabel, psLabel, shareLabel);
		// The two-button option is built from the PS/Home and SHARE/Capture labels, not the
		// Home-capture label used first in the other two templates.
		var optionHomeCapture = string.Format(templateHomeCapture, psLabel, shareLabel);

		return new List<string>
		{
			optionAll,
			optionSystem,
			optionHomeCapture
		};
	}

	private void RefreshTournamentDisableButtonOptions()
	{
		// The stored index is read before the option list is rebuilt, then clamped to the rebuilt
		// count. With a null config, only the notifications are raised.
		var fromConfig = FireBirdConfigs?.tournament_disable_buttons ?? 0;

		UpdateTournamentDisableButtonOptionsCollection();

		if (FireBirdConfigs == null)
		{
			RaisePropertyChanged("TournamentDisableButtons");
			RaisePropertyChanged("TournamentModeTooltip");
			return;
		}

		var clamped = ClampInt(fromConfig, 0, Math.Max(0, _tournamentDisableButtonOptions.Count - 1));
		// The clamped index is written with config updates switched off. The finally block
		// restores the previous flag even if the write throws.
		var priorUpdateFlag = GlobalVar.EnabledConfigUpdate;
		try
		{
			GlobalVar.EnabledConfigUpdate = false;
			if (FireBirdConfigs.tournament_disable_buttons != clamped)
			{
				FireBirdConfigs.tournament_disable_buttons = (byte)clamped;
			}
		}
		finally
		{
			GlobalVar.EnabledConfigUpdate = priorUpdateFlag;
		}

		RaisePropertyChanged("TournamentDisableButtons");
		RaisePropertyChanged("TournamentModeTooltip");
	}

	private void UpdateTournamentDisableButtonOptionsCollection()
	{
		// Updates the bound collection in place instead of replacing it. Entries whose label is
		// unchanged (ordinal comparison) keep their existing objects, new indices are appended,
		// changed ones are replaced, and any surplus entries are removed from the end.
		var updatedOptions = BuildTournamentDisableButtonOptions();
		var count = updatedOptions.Count;

		for (var i = 0; i < count; i++)
		{
			var newValue = new TournamentDisableButtonOption(i, updatedOptions[i]);
			if (_tournamentDisableButtonOptions.Count <= i)
			{
				_tournamentDisableButtonOptions.Add(newValue);
			}
			else if (!string.Equals(_tournamentDisableButtonOptions[i].Label, updatedOptions[i], StringComparison.Ordinal))
			{
				_tournamentDisableButtonOptions[i] = newValue;
			}
		}

		while (_tournamentDisableButtonOptions.Count > count)
		{
			_tournamentDisableButtonOptions.RemoveAt(_tournamentDisableButtonOptions.Count - 1);
		}
	}

	private string BuildTournamentModeTooltip()
	{
		var resourceKey = UIStateManagementService.IsDS4
			? "Tournament.Mode.Tooltip.DS4"
			: "Tournament.Mode.Tooltip";

		// The DS4-specific tooltip falls back to the generic key when it is missing or empty. A
		// null generic result becomes an empty string.
		var tooltip = LanguageResourceService.GetResource(resourceKey);
		if (!string.IsNullOrEmpty(tooltip))
		{
			return tooltip;
		}

		tooltip = LanguageResourceService.GetResource("Tournament.Mode.Tooltip");
		return tooltip ?? string.Empty;
	}

	public string LsMargin
	{
		get
		{
			return _lsMargin;
		}
		set
		{
			if (_lsMargin != value)
			{
				_lsMargin = value;
				RaisePropertyChanged("LsMargin");
			}
		}
	}

	public string RsMargin
	{
		get
		{
			return _rsMargin;
		}
		set
		{
			if (_rsMargin != value)
			{
				_rsMargin = value;
				RaisePropertyChanged("RsMargin");
			}
		}
	}

	public BitmapImage SnapbackImageL {
		get
		{
			return this._SnapbackImageL;
		}
		set
		{
			if (this._SnapbackImageL == value)
				return;
			this._SnapbackImageL = value;
			this.RaisePropertyChanged("SnapbackImageL");
			this.RaisePropertyChanged("SnapbackImageL");
		}
	}

	public BitmapImage SnapbackImageR
	{
		get;
		set;
	}

	public ViewModelCommand FwUpdateCommand
	{
		get
		{
			if (_FwUpdateCommand == null)
			{
				_FwUpdateCommand = new ViewModelCommand(FwUpdate);
			}
			return _FwUpdateCommand;
		}
	}

	public bool IsFirmwareVersionTooLow => !IsFWUpper;

	public bool IsBrowserToolOnly => DeviceCommunicationService?.IsBrowserToolOnly ?? false;

	/// <summary>
	/// This warning shows when no controller is connected or the firmware is browser-only. The
	/// firmware warning requires a connected, non-browser-only device, so the two are never true
	/// together.
	/// </summary>
	public bool ShouldShowNoControllerWarning => !ControllerConnected || IsBrowserToolOnly;

	public bool ShouldShowFirmwareVersionWarning => ControllerConnected && IsFirmwareVersionTooLow && !IsBrowserToolOnly;

	public string RequiredFirmwareVersionDisplayText => FormatFirmwareVersion(GlobalVar.FwVersion);

	/// <summary>
	/// The required version comes from GlobalVar.FwVersion through the BCD formatter. The {0}
	/// placeholder in the localized template receives it.
	/// </summary>
	public string FirmwareWarningDescriptionText => string.Format(GetLocalizedText("Firmware.Warning.Description", "This tool requires firmware {0} or later."), RequiredFirmwareVersionDisplayText);

	public string FirmwareWarningCurrentText => string.Format(GetLocalizedText("Firmware.Warning.Current", "Connected firmware: {0}"), FirmwareVersionDisplayText);

	public string NoControllerWarningTitleText => IsBrowserToolOnly
		? GetLocalizedText("Controller.Warning.BrowserOnly.Title", "This firmware requires the browser tool.")
		: GetLocalizedText("Controller.Warning.NotConnected.Title", "No device is connected.");

	public string NoControllerWarningDescriptionText => IsBrowserToolOnly
		? GetLocalizedText("Controller.Warning.BrowserOnly.Description", "This firmware cannot communicate with the WPF tool. Please use the browser tool below.")
		: GetLocalizedText("Controller.Warning.NotConnected.Description", "If the FireBird controller is not recognized after connecting via USB, hold either the A (○) or B (☓) button while plugging it in.");

	public bool CanResetAll => ControllerConnected && !IsFirmwareVersionTooLow && !IsBrowserToolOnly;

	public ViewModelCommand ResetCommand
	{
		get
		{
			if (_ResetCommand == null)
			{
				_ResetCommand = new ViewModelCommand(Reset);
			}
			return _ResetCommand;
		}
	}

	public void ProConColorReload()
	{
		// Runs the reload directly on the UI thread, or marshals it there synchronously with
		// Invoke from any other thread.
		if (Application.Current.Dispatcher.CheckAccess())
		{
			ProfileManagementService.ReloadProConColors();
			return;
		}
		Application.Current.Dispatcher.Invoke(delegate
		{
			ProfileManagementService.ReloadProConColors();
		});
	}

	public void FormCloseEvent()
	{
		// Each background loop checks closing and sets its thread_cancel slot on exit. The wait
		// ends when all three are set or after 500 ms, pumping UI work every 10 ms.
		closing = true;
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();
		while (true)
		{
			if (thread_cancel[0] && thread_cancel[1] && thread_cancel[2])
			{
				break;
			}
			if (stopwatch.ElapsedMilliseconds > 500)
			{
				break;
			}
			Util.WaitDoEvents(10L);
		}
		stopwatch.Stop();
		try
		{
			// The connection is closed before the process is killed. The kill happens whether or
			// not the loops finished or the close threw.
			if (ConnectionInterface.Connected())
			{
				ConnectionInterface.Close();
			}
		}
		catch (Exception e)
		{
			Console.WriteLine(e);
		}
		Process.GetCurrentProcess().Kill();
	}

	private void BackgroundProcess()
	{
		Task.Factory.StartNew(delegate
		{
			while (!closing)
			{
				// If Util.IsRiotClientRunning reports true, the process is killed at once from
				// this loop.
				if (Util.IsRiotClientRunning())
				{
					Process.GetCurrentProcess().Kill();
				}

				// Disconnect handshake: phase 1 is acknowledged by setting phase 2. This loop then
				// stays paused until other code sets the phase back to 0, checking every 4 ms with
				// focus and every 500 ms without.
				if (ControllerDisconnectPhase == 1)
				{
					ControllerDisconnectPhase = 2;
					while (ControllerDisconnectPhase != 0)
					{
						Thread.Sleep(UIStateManagementService.AppFocus ? 4 : 500);
					}
				}

				// Below the required firmware, the stick preview is not polled; the loop only
				// sleeps for a second per pass.
				if (!IsFWUpper)
				{
					Thread.Sleep(1000);
				}
				else
				{
					try
					{
						if (DeviceCommunicationService.ControllerConnected && !IsBrowserToolOnly && UIStateManagementService.AppFocus)
						{
							StickPositionViewUpdate();
						}
					}
					catch (Exception e)
					{
						Console.WriteLine(e);
					}
					Thread.Sleep(UIStateManagementService.AppFocus ? 4 : 500);
				}
			}
			thread_cancel[0] = true;
		});
		Task.Factory.StartNew(delegate
		{
			string[] knownPorts = ConnectionInterface.GetPortNames();
			// The USB device is opened once, before the loop starts. Focus is read on the UI
			// thread each pass, and the polling interval is 50 ms with focus and 500 ms without.
			GlobalVar.Wup028 = UsbDevice.OpenUsbDevice(GlobalVar.Wup028Finder);
			bool focus = false;
			bool lastFocus = focus;
			var lastComPoll = Environment.TickCount;
			while (!closing)
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					focus = Win32Support.WindowsSupport.Focus;
				});
				try
				{
					// For browser-only firmware, the connection is rechecked at most every 500 ms.
					// For non-XInput connections, a missing port name or one absent from the
					// current port list also counts as disconnected and triggers a reload.
					if (IsBrowserToolOnly && ControllerConnected && !ControllerConnecting && Environment.TickCount >= lastComPoll)
					{
						lastComPoll = Environment.TickCount + 500;
						var connected = ConnectionInterface.Connected();
						if (ConnectionInterface.ConnectionMethod != ConnectionMethod.XInput)
						{
							var connectedPortName = ConnectionInterface.GetConnectedPortName();
							if (string.IsNullOrEmpty(connectedPortName))
							{
								connected = false;
							}
							else if (!ConnectionInterface.GetPortNames().Contains(connectedPortName))
							{
								connected = false;
							}
						}

						if (!connected)
						{
							DeviceCommunicationService.CDCDeviceReload();
						}
					}

					if (!ConnectionInterface.Connected() && !ControllerConnecting)
					{
						string[] portNames = ConnectionInterface.GetPortNames();
						// While disconnected, devices reload when the port list differs from the
						// last one seen (SequenceEqual is order-sensitive) or, for XInput, when
						// the window has just gained focus. Auto-connect is attempted only when
						// exactly one port is listed.
						if (!knownPorts.SequenceEqual(portNames) || (ConnectionInterface.ConnectionMethod == ConnectionMethod.XInput && !lastFocus && focus))
						{
							knownPorts = portNames;
							DeviceCommunicationService.CDCDeviceReload();
							if (knownPorts.Length == 1)
							{
								if (_AppSetting.AutoConnect)
								{
									DeviceCommunicationService.CDCConnect();
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
				Thread.Sleep(focus ? 50 : 500);
				// lastFocus is updated after the sleep, so the next pass compares the new focus
				// reading with this one to detect a gain in focus.
				lastFocus = focus;
			}
			thread_cancel[1] = true;
		});
		Task.Factory.StartNew(delegate
		{
			while (!closing)
			{
				// While connected, the firmware update status is refreshed about once a minute,
				// and a failed refresh disables the update button.
				if (ConnectionInterface.Connected() && !ControllerConnecting && !IsBrowserToolOnly)
				{
					try
					{
						FirmwareUpdateService.RefreshFirmwareUpdateStatus();
					}
					catch
					{
						FwUpdateEnabled = false;
					}
					Thread.Sleep(60000);
				}
				else
				{
					// While disconnected, every pass about 100 ms apart refreshes status, disables
					// updates and sets a DimGray accent. That accent is copied to the palette on
					// the UI thread.
					FirmwareUpdateService.RefreshFirmwareUpdateStatus();
					FwUpdateEnabled = false;
					ThemeService.Current.ChangeAccent(Accent.FromColor(Colors.DimGray));
					Application.Current.Dispatcher.Invoke(delegate
					{
						App.ColorPalette.Accent = ThemeService.Current.Accent.Color;
					});
				}
				Thread.Sleep(100);
			}
			thread_cancel[2] = true;
		});
	}

	public void FwUpdate()
	{
		// The v3 path needs a file name and a confirmed dialog; either missing cancels silently.
		// Otherwise a null name selects the legacy download in PerformFirmwareUpdate.
		if (FirmwareUpdateService.IsV3UpdateAvailable)
		{
			var selectedFileName = FirmwareUpdateService.LatestV3FileName;
			if (string.IsNullOrWhiteSpace(selectedFileName))
			{
				return;
			}

			if (!ShowV3UpdateConfirmation())
			{
				return;
			}

			PerformFirmwareUpdate(selectedFileName);
		}
		else
		{
			PerformFirmwareUpdate(null);
		}
	}

	private bool ShowV3UpdateConfirmation()
	{
		var owner = FireBird_Config_Tool.Models.GlobalVar.Main;
		var dialog = new FireBird_Config_Tool.Views.UpdateFwV3CheckWindow
		{
			Owner = owner,
			WindowStartupLocation = WindowStartupLocation.CenterOwner
		};

		// ShowDialog returns a nullable bool, so closing the window without a result counts as
		// declining.
		return dialog.ShowDialog() == true;
	}

	private void PerformFirmwareUpdate(string v3FileName)
	{
		// Drives present before the bootloader starts are recorded, so only a newly mounted drive
		// with the expected volume label is accepted.
		DriveInfo[] drivesBefore = DriveInfo.GetDrives();
		Thread.Sleep(32);
		FireBirdConfigs.StartBootloader();
		Thread.Sleep(100);
		bool found = false;
		string rootDirectory = "";
		// Polls up to 20 times, 200 ms apart, roughly four seconds. Drives whose label cannot be
		// read are skipped by the empty catch. If several match, the last one seen is used.
		for (int j = 0; j < 20; j++)
		{
			DriveInfo[] currentDrives = DriveInfo.GetDrives();
			foreach (DriveInfo driveInfo in currentDrives)
			{
				try
				{
					if (driveInfo.VolumeLabel == "RPI-RP2" && !drivesBefore.Select((DriveInfo b) => b.Name).Contains(driveInfo.Name))
					{
						found = true;
						rootDirectory = driveInfo.Name;
					}
				}
				catch
				{
				}
			}
			if (found)
			{
				break;
			}
			Thread.Sleep(200);
		}
		// When no drive appears in time, nothing is downloaded and no message is shown.
		if (found)
		{
			if (string.IsNullOrWhiteSpace(v3FileName))
			{
				Util.Download(rootDirectory);
			}
			else
			{
				Util.DownloadFirmwareV3(rootDirectory, v3FileName);
			}
		}
	}

	private static string FormatFirmwareVersion(int version)
	{
		// The high byte holds the major number and the low byte the minor, each as two BCD digits:
		// 0x0105 gives majorBcd 0x01 and minorBcd 0x05, formatted as "Ver.1.05".
		int majorBcd = (version >> 8) & 0xFF;
		int minorBcd = version & 0xFF;

		int major = DecodeBcd(majorBcd);
		int minor = DecodeBcd(minorBcd);

		return string.Format("Ver.{0}.{1:00}", major, minor);
	}

	private static int DecodeBcd(int value)
	{
		// Tens come from the high nibble and units from the low nibble: 0x23 gives 2*10+3 = 23.
		// Nibbles above 9 are not rejected.
		return ((value >> 4) & 0x0F) * 10 + (value & 0x0F);
	}

	public void LabelRefresh()
	{
	}
}
