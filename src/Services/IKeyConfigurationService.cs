using System.ComponentModel;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Selection state for key configuration. Implementations also raise "KeyMapUpdated" as a
    /// redraw signal.
    /// </summary>
    public partial interface IKeyConfigurationService
    {
    }
}
