/*
 * Names five connection methods as enum values, numbered 0 to 4 by default.
 */
using System;

namespace FireBird_Config_Tool
{
    public enum ConnectionMethod
    {
        CDC,
        XInput,
        GC,
        LibUSB,
        HID,
    }
}
