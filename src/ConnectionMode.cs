/*
 * Names two connection modes, CDC as 0 and XInput as 1.
 */
namespace FireBird_Config_Tool
{
    public enum ConnectionMode
    {
        CDC,
        XInput,
    }
}
