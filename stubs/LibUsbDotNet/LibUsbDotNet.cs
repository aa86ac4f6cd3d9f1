// Stand-in for the LibUsbDotNet 2.2 library (USB bulk access), written from the program's calls.
// These machines have no USB device access: AllDevices lists nothing and OpenUsbDevice finds
// nothing, as on a PC with no supported device plugged in.
using System;
using System.Collections.Generic;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        // Devices seen on the bus; none can be enumerated here.
        public static UsbRegDeviceList AllDevices => new UsbRegDeviceList();

        // Opens the first listed device matching the finder, or returns null when none matches.
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            foreach (UsbRegistry device in AllDevices)
                if (device.Vid == finder.Vid && device.Pid == finder.Pid)
                    return device.Device;
            return null;
        }

        public abstract bool IsOpen { get; }
        public abstract UsbDeviceInfo Info { get; }
        public abstract bool Close();
        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);
        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
    }

    // Whole-device handle (configuration and interface claims).
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
    }

    public abstract class UsbEndpointBase : IDisposable
    {
        public abstract bool Flush();
        public abstract void Dispose();
    }

    public abstract class UsbEndpointReader : UsbEndpointBase
    {
        public abstract ErrorCode Read(byte[] buffer, int timeout, out int transferLength);
    }

    public abstract class UsbEndpointWriter : UsbEndpointBase
    {
        public abstract ErrorCode Write(byte[] buffer, int timeout, out int transferLength);
    }
}

namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; }
        public int Pid { get; }
    }

    // One entry of the device list.
    public abstract class UsbRegistry
    {
        public abstract int Vid { get; }
        public abstract int Pid { get; }
        public abstract UsbDevice Device { get; }
    }

    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }

    public enum ErrorCode
    {
        None = 0,
    }

    public enum ReadEndpointID : byte
    {
        Ep04 = 0x84,
    }

    public enum WriteEndpointID : byte
    {
        Ep04 = 0x04,
    }
}

namespace LibUsbDotNet.Info
{
    public abstract class UsbDeviceInfo
    {
        public abstract UsbDeviceDescriptor Descriptor { get; }
    }

    public class UsbDeviceDescriptor
    {
        public short VendorID { get; set; }
        public short ProductID { get; set; }
    }
}

namespace LibUsbDotNet.Internal
{
    // Only imported by the program (a using line); the namespace needs one type to exist.
    internal static class NamespaceAnchor
    {
    }
}
