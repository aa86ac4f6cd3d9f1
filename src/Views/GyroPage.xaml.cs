/*
 * Code-behind for the gyro page: it binds to the shared main view model, starts gyro calibration,
 * and sends gyro reset commands. Calibration sends the command, marks the view model as
 * calibrating, and ends that state through a single-shot five-second timer.
 */
using System;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using ModernWpf.Controls;
using Page = System.Windows.Controls.Page;

namespace FireBird_Config_Tool.Views;

public partial class GyroPage
{
    public GyroPage()
    {
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;

        GlobalVar.CurrentGyroPage = this;
    }

    /// <summary>
    /// Created on the first calibration and reused after that.
    /// </summary>
    private DispatcherTimer _gyroCalibrationTimer;

    /// <summary>
    /// A click during a running calibration stops and restarts the timer, so EndGyroCalibration
    /// runs five seconds after the latest click.
    /// </summary>
    private void GyroCalibration(object sender, RoutedEventArgs e)
    {
        var viewModel = GlobalVar.Main?.MWVM;
        if (viewModel == null)
        {
            return;
        }

        ConnectionInterface.SetData(FireBirdOption.GyroCalibrationCommand);
        viewModel.BeginGyroCalibration();

        if (_gyroCalibrationTimer == null)
        {
            _gyroCalibrationTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            // Stops the timer in its own tick so it fires once per start.
            _gyroCalibrationTimer.Tick += (_, _) =>
            {
                _gyroCalibrationTimer.Stop();
                viewModel.EndGyroCalibration();
            };
        }
        else
        {
            _gyroCalibrationTimer.Stop();
        }

        _gyroCalibrationTimer.Start();
    }

    /// <summary>
    /// Sends ResetCommand with a code and then reloads the configuration with that code.
    /// </summary>
    private void ResetGyroGlobalBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 50);
        GlobalVar.Main.MWVM.ConfigReload(50);
    }

    private void ResetGyroStickBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 51);
        GlobalVar.Main.MWVM.ConfigReload(51);
    }

}
