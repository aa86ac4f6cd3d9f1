/*
 * Lets only one copy run, using a named mutex; a second launch restores the first copy's window,
 * shows a message and shuts down. OnStartup then checks for a blocking process, registers
 * QuickConverter namespaces and a dark theme. Restart sets a flag that Application_Exit reads
 * after releasing the mutex, so the relaunched process can create it anew. A static ComboBox wheel
 * handler and SetColor's accent switch complete the app-wide UI setup.
 */
using Livet;
using MetroRadiance.UI;
using ModernWpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FireBird_Config_Tool
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so Restart can set it without an instance; read once when the application exits.
        /// </summary>
        private static bool isRestart = false;
        private Mutex mutex;
        /// <summary>
        /// True only when this process created the mutex; ReleaseMutex runs only then, because
        /// releasing a mutex the thread does not own throws.
        /// </summary>
        private bool ownsMutex = false;
        private const string MutexName = "FireBirdConfigTool_SingleInstance";
        private const int SW_RESTORE = 9;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static ColorPaletteResources ColorPalette { get; set; }
        static App()
        {
            // A class handler applies to every ComboBox in the app, including ones created later,
            // without per-control wiring.
            EventManager.RegisterClassHandler(typeof(ComboBox), UIElement.PreviewMouseWheelEvent,
                new MouseWheelEventHandler(OnComboBoxPreviewMouseWheel));
        }


        public static void Restart()
        {
            isRestart = true;
            Current.Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                try
                {
                    if (ownsMutex)
                    {
                        mutex.ReleaseMutex();
                    }
                }
                catch
                {
                }
                finally
                {
                    mutex.Close();
                }
            }

            // The mutex is released and closed above before this relaunch, so the new process does
            // not take itself for a second copy.
            if (isRestart)
            {
                Process.Start(ResourceAssembly.Location);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DispatcherHelper.UIDispatcher = Dispatcher;
            Util.SetAppText();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // initiallyOwned is true, but ownership is granted only when the mutex is new;
            // createdNew false means another copy holds it.
            mutex = new Mutex(true, MutexName, out createdNew);
            ownsMutex = createdNew;

            if (!createdNew)
            {
                try
                {
                    Process current = Process.GetCurrentProcess();
                    // The first other same-named process with a main window is restored and
                    // brought forward; any failure here is ignored so the message still shows.
                    List<Process> processes = Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id).ToList();
                    foreach (var process in processes)
                    {
                        IntPtr hWnd = process.MainWindowHandle;
                        if (hWnd != IntPtr.Zero)
                        {
                            ShowWindow(hWnd, SW_RESTORE);
                            SetForegroundWindow(hWnd);
                            break;
                        }
                    }
                }
                catch { }
                MessageBox.Show("FireBird Config Toolは既に起動中です。", "FireBird Config Tool", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            if (Util.IsRiotClientRunning())
            {
                MessageBox.Show("Riot Clientが実行されている際はこのツールを起動することができません。\n先にRiot Clientのプロセスを終了させてから再度お試しください。", "FireBird Config Tool", MessageBoxButton.OK, MessageBoxImage.Error);
                // Kill ends the process at once, so none of the setup below runs in that case.
                Process.GetCurrentProcess().Kill();
            }

            QuickConverter.EquationTokenizer.AddNamespace(typeof(object));
            QuickConverter.EquationTokenizer.AddNamespace(typeof(Visibility));
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            // ThemeServiceの初期化とテーマの設定
            ThemeService.Current.Register(this, Theme.Dark, Accent.FromColor(Colors.DimGray));

            ColorPalette = new ColorPaletteResources();
        }

        public void SetColor(int pcbId)
        {
            // Id 3 picks MediumPurple, 2 MidnightBlue, any other OrangeRed; the theme stays Dark.
            if (pcbId == 3)
            {
                ThemeService.Current.Register(this, Theme.Dark, Accent.FromColor(Colors.MediumPurple));
            }
            else if (pcbId == 2)
            {
                ThemeService.Current.Register(this, Theme.Dark, Accent.FromColor(Colors.MidnightBlue));
            }
            else
            {
                ThemeService.Current.Register(this, Theme.Dark, Accent.FromColor(Colors.OrangeRed));
            }
        }

        /// <summary>
        /// ComboBox 上でマウスホイールすると選択肢が変わるようにする共通ハンドラ
        /// </summary>
        private static void OnComboBoxPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is ComboBox combo) || !combo.IsEnabled)
            {
                return;
            }

            // Focusing the combo lets the wheel act on the box under the pointer without a prior
            // click.
            if (!combo.IsKeyboardFocusWithin)
            {
                combo.Focus();
            }

            if (combo.Items.Count == 0)
            {
                return;
            }

            // ホイールの方向判定
            int delta = e.Delta;

            // まだ何も選択されていない場合
            if (combo.SelectedIndex == -1)
            {
                // ホイール回転方向によって 1個目 or 最後を選択する
                combo.SelectedIndex = (delta < 0) ? 0 : combo.Items.Count - 1;
                // With no selection, wheel down (negative Delta) picks the first item and wheel up
                // the last.
                e.Handled = true;
                return;
            }

            // 上にスクロールすると 1つ前、下スクロールで 1つ後
            if (delta > 0 && combo.SelectedIndex > 0)
            {
                // Positive Delta (wheel up) moves back one item; at either end neither branch runs
                // and Handled stays false, so the event keeps bubbling to parent elements.
                combo.SelectedIndex--;
                e.Handled = true;
            }
            else if (delta < 0 && combo.SelectedIndex < combo.Items.Count - 1)
            {
                combo.SelectedIndex++;
                e.Handled = true;
            }
        }
    }
}
