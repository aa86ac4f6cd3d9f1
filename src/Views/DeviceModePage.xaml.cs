/*
 * Code-behind for the device mode page: it binds to the shared main view model, lets four colour
 * picker buttons take a colour from the shared colour dialog, and sends reset commands. Like the
 * other pages, it keeps GlobalVar.EnabledConfigUpdate false while the page is built and bound, and
 * stores itself in GlobalVar once built.
 */
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FireBird_Config_Tool.Services;

using MessageBox = System.Windows.MessageBox;
using ModernWpf.Controls;
using Page = System.Windows.Controls.Page;
using System.Windows.Forms;

namespace FireBird_Config_Tool.Views;

public partial class DeviceModePage
{
    public DeviceModePage()
    {
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;

        GlobalVar.CurrentDeviceModePage = this;
    }

    private void Color1_OnDragLeave(object sender, System.Windows.DragEventArgs e)
    {
        
    }

    private void Color1_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        
    }

    private void Color1_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        
    }

    /// <summary>
    /// Copies the ARGB bytes of the colour chosen in the shared WinForms dialog onto the clicked
    /// button; Cancel leaves it as it was. The three handlers below follow the same flow.
    /// </summary>
    private void BodyColorPicker_OnClicked(ColorPickerButton.OnClickedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        e.ColorPickerButton.CurrentColor= new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));
    }

    private void ButtonColorPicker_OnClicked(ColorPickerButton.OnClickedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        e.ColorPickerButton.CurrentColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));
    }

    private void GripLColorPicker_OnClicked(ColorPickerButton.OnClickedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        e.ColorPickerButton.CurrentColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));
    }

    private void GripRColorPicker_OnClicked(ColorPickerButton.OnClickedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        e.ColorPickerButton.CurrentColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));
    }

    /// <summary>
    /// Sends ResetCommand with a code, then reloads the configuration with that same code; the next
    /// two handlers differ only in the code.
    /// </summary>
    private void ResetDeviceUsbBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 46);
        GlobalVar.Main.MWVM.ConfigReload(46);
    }

    private void ResetDeviceSwitchColorBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 47);
        GlobalVar.Main.MWVM.ConfigReload(47);
    }

    private void ResetDeviceKeycommandBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 49);
        GlobalVar.Main.MWVM.ConfigReload(49);
    }

    /// <summary>
    /// Calls SoftwareReset on the current configuration object when the main window, view model and
    /// configs are all present, and does nothing otherwise.
    /// </summary>
    private void ReconnectUsbOnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var firebird = GlobalVar.Main?.MWVM?.FireBirdConfigs;
            firebird?.SoftwareReset();
        }
        catch
        {
        }
    }
}
