/*
 * Exchanges configuration values with a device over one serial port, and finds the ports where
 * such devices are attached. Open builds and opens the shared port at 115200 baud, 8 data bits, no
 * parity and one stop bit, and it must succeed before any GetData or SetData call. Close ends the
 * session. Reads send a short request and collect a reply whose first byte is its length,
 * returning the payload as bytes, uints or floats, or null on any failure. Writes send a count
 * byte, the option and its payload, then wait. ComPortNames searches the registry by USB vendor
 * and product ID, while GetDeviceNames and GetPortNames query WMI for matching COM devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Threading;

namespace FireBird_Config_Tool
{
    /// <summary>
    /// All access to one shared port goes through portLock, so only one request or reply exchange
    /// is on the wire at a time.
    /// </summary>
    public static class SerialInterface
    {
        /// <summary>
        /// Only changes the pause after the SetData overload that has no payload, from 17 ms to 1
        /// ms; every other write already waits 1 ms.
        /// </summary>
        public static bool fast_mode;
        static SerialPort serial;
        /// <summary>
        /// Set once in the static constructor and never replaced, so each lock on it shuts out
        /// every other locked Open, Close, read or write.
        /// </summary>
        static readonly object portLock;

        static SerialInterface()
        {
            portLock = new object();
        }

        public static void Open(string portName)
        {
            lock (portLock)
            {
                try
                {
                    // A new port object is built on every call. If anything here fails, including
                    // opening a busy or missing port, serial ends up null and the exception is
                    // only written to the console, so callers have to check Connected afterwards.
                    serial = new SerialPort();
                    serial.BaudRate = 115200;
                    serial.Parity = Parity.None;
                    // Both buffers are 0x100000 bytes, which is 1 MiB each.
                    serial.WriteBufferSize = 0x100000;
                    serial.ReadBufferSize = 0x100000;
                    serial.DtrEnable = true;
                    serial.RtsEnable = true;
                    serial.DataBits = 8;
                    serial.StopBits = StopBits.One;
                    // A reply that does not complete within a second throws TimeoutException in
                    // ReadByte, which the reads turn into null.
                    serial.ReadTimeout = 1000;
                    serial.PortName = portName;
                    serial.Open();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    serial = null;
                }
            }
        }

        public static void Close()
        {
            lock (portLock)
            {
                try
                {
                    // After a normal close, serial stays non-null but IsOpen turns false, so
                    // Connected reports false; only a failing Close clears the field.
                    if (serial != null)
                        if (serial.IsOpen)
                            serial.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    serial = null;
                }
            }
        }

        /// <summary>
        /// Reads without portLock, so the answer can be stale while another thread is opening or
        /// closing.
        /// </summary>
        public static bool Connected()
        {
            if (serial == null) return false;
            return serial.IsOpen;
        }

        public static uint[] ConvertDataByteToUInt32(byte[] data)
        {
            // Reads each 4-byte group in the machine's byte order, which is little-endian on
            // typical Windows hardware; for example, 8 bytes give two values. If the length is not
            // a multiple of 4, BitConverter throws on the last partial group.
            var result = new List<uint>();
            for (var i = 0; i < data.Length; i += 4)
                result.Add(BitConverter.ToUInt32(data, i));
            return result.ToArray();
        }

        public static float[] ConvertDataByteToFloat(byte[] data)
        {
            // Uses the same 4-byte stepping as ConvertDataByteToUInt32 but reads single-precision
            // floats; an empty array gives an empty result.
            var result = new List<float>();
            for (var i = 0; i < data.Length; i += 4)
                result.Add(BitConverter.ToSingle(data, i));
            return result.ToArray();
        }

        public static byte[] GetData(FireBirdOption index)
        {
            lock (portLock)
            {
                // If Open failed, serial is null and the exception this raises is caught too, so a
                // missing port also yields null.
                try
                {
                    // The request starts with a count of the bytes that follow it (2 here), then a
                    // zero, then the option; the option is cast to a byte, so only its low 8 bits
                    // are sent.
                    var packet = new byte[3];
                    packet[0] = 2;
                    packet[1] = 0;
                    packet[2] = (byte)index;
                    // The input buffer is not cleared first, so any byte still waiting from
                    // earlier traffic is read as this reply's length byte.
                    serial.Write(packet, 0, packet.Length);

                    var recvbuf = new List<byte>();
                    while (serial.BytesToRead > 0 || recvbuf.Count == 0 || recvbuf.Count != recvbuf[0] + 1) recvbuf.Add((byte)serial.ReadByte());
                    recvbuf.RemoveAt(0);
                    // Holds the lock for at least another millisecond after the reply, so the next
                    // exchange cannot start right away.
                    Thread.Sleep(1);
                    return recvbuf.ToArray();
                }
                catch
                {
                    return null;
                }
            }
        }

        public static byte[] GetData(FireBirdOption index, int keyMapSelector)
        {
            lock (portLock)
            {
                try
                {
                    // Same exchange as the one-argument GetData, with the count raised to 3 and
                    // keyMapSelector appended; the selector is also cut to its low byte, so 300
                    // would send 44.
                    var packet = new byte[4];
                    packet[0] = 3;
                    packet[1] = 0;
                    packet[2] = (byte)index;
                    packet[3] = (byte)keyMapSelector;
                    serial.Write(packet, 0, packet.Length);

                    var recvbuf = new List<byte>();
                    while (serial.BytesToRead > 0 || recvbuf.Count == 0 || recvbuf.Count != recvbuf[0] + 1) recvbuf.Add((byte)serial.ReadByte());
                    recvbuf.RemoveAt(0);
                    Thread.Sleep(1);
                    return recvbuf.ToArray();
                }
                catch
                {
                    return null;
                }
            }
        }

        public static byte[] GetData(FireBirdOption index, int keyMapSelector, int hostSelector)
        {
            lock (portLock)
            {
                try
                {
                    // The count of 4 covers the zero, option, key map and host selector bytes, and
                    // the reply is read exactly as in the shorter overloads.
                    var packet = new byte[5];
                    packet[0] = 4;
                    packet[1] = 0;
                    packet[2] = (byte)index;
                    packet[3] = (byte)keyMapSelector;
                    packet[4] = (byte)hostSelector;
                    serial.Write(packet, 0, packet.Length);

                    var recvbuf = new List<byte>();
                    while (serial.BytesToRead > 0 || recvbuf.Count == 0 || recvbuf.Count != recvbuf[0] + 1) recvbuf.Add((byte)serial.ReadByte());
                    recvbuf.RemoveAt(0);
                    Thread.Sleep(1);
                    return recvbuf.ToArray();
                }
                catch
                {
                    return null;
                }
            }
        }

        public static uint[] GetDataUInt32(FireBirdOption index)
        {
            lock (portLock)
            {
                try
                {
                    var packet = new byte[3];
                    packet[0] = 2;
                    packet[1] = 0;
                    packet[2] = (byte)index;
                    serial.Write(packet, 0, packet.Length);

                    var recvbuf = new List<byte>();
                    while (serial.BytesToRead > 0 || recvbuf.Count == 0 || recvbuf.Count != recvbuf[0] + 1) recvbuf.Add((byte)serial.ReadByte());
                    recvbuf.RemoveAt(0);

                    Thread.Sleep(1);
                    // The conversion runs inside the try, so a payload whose length is not a
                    // multiple of 4 returns null instead of throwing to the caller.
                    return ConvertDataByteToUInt32(recvbuf.ToArray());
                }
                catch
                {
                    return null;
                }
            }
        }

        public static float[] GetDataFloat(FireBirdOption index)
        {
            lock (portLock)
            {
                try
                {
                    var packet = new byte[3];
                    packet[0] = 2;
                    packet[1] = 0;
                    packet[2] = (byte)index;
                    serial.Write(packet, 0, packet.Length);

                    var recvbuf = new List<byte>();
                    while (serial.BytesToRead > 0 || recvbuf.Count == 0 || recvbuf.Count != recvbuf[0] + 1) recvbuf.Add((byte)serial.ReadByte());
                    recvbuf.RemoveAt(0);
                    Thread.Sleep(1);
                    // The float conversion also runs inside the try and the lock, so a partial
                    // group at the end gives null here as well.
                    return ConvertDataByteToFloat(recvbuf.ToArray());
                }
                catch
                {
                    return null;
                }
            }
        }

        public static void SetData(FireBirdOption index)
        {
            lock (portLock)
            {
                // Unlike reads, writes put the option straight after the count byte and have no
                // try, so an exception from a null or closed port reaches the caller.
                var data = new byte[2];
                // Size, no data to set
                data[0] = (byte)(data.Length - 1);
                data[1] = (byte)index;
                serial.Write(data, 0, data.Length);

                // Without fast_mode this is the longest pause of any write, 17 ms, and portLock
                // stays held the whole time.
                if (fast_mode)
                    Thread.Sleep(1);
                else
                    Thread.Sleep(17);
            }
        }

        public static void SetData(FireBirdOption index, byte data)
        {
            lock (portLock)
            {
                var packet = new byte[3];
                // The count of 2 covers the option and the value; no reply is read back after any
                // write.
                packet[0] = (byte)(packet.Length - 1);
                packet[1] = (byte)index;
                packet[2] = data;
                serial.Write(packet, 0, packet.Length);
                Thread.Sleep(1);
            }
        }

        public static void SetData(FireBirdOption index, int keyMapSelector, int keyIndex, byte data)
        {
            lock (portLock)
            {
                var packet = new byte[5];
                // The count of 4 covers the option, key map, key index and value; each int
                // selector is cut to its low byte.
                packet[0] = (byte)(packet.Length - 1);
                packet[1] = (byte)index;
                packet[2] = (byte)keyMapSelector;
                packet[3] = (byte)keyIndex;
                packet[4] = data;
                serial.Write(packet, 0, packet.Length);
                Thread.Sleep(1);
            }
        }

        public static void SetData(FireBirdOption index, int keyMapSelector, int hostSelector, int keyIndex, byte data)
        {
            lock (portLock)
            {
                var packet = new byte[6];
                // The count is 5, and the host selector sits after the key map and before the key
                // index.
                packet[0] = (byte)(packet.Length - 1);
                packet[1] = (byte)index;
                packet[2] = (byte)keyMapSelector;
                packet[3] = (byte)hostSelector;
                packet[4] = (byte)keyIndex;
                packet[5] = data;
                serial.Write(packet, 0, packet.Length);
                Thread.Sleep(1);
            }
        }

        public static void SetData(FireBirdOption index, uint data)
        {
            lock (portLock)
            {
                var packet = new byte[6];
                // GetBytes yields 4 bytes in machine order, which are copied to offsets 2 to 5, so
                // the count byte is 5. On a little-endian machine, 1u sends 05, the option, then
                // 01 00 00 00.
                var buf = BitConverter.GetBytes(data);
                packet[0] = (byte)(packet.Length - 1);
                packet[1] = (byte)index;
                Array.Copy(buf, 0, packet, 2, buf.Length);
                serial.Write(packet, 0, packet.Length);
                Thread.Sleep(1);
            }
        }

        public static void SetData(FireBirdOption index, float data)
        {
            lock (portLock)
            {
                var packet = new byte[6];
                // Built like the uint overload, so on a little-endian machine 1.0f sends 05, the
                // option, then 00 00 80 3F.
                var buf = BitConverter.GetBytes(data);
                packet[0] = (byte)(packet.Length - 1);
                packet[1] = (byte)index;
                Array.Copy(buf, 0, packet, 2, buf.Length);
                serial.Write(packet, 0, packet.Length);
                Thread.Sleep(1);
            }
        }

        public static void SetData(FireBirdOption index, byte[] data)
        {
            lock (portLock)
            {
                // The count is data.Length + 1, which fits in the byte only for payloads of up to
                // 254 bytes. A 3-byte payload gives count 4 and a 5-byte packet, and an empty
                // array sends just count 1 and the option.
                var packet = new byte[data.Length + 2];
                packet[0] = (byte)(packet.Length - 1);
                packet[1] = (byte)index;
                Array.Copy(data, 0, packet, 2, data.Length);
                serial.Write(packet, 0, packet.Length);
                Thread.Sleep(1);
            }
        }

        public static void SetData(FireBirdOption index, uint[] data)
        {
            // Values are packed at 4 bytes each outside the lock; only the final SetData(index,
            // byte[]) call takes portLock. Under the 254-byte limit this allows up to 63 values;
            // for example, 3 values give 12 bytes and count 13.
            var buf = new byte[data.Length * 4];
            for (var i = 0; i < data.Length; i++)
            {
                var temp = BitConverter.GetBytes(data[i]);
                Array.Copy(temp, 0, buf, i * 4, temp.Length);
            }
            SetData(index, buf);
        }

        public static void SetData(FireBirdOption index, float[] data)
        {
            // Uses the same packing as the uint[] overload, with the same ceiling of 63 values.
            var buf = new byte[data.Length * 4];
            for (var i = 0; i < data.Length; i++)
            {
                var temp = BitConverter.GetBytes(data[i]);
                Array.Copy(temp, 0, buf, i * 4, temp.Length);
            }
            SetData(index, buf);
        }

        public static List<string> ComPortNames(string VID, string PID)
        {
            // Case-insensitive and anchored at the start, and the '.' matches any single
            // character, so a key named VID_xxxx&PID_yyyy followed by anything is accepted.
            var pattern = string.Format("^VID_{0}.PID_{1}", VID, PID);
            var reVid = new Regex(pattern, RegexOptions.IgnoreCase);
            var comPorts = new List<string>();
            var rk1 = Registry.LocalMachine;
            using var rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");

            // Walks SYSTEM\CurrentControlSet\Enum through bus keys, then device keys that match
            // the pattern, then instance keys, and reads each instance's Device
            // Parameters\PortName.
            foreach (var s3 in rk2.GetSubKeyNames())
            {
                using var rk3 = rk2.OpenSubKey(s3);
                foreach (var s in rk3.GetSubKeyNames())
                {
                    if (reVid.Match(s).Success)
                    {
                        using var rk4 = rk3.OpenSubKey(s);
                        foreach (var s2 in rk4.GetSubKeyNames())
                        {
                            using var rk5 = rk4.OpenSubKey(s2);
                            var location = (string)rk5.GetValue("LocationInformation");
                            using var rk6 = rk5.OpenSubKey("Device Parameters");
                            var portName = (string)rk6?.GetValue("PortName");
                            // Only ports that Windows currently lists count; registry entries for
                            // unplugged devices, or without Device Parameters, are skipped.
                            if (!string.IsNullOrEmpty(portName) && SerialPort.GetPortNames().Contains(portName))
                                comPorts.Add(portName);
                        }
                    }
                }
            }
            // The list follows registry enumeration order, may be empty, and is not de-duplicated,
            // so two instances with the same PortName add it twice.
            return comPorts;
        }

        public static string[] GetDeviceNames()
        {
            var ar = new ArrayList();
            // Matches COM followed by one to three digits, the first of them not 0, anywhere in
            // the WMI Name; for example, a name ending in (COM12) matches.
            var re = new Regex("(COM[1-9][0-9]?[0-9]?)");
            using var searcher = new ManagementClass("Win32_PnPEntity");
            using var instances = searcher.GetInstances();
            foreach (var mo in instances)
            {
                var name = mo.GetPropertyValue("Name");
                if (name != null)
                {
                    var s = name.ToString();
                    if (re.IsMatch(s))
                    {
                        var str = (string)mo.GetPropertyValue("PNPDeviceID");
                        // Four PNPDeviceID substrings each map to a display label, and the
                        // Japanese label is used when Util.IsJp returns true. Two of the
                        // substrings share one label, and devices that match none of them add
                        // nothing.
                        if (str.Contains(@"USB\VID_057E&PID_2009"))
                        {
                            if(Util.IsJp())
                                ar.Add(@"Proコントローラー");
                            else
                                ar.Add(@"Pro Controller");                            
                        }
                        else if (str.Contains(@"USB\VID_20D6&PID_A713"))
                        {
                            if (Util.IsJp())
                                ar.Add(@"有線ゲームコントローラー");
                            else
                                ar.Add(@"DirectInput Controller");
                        }
                        else if (str.Contains(@"USB\VID_1532&PID_0401"))
                        {
                            if (Util.IsJp())
                                ar.Add(@"有線ゲームコントローラー");
                            else
                                ar.Add(@"DirectInput Controller");
                        }
                        else if (str.Contains(@"USB\VID_057E&PID_0337"))
                        {
                            if(Util.IsJp())
                                ar.Add(@"コントローラ接続タップ");
                            else
                                ar.Add(@"GC Controller Tap");
                        }
                    }
                }
            }

            if (ar.Count > 0)
            {
                var ret = new string[ar.Count];
                var t = 0;
                foreach (var v in ar)
                    ret[t++] = v.ToString();
                return ret;
            }

            // Returns an empty array, not null, when no device matches.
            return new string[] { };
        }

        public static string[] GetPortNames()
        {
            var ar = new ArrayList();
            var re = new Regex("(COM[1-9][0-9]?[0-9]?)");
            using var searcher = new ManagementClass("Win32_PnPEntity");
            using var instances = searcher.GetInstances();
            foreach (var mo in instances)
            {
                var name = (string)mo.GetPropertyValue("Name");
                if (name != null)
                {
                    if (re.IsMatch(name))
                    {
                        var str = (string)mo.GetPropertyValue("PNPDeviceID");
                        // Uses the same four ID substrings and the same COM pattern as
                        // GetDeviceNames, so when WMI lists instances in the same order on both
                        // calls, entry i here is the port of entry i there.
                        if
                        (
                            str.Contains(@"USB\VID_057E&PID_2009")
                            || str.Contains(@"USB\VID_057E&PID_0337")
                            || str.Contains(@"USB\VID_20D6&PID_A713")
                            || str.Contains(@"USB\VID_1532&PID_0401")
                        )
                            ar.Add(name);
                    }
                }
            }

            if (ar.Count > 0)
            {
                var ret = new string[ar.Count];
                var t = 0;
                // Only the first COM match in each name is kept, so a Name such as "USB Serial
                // Device (COM12)" yields COM12.
                foreach (var v in ar)
                    ret[t++] = re.Match(v.ToString()).ToString();
                return ret;
            }

            // Returns an empty array, never null, when no matching device is present.
            return new string[] { };
        }
    }
}
