using System.ComponentModel;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Selection state for key configuration. Implementations also raise "KeyMapUpdated" as a
    /// redraw signal.
    /// </summary>
    public interface IKeyConfigurationService : INotifyPropertyChanged
    {
        int KeyConfigSelectedIndex { get; set; }
        int KeyConfigHostSelectedIndex { get; set; }
        int KeyConfigSelectCmbIndex { get; set; }
        string[] KeyConfigNames { get; }
        void ResetSelectionState();
    }
}
