/*
 * Wraps theme and accent changes, taking a MetroRadiance Theme and a WPF Color.
 */
using System.Windows.Media;
using MetroRadiance.UI;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// テーマ変更操作をカプセル化するインターフェイス
    /// </summary>
    public interface IThemeServiceWrapper
    {
        void ChangeTheme(Theme theme);
        void ChangeAccent(Color color);
    }
}
