using System;
using System.IO;
using System.Linq;
using HidSharp;

namespace FireBird_Config_Tool.Models
{
    // Thrown by Send/Receive when the HID device has gone away.
    public class HIDDeviceDisconnectedException : Exception
    {
        public HIDDeviceDisconnectedException(string message, Exception inner = null) : base(message, inner) { }
    }

    // HID fallback transport: one 64-byte output report per Send, one input report per Receive.
    public class HIDCommunication
    {
        // As long as ConnectionInterface's HID read loops wait for a reply.
        private const int DefaultReadTimeoutMs = 5000;

        private HidDevice _device;
        private HidStream _stream;
        private volatile bool _busy;

        // True when no report write is in progress.
        public bool DeviceReady => !_busy;

        public bool Open(uint vid, uint pid)
        {
            Close();
            foreach (HidDevice device in DeviceList.Local.GetHidDevices((int)vid, (int)pid))
            {
                // Skip interfaces without output reports (e.g. a plain gamepad interface).
                if (device.GetMaxOutputReportLength() < 2) continue;
                if (device.TryOpen(out HidStream stream))
                {
                    _device = device;
                    _stream = stream;
                    return true;
                }
            }
            return false;
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
            _device = null;
            _busy = false;
        }

        public bool IsConnected()
        {
            if (_stream == null || _device == null) return false;
            return DeviceList.Local.GetHidDevices(_device.VendorID, _device.ProductID)
                .Any(d => d.DevicePath == _device.DevicePath);
        }

        // Sends data as one output report (report ID 0), zero-padded to the report length.
        public void Send(byte[] report)
        {
            if (_stream == null) throw new HIDDeviceDisconnectedException("HID device is not open");
            int length = _device.GetMaxOutputReportLength();
            var buffer = new byte[length];
            Array.Copy(report, 0, buffer, 1, Math.Min(report.Length, length - 1));
            _busy = true;
            try
            {
                _stream.Write(buffer);
            }
            catch (IOException e)
            {
                throw new HIDDeviceDisconnectedException("HID device disconnected", e);
            }
            catch (ObjectDisposedException e)
            {
                throw new HIDDeviceDisconnectedException("HID device disconnected", e);
            }
            finally
            {
                _busy = false;
            }
        }

        // Returns one input report without its report-ID byte, or null when none arrived within timeoutMs.
        public byte[] Receive(int timeoutMs = DefaultReadTimeoutMs)
        {
            if (_stream == null) throw new HIDDeviceDisconnectedException("HID device is not open");
            _stream.ReadTimeout = timeoutMs;
            var buffer = new byte[Math.Max(_device.GetMaxInputReportLength(), 2)];
            int count;
            try
            {
                count = _stream.Read(buffer, 0, buffer.Length);
            }
            catch (TimeoutException)
            {
                return null;
            }
            catch (IOException e)
            {
                throw new HIDDeviceDisconnectedException("HID device disconnected", e);
            }
            catch (ObjectDisposedException e)
            {
                throw new HIDDeviceDisconnectedException("HID device disconnected", e);
            }
            if (count <= 1) return null;
            return buffer.Skip(1).Take(count - 1).ToArray();
        }
    }
}
