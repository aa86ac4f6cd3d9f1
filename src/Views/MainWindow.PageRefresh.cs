/*
 * Replaces the ColorMapPage and KeyMapPage slots (1 and 2) with new instances, yielding to the
 * dispatcher after each. ContentFrame keeps showing the old page object until the next navigation
 * picks up the new one.
 */
using System.Windows;
using System.Windows.Controls;
using ModernWpf;
using FireBird_Config_Tool.ViewModels;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        public void UpdatePages()
        {
            _pageObjects[1] = new ColorMapPage();
            DoEvents();
            _pageObjects[2] = new KeyMapPage();
            DoEvents();
            this.InvalidateVisual();
            this.UpdateLayout();
        }
    }
}
