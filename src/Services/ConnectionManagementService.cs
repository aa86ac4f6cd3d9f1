/*
 * Tracks the connection state of a controller and keeps the UI in step with it. Connect requests
 * go through CDCConnect, which sends the selected port to a serial (CDC), LibUSB or XInput path.
 * The successful paths end in DeviceConnect, which reloads the configuration on a background task
 * and sets the accent colour. For XInput, a 500 ms DispatcherTimer watches connection and
 * authentication, connects or disconnects on each change, and retries authentication every 5
 * seconds. StickPositionViewUpdate is a polling routine that unpacks stick, snapback and trigger
 * data into the main view model for whichever page is showing. Property setters raise
 * PropertyChanged only when the value actually changes.
 */
using FireBird_Config_Tool.Models;
using System;
using System.Drawing;
using System.Linq;
using ControlzEx.Theming;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Drawing.Point;
using Color = System.Windows.Media.Color;
using Brushes = System.Drawing.Brushes;
using Pens = System.Drawing.Pens;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// 连接管理服务实现
    /// </summary>
    public class ConnectionManagementService : IConnectionManagementService, INotifyPropertyChanged
    {
        #region 连接状态

        private bool _controllerConnecting = false;
        private bool _controllerConnected = false;
        /// <summary>
        /// Only 0, 1 and 3 are set here. CDCDeviceReload sets 1 and waits, then sets 3 while it
        /// tears down, then sets 0. Any value other than 0 makes CDCConnect and CDCDeviceReload
        /// return at once.
        /// </summary>
        private int _controllerDisconnectPhase = 0;

        public bool ControllerConnecting
        {
            get => _controllerConnecting;
            set
            {
                if (_controllerConnecting != value)
                {
                    _controllerConnecting = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool ControllerConnected
        {
            get => _controllerConnected;
            set
            {
                if (_controllerConnected != value)
                {
                    _controllerConnected = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int ControllerDisconnectPhase
        {
            get => _controllerDisconnectPhase;
            set
            {
                if (_controllerDisconnectPhase != value)
                {
                    _controllerDisconnectPhase = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region 设备列表

        /// <summary>
        /// _cdcItems holds the display labels and _cdcPorts holds the port identifiers.
        /// CDCDeviceLoad fills both arrays from the same lookup so that an index into one matches
        /// the other, and DeviceListComboBox_SelectedIndex is used as that shared index.
        /// </summary>
        private string[] _cdcItems = new string[0];
        private string[] _cdcPorts = new string[0];
        private string _deviceListComboBox_Text = "";
        private int _deviceListComboBox_SelectedIndex = 0;

        public string[] CDCItems
        {
            get => _cdcItems;
            set
            {
                // Arrays are compared by reference, so assigning a new array with the same
                // contents still raises PropertyChanged.
                if (_cdcItems != value)
                {
                    _cdcItems = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read-only outside this class; it changes only when CDCDeviceLoad replaces the array.
        /// </summary>
        public string[] CdcPorts => _cdcPorts;

        public int DeviceListComboBox_SelectedIndex
        {
            get => _deviceListComboBox_SelectedIndex;
            set
            {
                if (value != _deviceListComboBox_SelectedIndex)
                {
                    _deviceListComboBox_SelectedIndex = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string DeviceListComboBox_Text
        {
            get => _deviceListComboBox_Text;
            set
            {
                if (value != _deviceListComboBox_Text)
                {
                    _deviceListComboBox_Text = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region 摇杆位置数据

        /// <summary>
        /// The raw hall sensor values and the rebuilt positions are written only by
        /// StickPositionViewUpdate. They keep their last values when a poll returns early.
        /// </summary>
        private uint _hallSensorLX = 0;
        private uint _hallSensorLY = 0;
        private uint _hallSensorRX = 0;
        private uint _hallSensorRY = 0;
        private uint _lX = 0;
        private uint _lY = 0;
        private uint _rX = 0;
        private uint _rY = 0;

        public uint HallSensorLX => _hallSensorLX;
        public uint HallSensorLY => _hallSensorLY;
        public uint HallSensorRX => _hallSensorRX;
        public uint HallSensorRY => _hallSensorRY;
        public uint LX => _lX;
        public uint LY => _lY;
        public uint RX => _rX;
        public uint RY => _rY;

        private DispatcherTimer? _xinputMonitorTimer = null;
        /// <summary>
        /// _lastXInputConnected holds the authentication result seen on the previous tick, so the
        /// tick handler acts on changes and not on every poll. _lastAuthenticationAttempt sets the
        /// 5-second retry window. _isAuthenticating blocks overlapping background authentication
        /// calls.
        /// </summary>
        private bool _lastXInputConnected = false;
        private DateTime _lastAuthenticationAttempt = DateTime.MinValue;
        private bool _isAuthenticating = false;
        /// <summary>
        /// These hold the snapback counters from the previous poll. A graph is redrawn only when
        /// the device counter differs from them.
        /// </summary>
        private uint _lsSnapbackCountBefore = 0;
        private uint _rsSnapbackCountBefore = 0;

        #endregion

        #region 设备连接

        /// <summary>
        /// Runs on a background task, so the caller returns before the configuration has loaded. If
        /// MWVM or its configuration is missing, the task returns early and leaves
        /// ControllerConnected unchanged, but the finally block still clears ControllerConnecting.
        /// </summary>
        public void DeviceConnect()
        {
            Task.Factory.StartNew(() => // StartNewで実行する(無いと、DeviceNotifyがようわからんところで発生して死ぬ)
            {
                try
                {
                    var mwvm = GlobalVar.Main?.MWVM;
                    if (mwvm?.FireBirdConfigs == null)
                    {
                        return;
                    }
                    // If Reload or ComponentRefresh throws, ControllerConnected is never set to
                    // true. The finally block still runs, and the exception stays inside the task.
                    mwvm.FireBirdConfigs.Reload(254);
                    mwvm.ComponentRefresh();
                    ControllerConnected = true;
                    ControllerConnecting = false;
                }
                finally
                {
                    //接続できなくても、最後に必ずControllerConnectingをfalseにする。
                    var mwvm = GlobalVar.Main?.MWVM;
                    if (mwvm?.FireBirdConfigs != null)
                    {
                        // Platform 3 gets the accent ARGB(255, 0x8f, 0x1c, 0xff); every other
                        // platform gets OrangeRed. Dispatcher.Invoke blocks this background task
                        // until the UI thread has applied both the theme scheme and the palette
                        // accent.
                        if (mwvm.FireBirdConfigs.platform == 3) // GEMINI
                        {
                            // GEMINI専用のテーマ色設定 #ff8f1cff
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // 按键、复选框、滑块勾选
                                ThemeManager.Current.ChangeThemeColorScheme(Application.Current, Color.FromArgb(255, 0x8f, 0x1c, 0xff).ToString());
                                // 横条、进度条
                                if (App.ColorPalette != null)
                                {
                                    App.ColorPalette.Accent = Color.FromArgb(255, 0x8f, 0x1c, 0xff);
                                }
                            });
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // 按键、复选框、滑块勾选
                                ThemeManager.Current.ChangeThemeColorScheme(Application.Current, Colors.OrangeRed.ToString());
                                // 横条、进度条
                                if (App.ColorPalette != null)
                                {
                                    App.ColorPalette.Accent = Colors.OrangeRed;
                                }
                            });
                        }
                    }
                    // This is cleared again because the early return and exception paths skip the
                    // assignment in the try block.
                    ControllerConnecting = false;
                }
            });
        }

        /// <summary>
        /// XInput opens with an empty argument. The monitor starts whether or not authentication
        /// succeeds, so a failed first attempt is retried by the timer about 5 seconds after the
        /// time recorded here.
        /// </summary>
        public void XInputConnect()
        {
            try
            {
                ConnectionInterface.ConnectionMethod = ConnectionMethod.XInput;
                ConnectionInterface.Open("");
                bool authResult = ConnectionInterface.XInputAuthenticated();
                // 记录首次认证尝试时间
                _lastAuthenticationAttempt = DateTime.Now;
                // 启动XInput监控
                StartXInputMonitoring();
                
                // 认证成功才继续连接
                if (authResult)
                {
                    DeviceConnect();
                }
                else
                {
                    // 认证失败，保持未连接状态，由监控稍后重试
                    ControllerConnecting = false;
                    // ControllerConnecting must be cleared here, because CDCConnect set it before
                    // calling and DeviceConnect, which would otherwise clear it, is not reached on
                    // this path.
                    ControllerConnected = false;
                }
            }
            catch
            {
                // 连接失败
                ControllerConnecting = false;
            }
        }

        /// <summary>
        /// Calling this again does nothing while a timer exists. A DispatcherTimer ticks on the
        /// dispatcher of the thread that created it.
        /// </summary>
        public void StartXInputMonitoring()
        {
            if (_xinputMonitorTimer == null)
            {
                _xinputMonitorTimer = new DispatcherTimer();
                _xinputMonitorTimer.Interval = TimeSpan.FromMilliseconds(500); // 500ms检测一次
                _xinputMonitorTimer.Tick += XInputMonitorTimer_Tick;
                _xinputMonitorTimer.Start();
            }
        }

        /// <summary>
        /// Setting the field to null lets a later StartXInputMonitoring call create a fresh timer.
        /// </summary>
        public void StopXInputMonitoring()
        {
            if (_xinputMonitorTimer != null)
            {
                _xinputMonitorTimer.Stop();
                _xinputMonitorTimer = null;
            }
        }

        /// <summary>
        /// The tick reads the connection state, then the authentication state, and compares the
        /// result with the previous tick. Example: if authentication goes from false to true while
        /// the service is neither connected nor connecting, it sets ControllerConnecting and calls
        /// DeviceConnect. If it goes from true to false, it clears ControllerConnected and greys
        /// the theme. If it does not change, neither branch runs.
        /// </summary>
        private void XInputMonitorTimer_Tick(object? sender, EventArgs? e)
        {
            try
            {
                // 如果不是XInput模式，跳过检测
                if (ConnectionInterface.ConnectionMethod != ConnectionMethod.XInput)
                {
                    return;
                }


                // 检测XInput连接状态
                bool xinputConnected = false;
                // An exception while checking the connection is treated the same as a disconnected
                // device.
                try
                {
                    xinputConnected = ConnectionInterface.XInputConnected();
                }
                catch
                {
                    // 如果检测时出现异常，说明连接不可用
                    xinputConnected = false;
                }
                bool currentConnected = false;

                // 检测认证状态
                if (xinputConnected)
                {
                    // Authentication is asked for only when a device is present, so a missing
                    // device always counts as not authenticated.
                    currentConnected = ConnectionInterface.XInputAuthenticated();
                }

                // 如果认证状态改变
                if (currentConnected != _lastXInputConnected)
                {
                    _lastXInputConnected = currentConnected;

                    if (currentConnected)
                    {
                        // 认证成功，自动连接
                        if (!ControllerConnected && !ControllerConnecting)
                        {
                            ControllerConnecting = true;
                            DeviceConnect();
                        }
                        else
                        {
                            // If a connect is already running or finished, the flag is only
                            // reasserted, so DeviceConnect is not started a second time.
                            ControllerConnected = true;
                        }
                        
                        // BeginInvoke queues the colour change without waiting. Because this tick
                        // already runs on the dispatcher, a blocking call is not needed.
                        var mwvm = GlobalVar.Main?.MWVM;
                        if (mwvm?.FireBirdConfigs != null)
                        {
                            if (mwvm.FireBirdConfigs.platform == 3) // GEMINI
                            {
                                // GEMINI专用的テーマ色设定 #ff8f1cff
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // 按键、复选框、滑块勾选
                                    ThemeManager.Current.ChangeThemeColorScheme(Application.Current, Color.FromArgb(255, 0x8f, 0x1c, 0xff).ToString());
                                    // 横条、进度条
                                    if (App.ColorPalette != null)
                                    {
                                        App.ColorPalette.Accent = Color.FromArgb(255, 0x8f, 0x1c, 0xff);
                                    }
                                }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // 按键、复选框、滑块勾选
                                    ThemeManager.Current.ChangeThemeColorScheme(Application.Current, Colors.OrangeRed.ToString());
                                    // 横条、进度条
                                    if (App.ColorPalette != null)
                                    {
                                        App.ColorPalette.Accent = Colors.OrangeRed;
                                    }
                                }));
                            }
                        }
                    }
                    else
                    {
                        // 认证失败或设备断开，自动断开
                        ControllerConnected = false;
                        // Clearing this lets the retry block below start a new authentication as
                        // soon as the 5-second window allows.
                        _isAuthenticating = false; // 重置认证状态，允许重新认证
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ThemeManager.Current.ChangeThemeColorScheme(Application.Current, Colors.Gray.ToString());
                            if (App.ColorPalette != null)
                            {
                                App.ColorPalette.Accent = Colors.Gray;
                            }
                        }));
                    }
                }
                // 如果设备已连接但未认证，定期尝试重新认证（每5秒尝试一次）
                if (xinputConnected && !currentConnected && !_isAuthenticating)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan timeSinceLastAttempt = now - _lastAuthenticationAttempt;
                    
                    // 如果距离上次认证尝试超过5秒，再次尝试认证
                    if (timeSinceLastAttempt.TotalSeconds >= 5.0)
                    {
                        _lastAuthenticationAttempt = now;
                        _isAuthenticating = true; // 标记正在认证中，避免重复调用
                        
                        // 在后台线程中执行认证，避免阻塞UI线程
                        Task.Run(() =>
                        {
                            try
                            {
                                ConnectionInterface.Authenticate();
                            }
                            catch
                            {
                                // 认证失败，忽略异常
                            }
                            finally
                            {
                                // The flag is cleared on the worker thread in finally, so a thrown
                                // exception cannot leave retries blocked.
                                _isAuthenticating = false;
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {
                // 监控过程中出现异常，忽略
            }
        }

        /// <summary>
        /// The guards reject a connect during a reload, an index outside CDCItems, or a connect
        /// already in progress. ControllerConnecting is set before the attempt. Each failure path
        /// clears it again; on success, DeviceConnect clears it.
        /// </summary>
        public void CDCConnect()
        {
            if (ControllerDisconnectPhase != 0)
            {
                return;
            }
            var selectedIndex = DeviceListComboBox_SelectedIndex;
            if (selectedIndex < 0)
            {
                return;
            }
            if (selectedIndex >= CDCItems.Length)
            {
                return;
            }
            if (ControllerConnecting)
            {
                return;
            }
            ControllerConnecting = true;
            try
            {
                // The port string selects the transport: the exact value "XInput", a value
                // starting with "LibUSB:", or anything else, which is opened as a serial port
                // name.
                if (_cdcPorts[selectedIndex] == "XInput")
                {
                    XInputConnect();
                }
                else if (_cdcPorts[selectedIndex].StartsWith("LibUSB:"))
                {
                    ConnectionInterface.ConnectionMethod = ConnectionMethod.LibUSB;
                    // Example: "LibUSB:A:B:C" splits into four parts and opens "A:B", so segments
                    // after the third are dropped. "LibUSB:A" has only two parts and opens with an
                    // empty argument.
                    var parts = _cdcPorts[selectedIndex].Split(':');
                    if (parts.Length >= 3)
                    {
                        ConnectionInterface.Open(parts[1] + ":" + parts[2]);
                    }
                    else
                    {
                        ConnectionInterface.Open("");
                    }
                    if (ConnectionInterface.Connected())
                    {
                        DeviceConnect();
                    }
                    else
                    {
                        ControllerConnecting = false;
                    }
                }
                else
                {
                    ConnectionInterface.ConnectionMethod = ConnectionMethod.CDC;
                    ConnectionInterface.Open(_cdcPorts[selectedIndex]);
                    if (ConnectionInterface.Connected())
                    {
                        DeviceConnect();
                    }
                    else
                    {
                        ControllerConnecting = false;
                    }
                }
            }
            catch
            {
                // Any exception from Open or Connected only clears the connecting flag;
                // ControllerConnected is left as it was.
                ControllerConnecting = false;
            }
        }

        /// <summary>
        /// The method sets phase 1 and then pumps UI events in 1 ms steps for up to 1000 ms,
        /// stopping early if other code moves the phase away from 1. Phase 0 is restored only at
        /// the very end, so CDCConnect and a second reload stay blocked for the whole teardown and
        /// list reload.
        /// </summary>
        public void CDCDeviceReload()
        {
            if (ControllerDisconnectPhase != 0)
            {
                return;
            }

            ControllerDisconnectPhase = 1;
            var before = Environment.TickCount + 1000;
            while (ControllerDisconnectPhase == 1 && Environment.TickCount < before)
            {
                Util.WaitDoEvents(1);
            }

            ControllerDisconnectPhase = 3;

            ConnectionInterface.Close();

            // This runs on the UI thread and selects the first navigation item before refreshing
            // the pages.
            Application.Current.Dispatcher.Invoke(() =>
            {
                (GlobalVar.Main.NaviView.Items[0] as System.Windows.Controls.ListBoxItem)!.IsSelected = true;
                GlobalVar.Main.UpdatePages();
            });

            ControllerConnecting = false;
            ControllerConnected = false;
            CDCDeviceLoad();
            GlobalVar.Main?.MWVM?.ComponentRefresh();
            ControllerDisconnectPhase = 0;
        }

        /// <summary>
        /// Monitoring stops before the connection is closed, so a timer tick cannot see the closed
        /// link and run its own disconnect or reconnect. Exceptions from Close are ignored.
        /// ControllerConnecting is not changed here.
        /// </summary>
        public void DeviceDisconnect()
        {
            // XInput模式下先停止监控
            if (ConnectionInterface.ConnectionMethod == ConnectionMethod.XInput)
            {
                StopXInputMonitoring();
            }

            try
            {
                ConnectionInterface.Close();
            }
            catch { }
            ControllerConnected = false;

            Application.Current.Dispatcher.Invoke(() =>
            {
                ThemeManager.Current.ChangeThemeColorScheme(Application.Current, Colors.Gray.ToString());
                if (App.ColorPalette != null)
                {
                    App.ColorPalette.Accent = Colors.Gray;
                }
            });
        }

        /// <summary>
        /// If the port list and the name list differ in length, the method returns and leaves the
        /// previous list and selection in place. The text of the previous selection is captured
        /// first so it can be matched against the new labels.
        /// </summary>
        public void CDCDeviceLoad()
        {
            string beforeText = DeviceListComboBox_Text;
            var communicationInterfaceNames = ConnectionInterface.GetPortNames();
            var deviceNames = ConnectionInterface.GetDeviceNames();
            if (communicationInterfaceNames.Length != deviceNames.Length)
            {
                return;
            }
            string[] items = new string[communicationInterfaceNames.Length];
            for (int i = 0; i < items.Length; i++)
            {
                if (communicationInterfaceNames[i] == "XInput")
                {
                    items[i] = deviceNames[i];
                }
                else if (communicationInterfaceNames[i].StartsWith("LibUSB:"))
                {
                    items[i] = deviceNames[i];
                }
                else
                {
                    // Serial devices show their port in the label, so device name "Pad" on "COM3"
                    // becomes "Pad(COM3)". XInput and LibUSB entries show only the device name.
                    items[i] = deviceNames[i] + "(" + communicationInterfaceNames[i] + ")";
                }
            }
            CDCItems = items;
            _cdcPorts = communicationInterfaceNames;
            if (items.Length > 0)
            {
                // When the old text appears more than once, Array.IndexOf picks the first match.
                // An empty list leaves the selected index unchanged.
                if (items.Contains(beforeText))
                {
                    DeviceListComboBox_SelectedIndex = Array.IndexOf(items, beforeText);
                }
                else
                {
                    DeviceListComboBox_SelectedIndex = 0;
                }
            }
        }

        #endregion

        #region 摇杆位置更新

        /// <summary>
        /// The method returns without changes if the device is not connected, if the configuration
        /// is missing, or if the stick read returns null. Each 32-bit word packs X in its low 16
        /// bits and Y in its high 16 bits. For example, value32[0] = 0x80007FF0 gives lsx = 0x7FF0
        /// and lsy = 0x8000.
        /// </summary>
        public void StickPositionViewUpdate()
        {
            if (ConnectionInterface.Connected() == false)
            {
                return;
            }
            var mwvm = GlobalVar.Main?.MWVM;
            if (mwvm?.FireBirdConfigs == null)
            {
                return;
            }

            uint[]? value32 = null;
            uint lsx = 0;
            uint lsy = 0;
            uint rsx = 0;
            uint rsy = 0;
            value32 = ConnectionInterface.GetDataUInt32(FireBirdOption.StickValue);
            if (value32 == null)
            {
                return;
            }
            lsx = value32[0] & 0xffffu;
            lsy = (value32[0] >> 16) & 0xffffu;
            rsx = value32[1] & 0xffffu;
            rsy = (value32[1] >> 16) & 0xffffu;
            _hallSensorLX = value32[2] & 0xffffu;
            _hallSensorLY = (value32[2] >> 16) & 0xffffu;
            _hallSensorRX = value32[3] & 0xffffu;
            _hallSensorRY = (value32[3] >> 16) & 0xffffu;

            // Shifting right by 4 turns the 16-bit reading into a 12-bit one with its centre at
            // 2048, since 0x8000 >> 4 = 2048. Dividing the distance by 20.48 maps 2048 to 100, so
            // a distance of 1024 gives 50.
            uint d0 = (uint)Util.CalcDistance(2048, 2048, lsx >> 4, lsy >> 4);
            uint d1 = (uint)Util.CalcDistance(2048, 2048, rsx >> 4, rsy >> 4);
            mwvm.LsDistance = (int)(d0 / 20.48);
            mwvm.RsDistance = (int)(d1 / 20.48);

            // CalcAngle's result is treated as degrees, since it is multiplied by PI/180 before
            // Sin and Cos are applied.
            double angle0 = Util.CalcAngle((int)(lsx >> 4) - 2048, (int)(lsy >> 4) - 2048);
            double angle1 = Util.CalcAngle((int)(rsx >> 4) - 2048, (int)(rsy >> 4) - 2048);
            // The offset becomes a margin string "x,y,0,0". Y is negated, so a positive cosine
            // moves the marker up. Example: d0 = 1024 gives an offset of length 73.
            double marginScale = 0.0712890625;
            double x0 = Math.Sin(angle0 * (Math.PI / 180.0)) * d0 * marginScale;
            double y0 = -(Math.Cos(angle0 * (Math.PI / 180.0)) * d0) * marginScale;
            double x1 = Math.Sin(angle1 * (Math.PI / 180.0)) * d1 * marginScale;
            double y1 = -(Math.Cos(angle1 * (Math.PI / 180.0)) * d1) * marginScale;
            mwvm.LsMargin = x0.ToString() + "," + y0.ToString() + ",0,0";
            mwvm.RsMargin = x1.ToString() + "," + y1.ToString() + ",0,0";

            // The position is rebuilt from angle and distance on the 12-bit scale. X is 2048 minus
            // the sine term and Y is 2048 plus the cosine term; the terms are signed, so they are
            // truncated as int before the sum is taken as uint.
            _lX = (uint)(2048 - (int)(Math.Sin(angle0 * (Math.PI / 180.0)) * d0));
            _lY = (uint)(2048 + (int)(Math.Cos(angle0 * (Math.PI / 180.0)) * d0));
            _rX = (uint)(2048 - (int)(Math.Sin(angle1 * (Math.PI / 180.0)) * d1));
            _rY = (uint)(2048 + (int)(Math.Cos(angle1 * (Math.PI / 180.0)) * d1));
            if (GlobalVar.CurrentPageIndex == 0)
            {
                mwvm.StickPosLabelL = "[" + lsx.ToString() + ", " + lsy.ToString() + "]";
                mwvm.StickPosLabelR = "[" + rsx.ToString() + ", " + rsy.ToString() + "]";
                // The value is normalised as 1 - v/0x8000: 0 gives 1.0000, 0x8000 gives 0.0000,
                // and 0xFFFF gives about -1.0000.
                mwvm.StickPosNormalizationLabelL = "[" + (1.0 - (double)lsx / 0x8000).ToString("F4") + ", " + (1.0 - (double)lsy / 0x8000).ToString("F4") + "]";
                mwvm.StickPosNormalizationLabelR = "[" + (1.0 - (double)rsx / 0x8000).ToString("F4") + ", " + (1.0 - (double)rsy / 0x8000).ToString("F4") + "]";
                mwvm.StickAngleLabelL = "[" + angle0.ToString("F4") + "]";
                mwvm.StickAngleLabelR = "[" + angle1.ToString("F4") + "]";
                // The distance is recomputed here without truncation, so this label shows decimals
                // that the uint d0/d1 used above do not have.
                mwvm.StickDistanceLabelL = "[" + Util.CalcDistance(2048, 2048, lsx >> 4, lsy >> 4).ToString("F4") + "]";
                mwvm.StickDistanceLabelR = "[" + Util.CalcDistance(2048, 2048, rsx >> 4, rsy >> 4).ToString("F4") + "]";
            }
            if (GlobalVar.CurrentPageIndex == 4)
            {
                // A null right-side count returns from the whole method, so the left-side count is
                // not read on that poll either.
                if (mwvm.FireBirdConfigs.firmware_version >= 0x0110)
                {
                    uint[]? rsSnapbackCount = ConnectionInterface.GetDataUInt32(FireBirdOption.RsSnapbackCount);
                    if (rsSnapbackCount == null)
                    {
                        return;
                    }
                    mwvm.FireBirdConfigs.snapback_record_exe_cnt_r = rsSnapbackCount[0];
                    // The graph is redrawn only when the device counter differs from the last
                    // poll. The counter is stored afterwards, so each new record is drawn once; a
                    // failed or short record read returns first and is tried on the next poll.
                    if (_rsSnapbackCountBefore != mwvm.FireBirdConfigs.snapback_record_exe_cnt_r)
                    {
                        var rsSnapbackRecord = ConnectionInterface.GetData(FireBirdOption.RsSnapbackRecord);
                        if (rsSnapbackRecord == null || rsSnapbackRecord.Length < 128)
                        {
                            return;
                        }
                        // The graph is 256 by 128 pixels. It plots 128 samples spaced 2 pixels
                        // apart, and each byte is halved, so the 0–255 range fits rows 0–127. The
                        // white line is drawn at row 63 and the green lines at rows 52 and 75.
                        var rPoints = new Point[128];
                        var rBmp = new Bitmap(256, 128);
                        var rBmpGraphics = Graphics.FromImage(rBmp);
                        rBmpGraphics.FillRectangle(Brushes.Black, 0, 0, rBmp.Width, rBmp.Height);
                        rBmpGraphics.DrawLine(Pens.White, 0, 63, 255, 63);
                        rBmpGraphics.DrawLine(Pens.Green, 0, 52, 255, 52);
                        rBmpGraphics.DrawLine(Pens.Green, 0, 75, 255, 75);
                        for (int i = 0; i < 128; i++)
                        {
                            rPoints[i] = new Point(i * 2, rsSnapbackRecord[i] / 2);
                        }
                        rBmpGraphics.DrawLines(Pens.Red, rPoints);
                        // The Graphics object is disposed before the conversion, and the bitmap
                        // only after ToBitmapImage has produced the image for the view model.
                        rBmpGraphics.Dispose();
                        mwvm.SnapbackImageR = Util.ToBitmapImage(rBmp);
                        rBmp.Dispose();
                    }
                    _rsSnapbackCountBefore = mwvm.FireBirdConfigs.snapback_record_exe_cnt_r;

                    uint[]? lsSnapbackCount = ConnectionInterface.GetDataUInt32(FireBirdOption.LsSnapbackCount);
                    if (lsSnapbackCount == null)
                    {
                        return;
                    }
                    // The left stick goes through the same steps as the right, using its own
                    // count, record and stored counter.
                    mwvm.FireBirdConfigs.snapback_record_exe_cnt_l = lsSnapbackCount[0];
                    if (_lsSnapbackCountBefore != mwvm.FireBirdConfigs.snapback_record_exe_cnt_l)
                    {
                        var lsSnapbackRecord = ConnectionInterface.GetData(FireBirdOption.LsSnapbackRecord);
                        if (lsSnapbackRecord == null || lsSnapbackRecord.Length < 128)
                        {
                            return;
                        }
                        var lPoints = new Point[128];
                        var lBmp = new Bitmap(256, 128);
                        var lBmpGraphics = Graphics.FromImage(lBmp);
                        lBmpGraphics.FillRectangle(Brushes.Black, 0, 0, lBmp.Width, lBmp.Height);
                        lBmpGraphics.DrawLine(Pens.White, 0, 63, 255, 63);
                        lBmpGraphics.DrawLine(Pens.Green, 0, 52, 255, 52);
                        lBmpGraphics.DrawLine(Pens.Green, 0, 75, 255, 75);
                        for (int i = 0; i < 128; i++)
                        {
                            lPoints[i] = new Point(i * 2, lsSnapbackRecord[i] / 2);
                        }
                        lBmpGraphics.DrawLines(Pens.Red, lPoints);
                        lBmpGraphics.Dispose();
                        mwvm.SnapbackImageL = Util.ToBitmapImage(lBmp);
                        lBmp.Dispose();
                    }
                    _lsSnapbackCountBefore = mwvm.FireBirdConfigs.snapback_record_exe_cnt_l;
                }
            }
            if (GlobalVar.CurrentPageIndex == 9)
            {
                // Trigger data is read only on this page, above this firmware level, and for the
                // DS4 or GCCPro modes.
                if (mwvm.FireBirdConfigs.firmware_version >= 0x0210)
                {
                    if (mwvm.IsDS4 || mwvm.IsGCCPro)
                    {
                        byte[]? option = ConnectionInterface.GetData(FireBirdOption.ControllerOptionData);

                        // This reads little-endian: bytes 0x34, 0x12 give 0x1234. It is called
                        // only after the null and length check below.
                        ushort ReadUInt16(int offset)
                        {
                            return (ushort)(option[offset] | (option[offset + 1] << 8));
                        }

                        // Fourteen bytes covers the last field read, the pair at offsets 12–13.
                        // Bytes 4 and 5 are the trigger outputs, 6–9 the raw distances, and 10–13
                        // the corrected values.
                        if (option != null && option.Length >= 14)
                        {
                            byte lt = option[4];
                            byte rt = option[5];
                            ushort lRaw = ReadUInt16(6);
                            ushort rRaw = ReadUInt16(8);
                            ushort lCorr = ReadUInt16(10);
                            ushort rCorr = ReadUInt16(12);

                            mwvm.LTriggerOutputValue = lt;
                            mwvm.RTriggerOutputValue = rt;
                            mwvm.LTriggerRawDistance = lRaw;
                            mwvm.RTriggerRawDistance = rRaw;
                            mwvm.LTriggerCorrectedValue = lCorr;
                            mwvm.RTriggerCorrectedValue = rCorr;
                            // Corrected values are scaled to 0–100 against 4095: 4095 gives 100
                            // and 2048 gives 50.
                            mwvm.LTriggerDistance = (int)Math.Round(lCorr * 100.0 / 4095.0);
                            mwvm.RTriggerDistance = (int)Math.Round(rCorr * 100.0 / 4095.0);
                        }
                        else
                        {
                            // On a failed or short read, only the outputs and corrected values are
                            // zeroed. The raw distances and percentages keep their previous
                            // values.
                            mwvm.LTriggerOutputValue = 0;
                            mwvm.RTriggerOutputValue = 0;
                            mwvm.LTriggerCorrectedValue = mwvm.RTriggerCorrectedValue = 0;
                        }
                    }
                }
            }
        }

        #endregion

        #region Event Triggers

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters above can call
        /// this with no arguments.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
