/*
 * Binds the main window to one FireBirdConfigs instance and supplies localized button-name lists
 * for its selectors. Most settings properties write the bound value into a field or array slot of
 * FireBirdConfigs. They call that object's matching Update method only while
 * GlobalVar.EnabledConfigUpdate is true, and they raise change notification. Key-name properties
 * ask KeyNamesService first and, when it returns null, fall back to hard-coded Japanese or English
 * arrays chosen by Util.IsJp and, for some lists, UIStateManagementService.IsDS4. Curve
 * sensitivity values come from a ProfileManagementService preset for curve indexes below 5 and
 * from stored bytes otherwise. The constructor sizes the window from the desktop DPI and fills the
 * tournament option collection.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Livet.Messaging.IO;
using Livet.EventListeners;
using Livet.Messaging.Windows;
using MahApps.Metro.Controls.Dialogs;
using SharpDX.XInput;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Properties;
using FireBird_Config_Tool.Services;

namespace FireBird_Config_Tool.ViewModels {
	public partial class MainWindowViewModel : ViewModel
	{
		/// <summary>
		/// Mutable backing store for the tournament options; the read-only wrapper below is built
		/// over it, so bindings see its changes but cannot add or remove items themselves.
		/// </summary>
		private readonly ObservableCollection<TournamentDisableButtonOption> _tournamentDisableButtonOptions;
		private readonly ReadOnlyObservableCollection<TournamentDisableButtonOption> _readOnlyTournamentDisableButtonOptions;

		/// <summary>
		/// Source of SelectedLanguage for the key-name lookups; every key-name getter treats a null
		/// setting or a null language as "en".
		/// </summary>
		public AppSetting _AppSetting = new AppSetting();

		/// <summary>
		/// Ratio of desktop DPI to 96, set once in the constructor; 1.0 stays in effect only until
		/// then.
		/// </summary>
		private double _dpiScaleX = 1.0;
		private double _dpiScaleY = 1.0;

		/// <summary>
		/// Base window size at 96 DPI; the constructor multiplies these by the DPI scale.
		/// </summary>
		private double _windowWidth = 1050;
		private double _windowHeight = 648;

		/// <summary>
		/// The configuration object that every settings property in this class reads and writes;
		/// replacing it changes what all those bindings show.
		/// </summary>
		public FireBirdConfigs FireBirdConfigs = new FireBirdConfigs();

		/// <summary>
		/// Raw stick values start at 2048, the middle of the 0..4095 raw range noted on
		/// TriggerRawMaxValue.
		/// </summary>
		private uint _hallSensorLX = 2048;
		private uint _hallSensorLY = 2048;
		private uint _hallSensorRX = 2048;
		private uint _hallSensorRY = 2048;

		private int _KeyConfigSelectedIndex = -1;
		private int _keyConfigSelectCmbIndex;

		/// <summary>
		/// Five entries, matching the five names in keyConfigNames below.
		/// </summary>
		private readonly int[] _KeyconfigSelectedPage = new int[5];
		private readonly int[] _keyMapBuffer = new int[32];
		private readonly KeyMapItem _keyMapItems = new KeyMapItem();
		private int _langIndex = -1;
		private string _lsCalibrationMessage = "";
		private string _lsMargin = "0,0,0,0";
		private uint _lsSnapbackCountBefore = uint.MaxValue;
		private uint _lX = 2048;
		private uint _lY = 2048;
		private string _rsCalibrationMessage = "";
		private string _rsMargin = "0,0,0,0";
		private uint _rsSnapbackCountBefore = uint.MaxValue;

		private uint _rX = 2048;

		private uint _rY = 2048;

		/// <summary>
		/// Starts as a blank 256 by 128 bitmap converted through Util.ToBitmapImage.
		/// </summary>
		private BitmapImage _SnapbackImageL = Util.ToBitmapImage(new Bitmap(256, 128));
		private string[] keyConfigNames =
			{"キーコンフィグ1", "キーコンフィグ2", "キーコンフィグ3", "キーコンフィグ4", "キーコンフィグ5"};

		/// <summary>
		/// Japanese and English lists of the same kind share order and length (19 entries here),
		/// with the unassigned label at index 0, so an index means the same button in either
		/// language.
		/// </summary>
		private readonly string[] keyNamesList =
		{
			"割り当てなし", "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "＋", "－", "ホーム", "キャプチャ", "左スティックボタン",
			"右スティックボタン", "上", "下", "左", "右"
		};

		private readonly string[] keyNamesList_DS4 =
		{
			"割り当てなし", "〇", "✕", "△", "□", "L1", "R1", "L2", "R2", "OPTIONS", "タッチパッドボタン", "PS", "SHARE", "L3", "R3", "上", "下",
			"左", "右"
		};

		private readonly string[] keyNamesList_DS4_EN =
		{
			"Unassigned", "〇", "✕", "△", "□", "L1", "R1", "L2", "R2", "OPTIONS Button", "Touchpad Button", "PS Button", "SHARE Button", "L3",
			"R3", "Up", "Down", "Left", "Right"
		};

		private readonly string[] keyNamesList_EN =
		{
			"Unassigned", "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "Plus", "Minus", "Home", "Capture", "L Stick Button", "R Stick Button", "Up",
			"Down", "Left", "Right"
		};

		/// <summary>
		/// The gyro lists repeat the 19 standard labels and append four extra-button entries,
		/// giving 23; the DS4 gyro lists append M1 and M2 instead, giving 21.
		/// </summary>
		private readonly string[] keyNamesGyroList =
		{
			"割り当てなし", "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "＋", "－", "ホーム", "キャプチャ", "左スティックボタン", "右スティックボタン",
			"上", "下", "左", "右", "追加ボタン1", "追加ボタン2", "追加ボタン3", "追加ボタン4"
		};
		private readonly string[] keyNamesGyroList_EN =
		{
			"Unassigned", "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "Plus", "Minus", "Home", "Capture", "L Stick Button", "R Stick Button",
			"Up", "Down", "Left", "Right", "EXB1", "EXB2", "EXB3", "EXB4"
		};

		private readonly string[] keyNamesGyroList_DS4 =
		{
			"割り当てなし", "〇", "✕", "△", "□", "L1", "R1", "L2", "R2", "OPTIONS", "タッチパッドボタン", "PS", "SHARE", "L3", "R3", "上", "下", "左", "右", "M1", "M2"
		};

		private readonly string[] keyNamesGyroList_DS4_EN = 
		{
			"Unassigned", "〇", "✕", "△", "□", "L1", "R1", "L2", "R2", "OPTIONS Button", "Touchpad Button", "PS Button", "SHARE Button", "L3", "R3", "Up", "Down", "Left", "Right", "M1", "M2"
		};

		private readonly string[] keyNamesPC =
		{
			"割り当てなし", "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "＋", "－", "ホーム", "キャプチャ", "左スティックボタン", "右スティックボタン", "上", "下",
			"左", "右"
		};

		private readonly string[] keyNamesPC_DS4 =
		{
			"割り当てなし", "〇", "✕", "△", "□", "L1", "R1", "L2", "R2", "OPTIONS", "タッチパッドボタン", "PS", "SHARE", "L3", "R3", "上", "下",
			"左", "右"
		};

		private readonly string[] keyNamesPC_DS4_EN =
		{
			"Unassigned", "〇", "✕", "△", "□", "L1", "R1", "L2", "R2", "OPTIONS Button", "Touchpad Button", "PS Button", "SHARE Button", "L3",
			"R3", "Up", "Down", "Left", "Right"
		};

		private readonly string[] keyNamesPC_EN =
		{
			"Unassigned", "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "Plus", "Minus", "Home", "Capture", "L Stick Button", "R Stick Button", "Up",
			"Down", "Left", "Right"
		};

		/// <summary>
		/// Per-console lists have their own lengths (FC 9, SFC 13, N64 15, NGC 13), so an index
		/// into one of them is not valid in another.
		/// </summary>
		private readonly string[] keyNamesFC =
		{
			"割り当てなし", "A", "B", "START", "SELECT", "上", "下", "左", "右"
		};

		private readonly string[] keyNamesFC_EN =
		{
			"Unassigned", "A", "B", "START", "SELECT", "Up", "Down", "Left", "Right"
		};

		private readonly string[] keyNamesSFC =
		{
			"割り当てなし", "A", "B", "X", "Y", "L", "R", "START", "SELECT", "上", "下", "左", "右"
		};

		private readonly string[] keyNamesSFC_EN =
		{
			"Unassigned", "A", "B", "X", "Y", "L", "R", "START", "SELECT", "Up", "Down", "Left", "Right"
		};

		private readonly string[] keyNamesN64 =
		{
			"割り当てなし", "A", "B", "Cボタン上", "Cボタン下", "Cボタン左", "Cボタン右", "L", "R", "Z", "START", "十字キー上", "十字キー下", "十字キー左", "十字キー右"
		};

		private readonly string[] keyNamesN64_EN =
		{
			"Unassigned", "A", "B", "C Button Up", "C Button Down", "C Button Left", "C Button Right", "L", "R", "Z", "START", "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right"
		};

		private readonly string[] keyNamesNGC =
		{
			"割り当てなし", "A", "B", "X", "Y", "L", "R", "Z", "START", "上", "下", "左", "右"
		};

		private readonly string[] keyNamesNGC_EN =
		{
			"Unassigned", "A", "B", "X", "Y", "L", "R", "Z", "START", "Up", "Down", "Left", "Right"
		};

		private string[] langItems = {"日本語", "English"};

		private readonly Bitmap lsBitmap = new Bitmap(200, 200);
		private int platformBuffer = -2;
		private Image previewLS = new Bitmap(200, 200);
		private Image previewRS = new Bitmap(200, 200);
		private Bitmap rsBitmap = new Bitmap(200, 200);
		private readonly bool[] thread_cancel = new bool[3];

		private readonly UserSettingsSecurity userSettingsSecurity = new UserSettingsSecurity();
		private ViewModelCommand _DeviceColorDeleteCommand;

		private ViewModelCommand _DeviceColorLoadCommand;

		private ViewModelCommand _DeviceColorSaveCommand;

		private ViewModelCommand _FwUpdateCommand;

		private ViewModelCommand _ResetCommand;

		private bool closing = false;

		private bool langBuffer = false;

		private IKeyNamesService _keyNamesService;
		private IApplicationSettingsService _applicationSettingsService;
		private IColorAndLedService _colorAndLedService;
		private ViewModelCommand _CDCDeviceReloadCommand;

		private ViewModelCommand _CDCConnectCommand;

		private ViewModelCommand _ToggleConnectionCommand;

		private IDeviceCommunicationService _deviceCommunicationService;
		private bool _wasControllerConnected = false;

		/// <summary>
		/// The setter is empty, so assigning has no effect and the getter always returns the
		/// instance created with this object.
		/// </summary>
		public KeyMapItem KeyMapItem
		{
			get { return _keyMapItems; }

			set
			{
			}
		}

		/// <summary>
		/// ToolVersion is formatted as at least three digits and split around the first one, e.g.
		/// 123 gives "v1.23" and 5 gives "005", so "v0.05".
		/// </summary>
		public string SoftWareTitle =>
			$"FireBird Config Tool v{GlobalVar.ToolVersion.ToString("D3")[0]}.{GlobalVar.ToolVersion.ToString("D3")[1]}{GlobalVar.ToolVersion.ToString("D3")[2]}";

		public string AppIcon
		{
			get
			{
				// Checks run in order: platform 3 with the light theme gets the "_p" icon, any
				// other light-theme case gets "_o", and every dark case gets "_w".
				if (FireBirdConfigs.platform == 3 &&
				    ModernWpf.ThemeManager.Current.ApplicationTheme == ModernWpf.ApplicationTheme.Light)
				    return "FB_ICON_p.png";
				if (ModernWpf.ThemeManager.Current.ApplicationTheme == ModernWpf.ApplicationTheme.Light)
					return "FB_ICON_o.png";
				return "FB_ICON_w.png";

			}
		}

		private ILanguageResourceService _languageResourceService;
		private IFirmwareUpdateService _firmwareUpdateService;

		/// <summary>
		/// Builds a new array on each read, so callers get a snapshot of the list at that moment.
		/// </summary>
		public string[] DeviceColorList => ProfileManagementService.DeviceColorList.ToArray();

		public ViewModelCommand DeviceColorLoadCommand
		{
			get
			{
				// Each command is created on first access and cached, so every binding shares one
				// instance.
				if (_DeviceColorLoadCommand == null)
				{
					_DeviceColorLoadCommand = new ViewModelCommand(DeviceColorLoad);
				}

				return _DeviceColorLoadCommand;
			}
		}

		public ViewModelCommand DeviceColorSaveCommand
		{
			get
			{
				if (_DeviceColorSaveCommand == null)
				{
					_DeviceColorSaveCommand = new ViewModelCommand(DeviceColorSave);
				}

				return _DeviceColorSaveCommand;
			}
		}

		public ViewModelCommand DeviceColorDeleteCommand
		{
			get
			{
				if (_DeviceColorDeleteCommand == null)
				{
					_DeviceColorDeleteCommand = new ViewModelCommand(DeviceColorDelete);
				}

				return _DeviceColorDeleteCommand;
			}
		}

		public IKeyNamesService KeyNamesService
		{
			get
			{
				// Created lazily with the default implementation; assigning null through the
				// setter makes the next read create a fresh default.
				if (_keyNamesService == null)
					_keyNamesService = new KeyNamesService();
				return _keyNamesService;
			}
			set { _keyNamesService = value; }
		}

		public string[] KeyNames
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesList(currentLanguage, UIStateManagementService.IsDS4);
				// A non-null result from the service wins even if its length differs from the
				// built-in arrays.
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (Util.IsJp())
				{
					// The fallback is chosen by Util.IsJp, not by currentLanguage, so
					// SelectedLanguage only affects the external lookup. The returned arrays are
					// the shared readonly fields, so callers must not change their elements.
					if (!UIStateManagementService.IsDS4)
						return keyNamesList;
					return keyNamesList_DS4;
				}
				if (!UIStateManagementService.IsDS4)
					return keyNamesList_EN;
				return keyNamesList_DS4_EN;
			}
		}

		/// <summary>
		/// Same lookup order as KeyNames, but it uses the gyro lists, which carry the extra
		/// entries.
		/// </summary>
		public string[] GyroKeyNames
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesGyro(currentLanguage, UIStateManagementService.IsDS4);
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (Util.IsJp())
				{
					if (!UIStateManagementService.IsDS4)
						return keyNamesGyroList;
					return keyNamesGyroList_DS4;
				}
				if (!UIStateManagementService.IsDS4)
					return keyNamesGyroList_EN;
				return keyNamesGyroList_DS4_EN;
			}
		}

		/// <summary>
		/// Always asks for and falls back to the PlayStation labels, whatever
		/// UIStateManagementService.IsDS4 says.
		/// </summary>
		public string[] KeyNamesPlayStation
		{ get 
		  {
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesList(currentLanguage, true); // DS4 = true for PlayStation
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (!Util.IsJp())
					return keyNamesList_DS4_EN;
				return keyNamesList_DS4;
		  }
		}
		public string[] KeyNamesPS3 {
			get
			{
				// PS3 uses the same PlayStation controller layout as PS4/PS5.
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesList(currentLanguage, true); // DS4 = true for PlayStation
				// Both branches produce a private copy: LINQ ToArray copies the service result,
				// and Clone copies the shared field, so the edits below never alter the DS4 arrays
				// the other properties return.
				string[] keyNames = externalKeyNames != null
					? externalKeyNames.ToArray()
					: (Util.IsJp() ? (string[])keyNamesList_DS4.Clone() : (string[])keyNamesList_DS4_EN.Clone());

				// The label at index 12 is read before the edits below. With the English fallback,
				// index 12 is "SHARE Button", and indexes 9 to 11 ("OPTIONS Button", "Touchpad
				// Button", "PS Button") are replaced with Key_START, Key_SELECT and Key_PS.
				string shareLabel = keyNames.Length > 12 ? keyNames[12] : null;
				if (keyNames.Length > 12)
				{
					keyNames[9] = Key_START;
					keyNames[10] = Key_SELECT;
					keyNames[11] = Key_PS;
				}
				// Removal is case-insensitive and drops every entry equal to the saved index-12
				// label, plus any "M1" or "M2". The 19-entry English fallback becomes 18 entries,
				// with every entry after index 11 moving down one place. Lists of 12 or fewer
				// entries skip both the relabelling and the share removal.
				List<string> pS3Keys = keyNames.ToList();
				if (!string.IsNullOrEmpty(shareLabel))
					pS3Keys.RemoveAll(name => string.Equals(name, shareLabel, StringComparison.OrdinalIgnoreCase));
				pS3Keys.RemoveAll(name => string.Equals(name, "M1", StringComparison.OrdinalIgnoreCase) ||
											string.Equals(name, "M2", StringComparison.OrdinalIgnoreCase));
				return pS3Keys.ToArray();
			}
		}

		/// <summary>
		/// Always uses the non-DS4 labels, whatever UIStateManagementService.IsDS4 says.
		/// </summary>
		public string[] KeyNamesSwitch
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesList(currentLanguage, false); // DS4 = false for Switch
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (!Util.IsJp())
					return keyNamesList_EN;
				return keyNamesList;
			}
		}
		/// <summary>
		/// Uses the PC lookup on the service but follows the same IsDS4 and Util.IsJp fallback
		/// rules as KeyNames.
		/// </summary>
		public string[] KeyNamesPC
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesPC(currentLanguage, UIStateManagementService.IsDS4);
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (Util.IsJp())
				{
					if (!UIStateManagementService.IsDS4)
						return keyNamesPC;
					return keyNamesPC_DS4;
				}
				if (!UIStateManagementService.IsDS4)
					return keyNamesPC_EN;
				return keyNamesPC_DS4_EN;
			}
		}

		/// <summary>
		/// The retro-console lookups take only the language; none of them depend on IsDS4.
		/// </summary>
		public string[] KeyNamesFC
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesFC(currentLanguage);
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (!Util.IsJp())
					return keyNamesFC_EN;
				return keyNamesFC;
			}
		}

		public string[] KeyNamesSFC
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesSFC(currentLanguage);
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (!Util.IsJp())
					return keyNamesSFC_EN;
				return keyNamesSFC;
			}
		}
		public string[] KeyNamesN64
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesN64(currentLanguage);
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (!Util.IsJp())
					return keyNamesN64_EN;
				return keyNamesN64;
			}
		}

		public string[] KeyNamesNGC
		{
			get 
			{
				// Get current language from AppSetting
				string currentLanguage = _AppSetting?.SelectedLanguage ?? "en";
				
				// Try to get key names from external file
				string[] externalKeyNames = KeyNamesService.GetKeyNamesNGC(currentLanguage);
				if (externalKeyNames != null)
				{
					return externalKeyNames;
				}
				
				// Fallback to hardcoded arrays
				if (!Util.IsJp())
					return keyNamesNGC_EN;
				return keyNamesNGC;
			}
		}


		/// <summary>
		/// BitConverter renders the bytes as hyphen-separated hex pairs, e.g. {0x12, 0xAB} becomes
		/// "12-AB".
		/// </summary>
		public string MacAddressText => BitConverter.ToString(FireBirdConfigs.mac_address);

		/// <summary>
		/// Unlike the curve, resolution and trigger setters, the filter setters raise change
		/// notification only while GlobalVar.EnabledConfigUpdate is true. The field is still
		/// assigned when the flag is false.
		/// </summary>
		public int LsRcFilter
		{
			get { return FireBirdConfigs.lRcFilter; }
			set
			{
				// The cast to short keeps only the low 16 bits in an unchecked context, e.g. 70000
				// is stored as 4464.
				FireBirdConfigs.lRcFilter = (short)value;

				if (GlobalVar.EnabledConfigUpdate)
				{
					FireBirdConfigs.UpdateLsRcFilter();
					RaisePropertyChanged();
				}
			}
		}

		public int RsRcFilter
		{
			get { return FireBirdConfigs.rRcFilter; }
			set
			{
				FireBirdConfigs.rRcFilter = (short)value;

				if (GlobalVar.EnabledConfigUpdate)
				{
					FireBirdConfigs.UpdateRsRcFilter();
					RaisePropertyChanged();
				}
			}
		}

		public int LsCurveIndex
		{
			get { return FireBirdConfigs.lCurveIndex; }
			set
			{
				FireBirdConfigs.lCurveIndex = (byte)value;
				// The four sensitivity getters depend on the curve index, so they are refreshed
				// before the Update call. A byte cast wraps values outside 0..255, e.g. 256 is
				// stored as 0.
				RaisePropertyChanged(nameof(LsCalibrationSensitivityP1x));
				RaisePropertyChanged(nameof(LsCalibrationSensitivityP2x));
				RaisePropertyChanged(nameof(LsCalibrationSensitivityP1y));
				RaisePropertyChanged(nameof(LsCalibrationSensitivityP2y));


				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateLsCurveIndex();
				RaisePropertyChanged();
			}
		}

		public int RsCurveIndex
		{
			get { return FireBirdConfigs.rCurveIndex; }
			set
			{
				FireBirdConfigs.rCurveIndex = (byte)value;
				RaisePropertyChanged(nameof(RsCalibrationSensitivityP1x));
				RaisePropertyChanged(nameof(RsCalibrationSensitivityP2x));
				RaisePropertyChanged(nameof(RsCalibrationSensitivityP1y));
				RaisePropertyChanged(nameof(RsCalibrationSensitivityP2y));

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateRsCurveIndex();
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Stored as a byte, so values outside 0..255 wrap in an unchecked context.
		/// </summary>
		public int LsResolution
		{
			get { return FireBirdConfigs.lsResolution; }
			set
			{
				FireBirdConfigs.lsResolution = (byte)value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateLsResolution();
				RaisePropertyChanged();
			}
		}

		public int RsResolution
		{
			get { return FireBirdConfigs.rsResolution; }
			set
			{
				FireBirdConfigs.rsResolution = (byte)value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateRsResolution();
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// triggerValue holds six slots: 0 to 2 are left min, digital and max, and 3 to 5 the same
		/// for the right. Every one of the six setters sends the whole array through the single
		/// UpdateTriggerValue call.
		/// </summary>
		public uint LTriggerMin
		{
			get { return FireBirdConfigs.triggerValue[0]; }
			set
			{
				FireBirdConfigs.triggerValue[0] = value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateTriggerValue();
				RaisePropertyChanged();
			}
		}

		public uint LTriggerDigital
		{
			get { return FireBirdConfigs.triggerValue[1]; }
			set
			{
				FireBirdConfigs.triggerValue[1] = value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateTriggerValue();
				RaisePropertyChanged();
			}
		}

		public uint LTriggerMax
		{
			get { return FireBirdConfigs.triggerValue[2]; }
			set
			{
				FireBirdConfigs.triggerValue[2] = value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateTriggerValue();
				RaisePropertyChanged();
			}
		}

		public uint RTriggerMin
		{
			get { return FireBirdConfigs.triggerValue[3]; }
			set
			{
				FireBirdConfigs.triggerValue[3] = value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateTriggerValue();
				RaisePropertyChanged();
			}
		}

		public uint RTriggerDigital
		{
			get { return FireBirdConfigs.triggerValue[4]; }
			set
			{
				FireBirdConfigs.triggerValue[4] = value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateTriggerValue();
				RaisePropertyChanged();
			}
		}

		public uint RTriggerMax
		{
			get { return FireBirdConfigs.triggerValue[5]; }
			set
			{
				FireBirdConfigs.triggerValue[5] = value;

				if (GlobalVar.EnabledConfigUpdate)
					FireBirdConfigs.UpdateTriggerValue();
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Curve indexes 0 to 4 are presets whose points come from ProfileManagementService. Index
		/// 5 and above selects a custom block of four bytes in lCalibrationSensitivity, ordered
		/// P1x, P1y, P2x, P2y.
		/// </summary>
		public int LsCalibrationSensitivityP1x
		{
			get
			{
				if (LsCurveIndex >= 5)
					return FireBirdConfigs.lCalibrationSensitivity[(LsCurveIndex - 5) * 4 + 0];
				return ProfileManagementService.GetPresetCurveP1x(LsCurveIndex);
			}
			set
			{
				// While a preset is selected the setter does nothing at all: no store, no Update
				// call and no change notification, so the UI keeps the preset value.
				if (LsCurveIndex >= 5)
				{
					FireBirdConfigs.lCalibrationSensitivity[(LsCurveIndex - 5) * 4 + 0] = (byte)value;

					if (GlobalVar.EnabledConfigUpdate)
						FireBirdConfigs.UpdateLsSensitivity();
					RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Offset is 1 + (index - 5) * 4; e.g. LsCurveIndex 6 gives base 4, so P1y is byte 5 and
		/// P2y is byte 7.
		/// </summary>
		public int LsCalibrationSensitivityP1y
		{
			get
			{
				if (LsCurveIndex >= 5)
					return FireBirdConfigs.lCalibrationSensitivity[1 + (LsCurveIndex - 5) * 4 + 0];
				return ProfileManagementService.GetPresetCurveP1y(LsCurveIndex);
			}
			set
			{
				if (LsCurveIndex >= 5)
				{
					FireBirdConfigs.lCalibrationSensitivity[1 + (LsCurveIndex - 5) * 4 + 0] = (byte)value;

					if (GlobalVar.EnabledConfigUpdate)
						FireBirdConfigs.UpdateLsSensitivity();
					RaisePropertyChanged();
				}
			}
		}

		public int LsCalibrationSensitivityP2x
		{
			get
			{
				if (LsCurveIndex >= 5)
					return FireBirdConfigs.lCalibrationSensitivity[2 + (LsCurveIndex - 5) * 4 + 0];
				return ProfileManagementService.GetPresetCurveP2x(LsCurveIndex);
			}
			set
			{
				if (LsCurveIndex >= 5)
				{
					FireBirdConfigs.lCalibrationSensitivity[2 + (LsCurveIndex - 5) * 4 + 0] = (byte)value;

					if (GlobalVar.EnabledConfigUpdate)
						FireBirdConfigs.UpdateLsSensitivity();
					RaisePropertyChanged();
				}
			}
		}

		public int LsCalibrationSensitivityP2y
		{
			get
			{
				if (LsCurveIndex >= 5)
					return FireBirdConfigs.lCalibrationSensitivity[3 + (LsCurveIndex - 5) * 4 + 0];
				return ProfileManagementService.GetPresetCurveP2y(LsCurveIndex);
			}
			set
			{
				if (LsCurveIndex >= 5)
				{
					FireBirdConfigs.lCalibrationSensitivity[3 + (LsCurveIndex - 5) * 4 + 0] = (byte)value;

					if (GlobalVar.EnabledConfigUpdate)
						FireBirdConfigs.UpdateLsSensitivity();
					RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Same layout as the left stick, using rCalibrationSensitivity, RsCurveIndex and
		/// UpdateRsSensitivity.
		/// </summary>
		public int RsCalibrationSensitivityP1x
		{
			get
			{
				if (RsCurveIndex >= 5)
					return FireBirdConfigs.rCalibrationSensitivity[(RsCurveIndex - 5) * 4 + 0];
				return ProfileManagementService.GetPresetCurveP1x(RsCurveIndex);
			}
			set
			{
				if (RsCurveIndex >= 5)
				{
					FireBirdConfigs.rCalibrationSensitivity[(RsCurveIndex - 5) * 4 + 0] = (byte)value;

					if (GlobalVar.EnabledConfigUpdate)
						FireBirdConfigs.UpdateRsSensitivity();
					RaisePropertyChanged();
				}
			}
		}

		public int RsCalibrationSensitivityP1y
		{
			get
			{
				if (RsCurveIndex >= 5)
					return FireBirdConfigs.rCalibrationSensitivity[1 + (RsCurveIndex - 5) * 4 + 0];
				return ProfileManagementService.GetPresetCurveP1y(RsCurveIndex);
			}
			set
			{
				if (RsCurveIndex >= 5)
				{
					FireBirdConfigs.rCalibrationSensitivity[1 + (RsCurveIndex - 5) * 4 + 0] = (byte)value;

					if (GlobalVar.EnabledConfigUpdate)
						FireBirdConfigs.UpdateRsSensitivity();
					RaisePropertyChanged();
				}
			}
		}


		public MainWindowViewModel()
		{
			// DPIスケーリングの計算
			double dpiX = 96.0;
			double dpiY = 96.0;
			
			// ビューでのDPIスケーリングを計算（デスクトップのDPI値で計算）
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
			{
				// Graphics.FromHwnd with IntPtr.Zero measures the desktop, so the scale reflects
				// the desktop DPI rather than the monitor the window later appears on.
				dpiX = g.DpiX;
				dpiY = g.DpiY;
			}
			
			// 96 DPI is the 1.0 baseline; e.g. 144 DPI gives 1.5, so the window becomes 1575 by
			// 972.
			_dpiScaleX = dpiX / 96.0;
			_dpiScaleY = dpiY / 96.0;
			
			_windowWidth = 1050 * _dpiScaleX;
			_windowHeight = 648 * _dpiScaleY;
			
			// Both collections must exist before UpdateTournamentDisableButtonOptionsCollection
			// runs, because the wrapper is built over the backing collection.
			_tournamentDisableButtonOptions = new ObservableCollection<TournamentDisableButtonOption>();
			_readOnlyTournamentDisableButtonOptions = new ReadOnlyObservableCollection<TournamentDisableButtonOption>(_tournamentDisableButtonOptions);
			UpdateTournamentDisableButtonOptionsCollection();
		}

		private IGyroSettingsService _gyroSettingsService;

		/// <summary>
		/// The calibration and correction flags default to false.
		/// </summary>
		private bool _gyroCalibrationRunning = false;

		private IKeyConfigurationService _keyConfigurationService;
		private IProfileManagementService _profileManagementService;
		private IRumbleConfigurationService _rumbleConfigurationService;
		private IStickCalibrationService _stickCalibrationService;

		//キャリブレーション中か
		private bool _lsCalibrationRunning = false;
		private bool _rsCalibrationRunning = false;

		//デジタル入力判定リマッピング機能中か
		private bool _lsAngleCorrectionRunning = false;
		private bool _rsAngleCorrectionRunning = false;

		private ViewModelCommand _lsCalibrationCommand;

		/// <summary>
		/// Distances are stored as ints, separately from the raw trigger values held in
		/// triggerValue.
		/// </summary>
		private int _lsDistance;
		private int _rsDistance;
		private int _ltdistance;
		private int _ltRawDistance;
		private int _rtDistance;
		private int _rtRawDistance;
		private ViewModelCommand _rsCalibrationCommand;
		private ViewModelCommand _lsAngleCorrectionCommand;
		private ViewModelCommand _rsAngleCorrectionCommand;
		private ViewModelCommand _lsCalibrationCancelCommand;
		private ViewModelCommand _rsCalibrationCancelCommand;
		private ViewModelCommand _lsAngleCorrectionCancelCommand;
		private ViewModelCommand _rsAngleCorrectionCancelCommand;
		/// <summary>
		/// All trigger millimetre constants are doubles, so divisions with them are not truncated
		/// to whole numbers.
		/// </summary>
		private const double TriggerDisplayStepMm = 0.05;
		/// <summary>Full hall range in raw units (0..4095).</summary>
		private const double TriggerRawMaxValue = 4095.0;
		/// <summary>
		/// The constants agree: 512 steps times 0.015625 mm gives 8.0 mm, the display maximum,
		/// while 512 times 0.0126953125 mm gives 6.5 mm.
		/// </summary>
		private const double TriggerRangeSteps = 512.0;
		private const double DefaultTriggerUnitMm = 0.015625;
		private const double GameCubeTriggerUnitMm = 0.0126953125;
		private const double TriggerDisplayMaxMm = 8.0;
		private const double RapidSensitivityMinMm = 0.05;

		//トリガーキャリブレーション用
		private ViewModelCommand _startLTriggerCalibrationCommand;

		private ViewModelCommand _finishLTriggerCalibrationCommand;
		private ViewModelCommand _cancelLTriggerCalibrationCommand;
		private ViewModelCommand _startRTriggerCalibrationCommand;
		private ViewModelCommand _finishRTriggerCalibrationCommand;

		private ViewModelCommand _cancelRTriggerCalibrationCommand;

		/// <summary>
		/// Per-side trigger calibration state. The minimum fields further down start at
		/// ushort.MaxValue, while the maximum fields start at 0.
		/// </summary>
		private bool _lTriggerCalibrationRunning = false;
		private bool _rTriggerCalibrationRunning = false;
		private ushort _lTriggerCalibrationMax = 0;
		private ushort _rTriggerCalibrationMax = 0;
		private int _lTriggerCorrectedValue;
		private int _rTriggerCorrectedValue;
		private int _lTriggerOutputValue;
		private int _rTriggerOutputValue;
		private IUIStateManagementService _uiStateManagementService;
		private string _stickPosLabelL = "";
		private string _stickPosNormalizationLabelL = "";
		private string _stickAngleLabelL = "";
		private string _stickDistanceLabelL = "";
		private string _stickPosLabelR = "";
		private string _stickPosNormalizationLabelR = "";
		private string _stickAngleLabelR = "";
		private string _stickDistanceLabelR = "";
		private ushort _lTriggerCalibrationMin = ushort.MaxValue;
		private ushort _rTriggerCalibrationMin = ushort.MaxValue;

		/// <summary>
		/// Start empty rather than null, so bindings show blank text until a calibration message is
		/// set.
		/// </summary>
		private string _lTriggerCalibrationMessage = string.Empty;
		private string _rTriggerCalibrationMessage = string.Empty;
	}
}
