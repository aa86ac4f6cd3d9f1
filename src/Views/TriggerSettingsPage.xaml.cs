/*
 * Code-behind for the trigger settings page. Six buttons reset the left or right trigger's
 * calibration, analog or rapid section through one helper. The helper sends the section's reset
 * command id, then reloads the config ids selected by its flags, and two of those reloads depend
 * on the firmware version. Unlike the other pages, this one does not store itself in GlobalVar.
 */
using FireBird_Config_Tool.Models;
using ModernWpf.Controls;
using System.Windows;

namespace FireBird_Config_Tool.Views;

public partial class TriggerSettingsPage : Page
{
    public TriggerSettingsPage()
    {
        //加载数据时关闭更改刷新功能,防止数据乱套
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;
    }

    /// <summary>
    /// Reload ids are fixed here rather than equal to commandId: 48 for the trigger value, 126 for
    /// analog and 127 for rapid settings. If there is no view model, nothing is sent at all.
    /// </summary>
    private void ResetTriggerSection(byte commandId, bool reloadTriggerValue, bool reloadAnalogSettings, bool reloadRapidSettings)
    {
        var viewModel = GlobalVar.Main?.MWVM;
        if (viewModel is null)
        {
            return;
        }

        ConnectionInterface.SetData(FireBirdOption.ResetCommand, commandId);

        if (reloadTriggerValue)
        {
            viewModel.ConfigReload(48);
        }

        // A missing config counts as version 0, so 126 and 127 are only reloaded at firmware 545
        // or later. For example, ResetLeftAnalog on version 544 sends 56 and reloads nothing.
        if ((viewModel.FireBirdConfigs?.firmware_version ?? 0) >= 545)
        {
            if (reloadAnalogSettings)
            {
                viewModel.ConfigReload(126);
            }

            if (reloadRapidSettings)
            {
                viewModel.ConfigReload(127);
            }
        }
    }

    private void ResetLeftCalibration_OnClick(object sender, RoutedEventArgs e)
    {
        // A calibration reset reloads all three groups; the analog and rapid resets each reload
        // only their own group.
        ResetTriggerSection(55, reloadTriggerValue: true, reloadAnalogSettings: true, reloadRapidSettings: true);
    }

    private void ResetLeftAnalog_OnClick(object sender, RoutedEventArgs e)
    {
        ResetTriggerSection(56, reloadTriggerValue: false, reloadAnalogSettings: true, reloadRapidSettings: false);
    }

    private void ResetLeftRapid_OnClick(object sender, RoutedEventArgs e)
    {
        ResetTriggerSection(57, reloadTriggerValue: false, reloadAnalogSettings: false, reloadRapidSettings: true);
    }

    private void ResetRightCalibration_OnClick(object sender, RoutedEventArgs e)
    {
        ResetTriggerSection(58, reloadTriggerValue: true, reloadAnalogSettings: true, reloadRapidSettings: true);
    }

    private void ResetRightAnalog_OnClick(object sender, RoutedEventArgs e)
    {
        ResetTriggerSection(59, reloadTriggerValue: false, reloadAnalogSettings: true, reloadRapidSettings: false);
    }

    private void ResetRightRapid_OnClick(object sender, RoutedEventArgs e)
    {
        ResetTriggerSection(60, reloadTriggerValue: false, reloadAnalogSettings: false, reloadRapidSettings: true);
    }
}
