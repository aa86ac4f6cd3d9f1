using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// The colour members mirror IColorAndLedService with different shapes: DeviceColorList is
    /// IEnumerable&lt;string&gt; rather than List&lt;string&gt;, DeviceColorDelete takes no index,
    /// DeviceColorSave takes the four part colours and no language flag, and ReloadProConColors has
    /// no parameter. Each of the four GetPresetCurve methods returns one control point coordinate
    /// of the preset curve chosen by curveIndex.
    /// </summary>
    public interface IProfileManagementService : INotifyPropertyChanged
    {
        /// <summary>
        /// プリセットカーブの配列
        /// </summary>
        JoyStickCurve[] PresetJoyStickCurves { get; }

        /// <summary>
        /// ProConカラーのリスト
        /// </summary>
        List<ProConColor> ProConColors { get; }

        /// <summary>
        /// ユーザーのProConカラーリスト
        /// </summary>
        List<ProConColor> UserProConColors { get; }

        /// <summary>
        /// デバイスカラーの選択インデックス
        /// </summary>
        int DeviceColorSelectedIndex { get; set; }

        /// <summary>
        /// デバイスカラーリストのコンボに表示する文字配列
        /// </summary>
        IEnumerable<string> DeviceColorList { get; }

        /// <summary>
        /// デバイスカラーの削除
        /// </summary>
        void DeviceColorDelete();

        /// <summary>
        /// デバイスカラーの保存
        /// </summary>
        void DeviceColorSave(System.Windows.Media.Color body, System.Windows.Media.Color button, System.Windows.Media.Color gripL, System.Windows.Media.Color gripR);

        /// <summary>
        /// デバイスカラーの読み込み
        /// </summary>
        ProConColor DeviceColorLoad(int selectedIndex);

        /// <summary>
        /// ユーザーProConカラーの保存
        /// </summary>
        void SaveUserProConColors();

        /// <summary>
        /// ユーザーProConカラーの読み込み
        /// </summary>
        void LoadUserProConColors();

        /// <summary>
        /// ProConカラーの再読み込み
        /// </summary>
        void ReloadProConColors();

        /// <summary>
        /// プリセットカーブのP1X値を取得
        /// </summary>
        int GetPresetCurveP1x(int curveIndex);

        /// <summary>
        /// プリセットカーブのP1Y値を取得
        /// </summary>
        int GetPresetCurveP1y(int curveIndex);

        /// <summary>
        /// プリセットカーブのP2X値を取得
        /// </summary>
        int GetPresetCurveP2x(int curveIndex);

        /// <summary>
        /// プリセットカーブのP2Y値を取得
        /// </summary>
        int GetPresetCurveP2y(int curveIndex);
    }
}
