/*
 * Packet kinds: Byte is zero; the others occupy single bits 16–19.
 */
namespace FireBird_Config_Tool
{
    public enum FireBirdPacketType
    {
        Byte,
        UInt32 = 1 << 16,
        Float  = 1 << 17,
        KeyMap = 1 << 18,
        KeyMap2 = 1 << 19
    }
}
