using LibUsbDotNet;
using LibUsbDotNet.Main;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace FireBird_Config_Tool
{
    /// <summary>
    /// Static transport layer for the whole tool, with one active connection at a time chosen by
    /// ConnectionMethod. The connection runs over a serial CDC port, a LibUSB bulk endpoint pair,
    /// an HID device, or the rumble/stick channel of XInput slot one. transportLock serialises
    /// Open, Close and every GetData/SetData exchange. xinputCommandLock serialises whole XInput
    /// command and reply exchanges. xinputLock guards each single controller read or rumble write.
    /// </summary>
    public static class ConnectionInterface
    {
        // Fast mode
        public static bool fast_mode = false;

        // connection
        private static SerialPort serial;
        /// <summary>
        /// Open's LibUSB branch fills these three together: the device first, then a reader and a
        /// writer on endpoint 4. Close, the catch in Open and the disconnect path in Connected
        /// dispose the reader and writer before closing the device, and set all three back to null.
        /// </summary>
        private static UsbDevice? libusbDevice;
        private static UsbEndpointReader? libusbReader;
        private static UsbEndpointWriter? libusbWriter;
        /// <summary>
        /// Set by Open's HID branch, or by Open's LibUSB branch when its HID fallback opens the
        /// device and switches ConnectionMethod to HID. Close, Connected and the disconnect catches
        /// in GetData(index) and SetData(index) close it and set it to null, after which Connected
        /// reports false until Open runs again.
        /// </summary>
        private static Models.HIDCommunication? hidDevice;
        /// <summary>
        /// Monitor locks in C# are re-entrant, so SetData(index, byte) can call Connected while it
        /// holds this lock, and the XInput branches can go on into SendCommand and ReceiveCommand.
        /// Connected and the legacy and modern probe helpers do not take this lock, so they are not
        /// serialised against a GetData or SetData running on another thread.
        /// </summary>
        private static readonly object transportLock = new object();
        /// <summary>
        /// When a command arrives through GetData or SetData, this lock is taken while
        /// transportLock is already held, and SendPacket and WaitForResponse then take xinputLock
        /// inside it. The nesting order is therefore transportLock, then xinputCommandLock, then
        /// xinputLock. Any other code that takes more than one of these locks needs the same order
        /// to avoid a deadlock.
        /// </summary>
        private static readonly object xinputCommandLock = new object();

        // XInput
        private static SharpDX.XInput.Controller? controller = new SharpDX.XInput.Controller(SharpDX.XInput.UserIndex.One);
        /// <summary>
        /// Held for each single controller read or rumble write. SendCommand and ReceiveCommand
        /// also hold xinputCommandLock for a whole exchange.
        /// </summary>
        private static readonly object xinputLock = new object();
        private static SharpDX.XInput.Gamepad lastGamepad;
        /// <summary>
        /// Set to true only at the end of an Authenticate handshake that got every reply. A failed
        /// handshake, Close, and XInputAuthenticated once its grace window runs out all clear it.
        /// XInputAuthenticated never sets it to true, so a controller that shows protocol markers
        /// still counts as unauthenticated until Authenticate succeeds.
        /// </summary>
        private static bool authenticated = false;
        /// <summary>
        /// Tick count of the last time XInputAuthenticated saw a protocol marker in the low byte of
        /// the right stick's Y axis. It starts at the tick when the class is first used. Elapsed
        /// time is Environment.TickCount minus this value in unchecked int arithmetic, which stays
        /// correct across the wrap of TickCount as long as the gap is under about 24.8 days.
        /// </summary>
        private static int xinputLastConnect = Environment.TickCount;

        /// <summary>
        /// Selects the transport for every transport method below, and each one reads it at the
        /// time of the call rather than remembering what Open used. Open can change it from LibUSB
        /// to HID when the HID fallback succeeds, so callers should read it back after Open instead
        /// of assuming it still holds the value they set.
        /// </summary>
        public static ConnectionMethod ConnectionMethod = ConnectionMethod.CDC;

        /// <summary>
        /// Maps a device instance string (the part after VID and PID in a USB device ID) to a board
        /// label by substring search. The first match wins, so the order of the checks decides the
        /// result if a string contains more than one pattern. Null or empty input gives "Unknown"
        /// and an unmatched string gives "Unknown Board"; GetPortNames treats both as not a
        /// supported board and lists nothing for it.
        /// </summary>
        private static string GetBoardNameFromSerial(string? serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return "Unknown";

            // Check for known serial number patterns
            if (serialNumber.Contains("BZLFBNXV10")) return "FireBird / NX PCB Ver.1.0";
            if (serialNumber.Contains("BZLFBNXV11")) return "FireBird / NX PCB Ver.1.1";
            if (serialNumber.Contains("BZLFBNXV20")) return "FireBird / NX PCB Ver.2.0";
            if (serialNumber.Contains("BZLFBPHOBV20X")) return "PhobGCC 2.0.x";
            if (serialNumber.Contains("BZLFBPHIZADPRO")) return "Phizard Pro";
            if (serialNumber.Contains("BZLFBDOLV10")) return "FireBird / DOL PCB Ver.1.0";
            if (serialNumber.Contains("VOIDFBJEDIV10")) return "PS4 FireBird / JEDI PCB Ver.1.0";
            if (serialNumber.Contains("BZLFBJEDIV12")) return "FireBird / JEDI PCB Ver.1.2";
            if (serialNumber.Contains("VOIDFBJEDIV12")) return "PS4 FireBird / JEDI PCB Ver.1.2";

            return "Unknown Board";
        }

        /// <summary>
        /// Reports only the controller's own connected flag, not whether the Authenticate handshake
        /// has run; GetPortNames uses it for the XInput fallback entry. IsConnected is read under
        /// xinputLock so it cannot overlap a rumble write or state read on another thread, and any
        /// exception is reported as not connected.
        /// </summary>
        public static bool XInputConnected()
        {
            try
            {
                if (controller == null)
                    return false;

                lock (xinputLock)
                {
                    return controller.IsConnected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decides whether the XInput link is still in protocol mode from the low byte of the right
        /// stick's Y axis. A marker byte refreshes xinputLastConnect and returns the authenticated
        /// flag unchanged. Any other value, or a failed read, still returns true if the flag is set
        /// and the last marker was seen less than 3000 ms ago; after that the flag is cleared.
        /// Connected, SendCommand and ReceiveCommand all rely on this, so three seconds without a
        /// marker ends the session.
        /// </summary>
        public static bool XInputAuthenticated()
        {
            try
            {
                if (controller == null)
                {
                    authenticated = false;
                    return false;
                }

                bool isConnected = false;
                try
                {
                    isConnected = controller.IsConnected;
                }
                catch
                {
                    authenticated = false;
                    return false;
                }

                if (!isConnected)
                {
                    authenticated = false;
                    return false;
                }

                uint ry = 0xFF;
                try
                {
                    // GetXInputThumbRy adds 0x8000 to the signed axis, which leaves the low byte
                    // unchanged, so masking with 0xFF gives the raw low byte the device set.
                    // Example: RightThumbY 0x00AA becomes 0x80AA and masks to 0xAA. When
                    // ConnectionMethod is not XInput the helper returns 0x8000, which masks to
                    // 0x00 and counts as no marker.
                    ry = GetXInputThumbRy() & 0xFF;
                }
                catch
                {
                    // A read that fails within 3000 ms of the last marker keeps an existing
                    // session alive instead of dropping it on one bad sample.
                    if (authenticated && (Environment.TickCount - xinputLastConnect) < 3000)
                    {
                        return true;
                    }
                    authenticated = false;
                    return false;
                }

                // These are the values this class uses in the right stick Y low byte: 0xAA and
                // 0xAB tag reply frames in ReceiveCommand, 0x55 and 0x56 tag the byte echoes that
                // SendCommand waits for, and 0xFF is the end-of-exchange acknowledgement. All five
                // are also the top byte of one of the Authenticate replies.
                if (ry == 0xAA || ry == 0xAB || ry == 0x55 || ry == 0x56 || ry == 0xFF)
                {
                    xinputLastConnect = Environment.TickCount;
                    return authenticated;
                }

                if (authenticated && (Environment.TickCount - xinputLastConnect) < 3000)
                {
                    return true;
                }

                authenticated = false;
                return authenticated;
            }
            catch (Exception)
            {
                if (authenticated && (Environment.TickCount - xinputLastConnect) < 3000)
                {
                    return true;
                }
                authenticated = false;
                return false;
            }
        }

        /// <summary>
        /// Returns the left stick X axis shifted from signed -32768..32767 to 0..65535 by adding
        /// 0x8000, so -32768 becomes 0, 0 becomes 0x8000 and 32767 becomes 0xFFFF. The centre value
        /// 0x8000 is also returned when ConnectionMethod is not XInput, when the controller is
        /// disconnected, and on any exception, including the one a null controller raises, so
        /// callers cannot tell these cases from a centred stick.
        /// </summary>
        public static uint GetXInputThumbLx()
        {
            try
            {
                if (ConnectionMethod != ConnectionMethod.XInput)
                    return 0x8000;

                lock (xinputLock)
                {
                    if (!controller.IsConnected)
                        return 0x8000;

                    // GetState is read under xinputLock so it cannot interleave with a SendPacket
                    // rumble write from another thread.
                    var state = controller.GetState();
                    var gamepad = state.Gamepad;

                    return (uint)(gamepad.LeftThumbX + 0x8000);
                }
            }
            catch (Exception)
            {
                return 0x8000;
            }
        }

        /// <summary>
        /// Same mapping and fallbacks as GetXInputThumbLx, for the left stick Y axis.
        /// </summary>
        public static uint GetXInputThumbLy()
        {
            try
            {
                if (ConnectionMethod != ConnectionMethod.XInput)
                    return 0x8000;

                lock (xinputLock)
                {
                    if (!controller.IsConnected)
                        return 0x8000;

                    var state = controller.GetState();
                    var gamepad = state.Gamepad;

                    return (uint)(gamepad.LeftThumbY + 0x8000);
                }
            }
            catch (Exception)
            {
                return 0x8000;
            }
        }

        /// <summary>
        /// Same mapping and fallbacks as GetXInputThumbLx, for the right stick X axis.
        /// </summary>
        public static uint GetXInputThumbRx()
        {
            try
            {
                if (ConnectionMethod != ConnectionMethod.XInput)
                    return 0x8000;

                lock (xinputLock)
                {
                    if (!controller.IsConnected)
                        return 0x8000;

                    var state = controller.GetState();
                    var gamepad = state.Gamepad;

                    return (uint)(gamepad.RightThumbX + 0x8000);
                }
            }
            catch (Exception)
            {
                return 0x8000;
            }
        }

        /// <summary>
        /// Same mapping and fallbacks as GetXInputThumbLx, for the right stick Y axis;
        /// XInputAuthenticated reads its low byte as the protocol marker.
        /// </summary>
        public static uint GetXInputThumbRy()
        {
            try
            {
                if (ConnectionMethod != ConnectionMethod.XInput)
                    return 0x8000;

                lock (xinputLock)
                {
                    if (!controller.IsConnected)
                        return 0x8000;

                    var state = controller.GetState();
                    var gamepad = state.Gamepad;

                    return (uint)(gamepad.RightThumbY + 0x8000);
                }
            }
            catch (Exception)
            {
                return 0x8000;
            }
        }

        /// <summary>
        /// Opens the transport chosen by ConnectionMethod under transportLock. For CDC, portName is
        /// the serial port name. For LibUSB and HID it is a hex VID:PID pair, and any other text
        /// means auto-detect over the supported list. For XInput it is ignored. Failures are
        /// written to the console and swallowed, leaving the handles null, so the caller learns the
        /// outcome only through Connected. Calling Open again replaces the handle fields without
        /// closing what they held, so Close should run first.
        /// </summary>
        public static void Open(string portName)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    try
                    {
                        // Fixed line settings: 115200 baud, 8 data bits, no parity, one stop bit,
                        // with 1 MiB (1048576-byte) driver buffers in each direction. The GetData
                        // loops empty the read side with BytesToRead and ReadByte.
                        serial = new SerialPort();
                        serial.BaudRate = 115200;
                        serial.Parity = Parity.None;
                        serial.WriteBufferSize = 1048576;
                        serial.ReadBufferSize = 1048576;
                        // DTR and RTS are asserted when the port opens and stay asserted until it
                        // closes.
                        serial.DtrEnable = true;
                        serial.RtsEnable = true;
                        serial.DataBits = 8;
                        serial.StopBits = StopBits.One;
                        serial.PortName = portName;
                        serial.Open();
                    }
                    catch (Exception e)
                    {
                        // A failed open leaves serial null, which Connected and
                        // GetConnectedPortName treat as no connection. GetData then returns null
                        // through its catch, and the SetData overloads throw, because they call
                        // Write on the null field.
                        Console.WriteLine(e);
                        serial = null;
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    try
                    {
                        // Auto-detect order: the VID/PID pairs are tried top to bottom, and the
                        // first one that opens wins.
                        var supportedDevices = new[]
                        {
                            new {Vid = 0x057E, Pid = 0x2009}, // Pro Controller
                            new {Vid = 0x054C, Pid = 0x09CC}, // DualShock 4
                            new {Vid = 0x2E8A, Pid = 0x10E0}, // SInput Controller (FireBird)
                            new {Vid = 0x2E8A, Pid = 0x10E5}, // SInput Controller (JEDI PCB Ver.1.2)
                            new {Vid = 0x20D6, Pid = 0xA713}, // DirectInput Controller
                            new {Vid = 0x1532, Pid = 0x0401}  // DirectInput Controller
                        };

                        // Check for specific VID/PID
                        int targetVid = 0;
                        int targetPid = 0;

                        // A target is read only from text with exactly one colon and hex on both
                        // sides. Example: "2E8A:10E0" gives targetVid 0x2E8A (11914) and targetPid
                        // 0x10E0 (4320). Any other shape leaves both at zero and falls through to
                        // auto-detect. Non-hex text makes Convert.ToInt32 throw FormatException,
                        // which the catch below logs.
                        if (portName.Contains(":"))
                        {
                            var parts = portName.Split(':');
                            if (parts.Length == 2)
                            {
                                targetVid = Convert.ToInt32(parts[0], 16);
                                targetPid = Convert.ToInt32(parts[1], 16);
                            }
                        }

                        // Both halves must be non-zero to count as a specific target, so a string
                        // like 0000:10E0 takes the auto-detect path.
                        if (targetVid != 0 && targetPid != 0)
                        {
                            // Connect to specific device
                            var deviceFinder = new UsbDeviceFinder(targetVid, targetPid);
                            // Up to ten back-to-back attempts with no pause between them; the loop
                            // stops at the first non-null device.
                            for (int i = 0; i < 10; i++)
                            {
                                libusbDevice = UsbDevice.OpenUsbDevice(deviceFinder);
                                if (libusbDevice != null)
                                    break;
                            }

                            // If LibUSB connection failed, try HID fallback
                            if (libusbDevice == null)
                            {
                                // LibUSB could not open the named device, so the same VID/PID is
                                // tried as HID. ConnectionMethod switches to HID before the
                                // attempt. On success Open returns at once with ConnectionMethod
                                // left as HID, so later calls go down the HID branches. On failure
                                // the HID wrapper is closed, ConnectionMethod goes back to LibUSB,
                                // and the null device check below throws into the catch.
                                Console.WriteLine($"LibUSB connection failed for VID:{targetVid:X4} PID:{targetPid:X4}, trying HID fallback...");
                                ConnectionMethod = ConnectionMethod.HID;
                                hidDevice = new Models.HIDCommunication();
                                if (hidDevice.Open((uint)targetVid, (uint)targetPid))
                                {
                                    Console.WriteLine($"HID fallback successful for VID:{targetVid:X4} PID:{targetPid:X4}");
                                    return;
                                }
                                else
                                {
                                    hidDevice.Close();
                                    hidDevice = null;
                                    ConnectionMethod = ConnectionMethod.LibUSB;
                                }
                            }
                        }
                        else
                        {
                            // Auto-detect any supported device
                            foreach (var device in supportedDevices)
                            {
                                // For each supported pair, LibUSB is tried first and, if it fails,
                                // HID is tried for the same pair before moving on. An HID match on
                                // an earlier pair therefore wins over a LibUSB match on a later
                                // pair, and a successful HID open returns from Open with
                                // ConnectionMethod set to HID.
                                libusbDevice = UsbDevice.OpenUsbDevice(new UsbDeviceFinder(device.Vid, device.Pid));
                                if (libusbDevice != null)
                                    break;

                                // If LibUSB connection failed, try HID fallback
                                Console.WriteLine($"LibUSB connection failed for VID:{device.Vid:X4} PID:{device.Pid:X4}, trying HID fallback...");
                                ConnectionMethod = ConnectionMethod.HID;
                                hidDevice = new Models.HIDCommunication();
                                if (hidDevice.Open((uint)device.Vid, (uint)device.Pid))
                                {
                                    Console.WriteLine($"HID fallback successful for VID:{device.Vid:X4} PID:{device.Pid:X4}");
                                    return;
                                }
                                else
                                {
                                    hidDevice.Close();
                                    hidDevice = null;
                                    ConnectionMethod = ConnectionMethod.LibUSB;
                                }
                            }
                        }

                        // Reached with a null device when neither the named target nor any
                        // supported pair opened over LibUSB and no HID fallback returned; the
                        // catch logs it.
                        if (libusbDevice == null)
                            throw new Exception("No supported USB device found");

                        // Only devices that expose IUsbDevice get configuration 1 selected and
                        // interface 0 claimed; other device objects go straight to opening
                        // endpoints. Close releases interface 0 under the same cast.
                        var wholeUsbDevice = libusbDevice as IUsbDevice;
                        if (wholeUsbDevice != null)
                        {
                            wholeUsbDevice.SetConfiguration(1);
                            wholeUsbDevice.ClaimInterface(0);
                        }

                        // Both directions use endpoint number 4: ReadEndpointID.Ep04 is the IN
                        // endpoint 0x84 and WriteEndpointID.Ep04 is the OUT endpoint 0x04. Every
                        // LibUSB read and write in this class goes through these two handles.
                        libusbReader = libusbDevice.OpenEndpointReader(ReadEndpointID.Ep04);
                        libusbWriter = libusbDevice.OpenEndpointWriter(WriteEndpointID.Ep04);

                        // Small delay after opening LibUSB device
                        System.Threading.Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                        // Any failure in the LibUSB branch closes a device that was opened and
                        // nulls all three handles, so Connected reports false on the LibUSB
                        // branch.
                        Console.WriteLine(e);
                        if (libusbDevice != null)
                        {
                            libusbDevice.Close();
                            libusbDevice = null;
                        }
                        libusbReader = null;
                        libusbWriter = null;
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    try
                    {
                        // Same supported list and order as the LibUSB branch, used here when
                        // ConnectionMethod is HID from the start.
                        var supportedDevices = new[]
                        {
                            new {Vid = 0x057E, Pid = 0x2009}, // Pro Controller
                            new {Vid = 0x054C, Pid = 0x09CC}, // DualShock 4
                            new {Vid = 0x2E8A, Pid = 0x10E0}, // SInput Controller (FireBird)
                            new {Vid = 0x2E8A, Pid = 0x10E5}, // SInput Controller (JEDI PCB Ver.1.2)
                            new {Vid = 0x20D6, Pid = 0xA713}, // DirectInput Controller
                            new {Vid = 0x1532, Pid = 0x0401}  // DirectInput Controller
                        };

                        // Check for specific VID/PID
                        int targetVid = 0;
                        int targetPid = 0;

                        // Same VID:PID parsing as the LibUSB branch: exactly one colon, hex on
                        // both sides, and both values non-zero for a specific target.
                        if (portName.Contains(":"))
                        {
                            var parts = portName.Split(':');
                            if (parts.Length == 2)
                            {
                                targetVid = Convert.ToInt32(parts[0], 16);
                                targetPid = Convert.ToInt32(parts[1], 16);
                            }
                        }

                        if (targetVid != 0 && targetPid != 0)
                        {
                            // Connect to specific device
                            hidDevice = new Models.HIDCommunication();
                            // A named HID device that fails to open is closed and discarded, and
                            // the thrown exception puts the VID and PID in the console log. A
                            // named target gets no retry and no auto-detect fallback.
                            if (!hidDevice.Open((uint)targetVid, (uint)targetPid))
                            {
                                hidDevice.Close();
                                hidDevice = null;
                                throw new Exception($"HID device not found VID:{targetVid:X4} PID:{targetPid:X4}");
                            }
                        }
                        else
                        {
                            // Auto-detect any supported device
                            foreach (var device in supportedDevices)
                            {
                                // A fresh wrapper is created for each pair, and a failed one is
                                // closed before the next pair is tried. The loop leaves hidDevice
                                // set to the first wrapper that opened, or null if none did.
                                hidDevice = new Models.HIDCommunication();
                                if (hidDevice.Open((uint)device.Vid, (uint)device.Pid))
                                    break;
                                hidDevice.Close();
                                hidDevice = null;
                            }
                        }

                        if (hidDevice == null)
                            throw new Exception("No supported HID device found");

                        // Small delay after opening HID device
                        System.Threading.Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                        // On failure any wrapper still held is closed, so Connected reports false.
                        Console.WriteLine(e);
                        if (hidDevice != null)
                        {
                            hidDevice.Close();
                            hidDevice = null;
                        }
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    // XInput needs no handle. Open returns silently if slot one has no controller;
                    // otherwise it snapshots the gamepad into lastGamepad and runs the handshake.
                    // The result is kept only in the authenticated flag, which Connected reads
                    // through XInputAuthenticated.
                    if (!controller.IsConnected)
                        return;

                    lastGamepad = controller.GetState().Gamepad;
                    Authenticate();
                }
            }
        }

        /// <summary>
        /// Runs a five-step handshake over the rumble and axis channel. Each step splits a 16-bit
        /// value into low and high bytes for SendPacket, then waits up to 500 ms for the four axis
        /// low bytes to form the matching reply. Example for step one: 0x100 gives low 0x00 and
        /// high 0x01, and the reply 0xAA55AA55 means LX 0x55, LY 0xAA, RX 0x55 and RY 0xAA. A
        /// missed reply sends a zero packet, clears authenticated and returns false. Success takes
        /// at least 50 ms because of the 10 ms pause after each step.
        /// </summary>
        public static bool Authenticate()
        {
            var data = new ushort[] { 0x100, 0x202, 0x301, 0x403, 0xFF00 };
            var ret = new uint[] { 0xAA55AA55, 0x55AA55AA, 0xAB56AB56, 0x56AB56AB, 0xFF00FF00 };

            // data and ret are parallel arrays: step i sends data[i] and expects ret[i], and the
            // loop stops at the first step whose reply does not arrive.
            for (int i = 0; i < data.Length; i++)
            {
                var low = (byte)(data[i] & 0xFF);
                var high = (byte)(data[i] >> 8);

                SendPacket(low, high);

                if (!WaitForResponse(ret[i], 500))
                {
                    // A zero packet sets both payload bytes to zero (motor speeds 0x0080) before
                    // giving up.
                    SendPacket(0x00, 0x00);
                    authenticated = false;
                    return false;
                }

                System.Threading.Thread.Sleep(10);
            }

            // authenticated is set only after all five replies matched; XInputAuthenticated then
            // keeps it alive while protocol markers keep appearing.
            authenticated = true;
            return true;
        }

        /// <summary>
        /// Sends a command byte by byte over the rumble channel while holding xinputCommandLock. If
        /// the session is not authenticated it runs Authenticate once and gives up silently if that
        /// does not work. Each byte goes out with a right-motor marker that alternates 0xAA (even
        /// index) and 0xAB (odd index). The device must echo it within 500 ms with 0x55 or 0x56 in
        /// RY and the byte in LX. Failures return without any error, so SetData on XInput cannot
        /// report a lost write.
        /// </summary>
        public static void SendCommand(byte[] command)
        {
            lock (xinputCommandLock)
            {
                if (!XInputAuthenticated())
                {
                    Authenticate();
                    if (!XInputAuthenticated())
                        return;
                }

                var buffer = new List<byte>(command);
                for (int i = 0; i < buffer.Count; i++)
                {
                    // Without the alternating marker, two equal consecutive bytes would give
                    // identical rumble values and identical echoes, and WaitForResponse could not
                    // tell the echo of the second byte from the echo of the first.
                    var isEven = (i % 2) == 0;
                    var high = (byte)(isEven ? 0xAA : 0xAB);
                    var low = (byte)(isEven ? 0x55 : 0x56);

                    SendPacket(buffer[i], high);

                    // The expected echo has LY and RX zero. Example: command 02 00 05 sends (02,
                    // AA), (00, AB), (05, AA) and expects 0x55000002, 0x56000000 and 0x55000005 in
                    // turn.
                    if (!WaitForResponse((uint)(low << 24 | buffer[i]), 500))
                        return;
                }

                // A payload of 0 with high byte 0xFF ends the command. The loop then waits up to
                // 1000 ms: RY 0xFF is the acknowledgement and breaks out, RY 0xAA returns early,
                // and a timeout just falls out of the loop. None of the three outcomes reaches the
                // caller.
                SendPacket(0x00, 0xFF);

                var tick = Environment.TickCount;
                while ((Environment.TickCount - tick) < 1000)
                {
                    var state = controller.GetState();
                    var gp = state.Gamepad;

                    if ((gp.RightThumbY & 0xFF) == 0xFF)
                        break;

                    if ((gp.RightThumbY & 0xFF) == 0xAA)
                        return;

                    System.Threading.Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Reads a reply over the axis channel after SendCommand. The device shows three payload
        /// bytes at a time in the low bytes of LX, LY and RX, tagged in RY with 0xAA and 0xAB in
        /// turn. Each new frame is acknowledged with the 8-bit sum of its bytes in the left motor
        /// and 0x55 or 0x56 in the right. The first payload byte is the count N, and reading stops
        /// once N+1 bytes are held. timeoutMs bounds the wait for each frame rather than the whole
        /// reply, because the timer restarts whenever a frame arrives.
        /// </summary>
        public static byte[] ReceiveCommand(int timeoutMs = 3000)
        {
            lock (xinputCommandLock)
            {
                if (!XInputAuthenticated())
                {
                    Authenticate();
                    if (!XInputAuthenticated())
                        return null;
                }

                var result = new List<byte>();
                var tick = Environment.TickCount;
                var lastHigh = 0;

                // Polls the controller every 1 ms.
                while ((Environment.TickCount - tick) < timeoutMs)
                {
                    var state = controller.GetState();
                    var gp = state.Gamepad;

                    // Only the tag expected next is accepted, so a frame still showing after its
                    // acknowledgement is not read twice.
                    if ((gp.RightThumbY & 0xFF) == 0xAA + lastHigh)
                    {
                        tick = Environment.TickCount; // Reset timeout counter

                        var lx = (byte)(gp.LeftThumbX & 0xFF);
                        var ly = (byte)(gp.LeftThumbY & 0xFF);
                        var rx = (byte)(gp.RightThumbX & 0xFF);

                        result.Add(lx);
                        result.Add(ly);
                        result.Add(rx);

                        // The checksum wraps at 8 bits: bytes 0x80, 0x90 and 0x10 sum to 0x120 and
                        // send 0x20.
                        var checksum = (byte)(lx + ly + rx);
                        SendPacket(checksum, (byte)(0x55 + lastHigh));

                        // lastHigh toggles between 0 and 1, moving both the expected tag (0xAA or
                        // 0xAB) and the acknowledgement marker (0x55 or 0x56) to the next value.
                        lastHigh ^= 1;

                        // The last frame can carry padding past the counted bytes. Example: N = 4
                        // needs 5 bytes, two frames deliver 6, one byte is cut, and the loop ends
                        // with [4, a, b, c, d]. N = 0 completes after the first frame with only
                        // the count byte kept.
                        if (result.Count > result[0] + 1)
                            result.RemoveRange(result[0] + 1, result.Count - result[0] - 1);

                        if (result.Count == result[0] + 1)
                            break;
                    }

                    System.Threading.Thread.Sleep(1);
                }

                // The 0xFF end marker is sent even after a timeout. The acknowledgement wait below
                // reuses the tick of the last frame, so it gets only what is left of timeoutMs
                // since then, and after a timeout it does not wait at all.
                SendPacket(0x00, 0xFF);

                // Wait for acknowledgment
                while ((Environment.TickCount - tick) < timeoutMs)
                {
                    var state = controller.GetState();
                    var gp = state.Gamepad;

                    if ((gp.RightThumbY & 0xFF) == 0xFF)
                        break;

                    System.Threading.Thread.Sleep(1);
                }

                // No frame at all gives null. Otherwise the count byte is dropped: a complete
                // reply returns exactly N bytes, and a reply cut off by the timeout returns
                // whatever followed the count byte.
                if (result.Count == 0)
                    return null;
                result.RemoveAt(0);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Puts one payload byte in each rumble motor: the byte becomes the upper 8 bits of the
        /// 16-bit speed, and the lower 8 bits are fixed at 0x80. Example: low 0x02 and high 0xAA
        /// give LeftMotorSpeed 0x0280 and RightMotorSpeed 0xAA80. The write is skipped silently
        /// when the controller is disconnected, so callers see a loss only when WaitForResponse
        /// times out.
        /// </summary>
        private static void SendPacket(byte low, byte high)
        {
            lock (xinputLock)
            {
                if (!controller.IsConnected)
                    return;

                var vibration = new SharpDX.XInput.Vibration
                {
                    LeftMotorSpeed = (ushort)((low << 8) | 0x80),
                    RightMotorSpeed = (ushort)((high << 8) | 0x80)
                };

                controller.SetVibration(vibration);
            }
        }

        /// <summary>
        /// Polls the controller every 5 ms until the packed axis value equals expected or timeoutMs
        /// passes. The value is LX | LY&lt;&lt;8 | RX&lt;&lt;16 | RY&lt;&lt;24, built from each
        /// axis's low byte. The uint cast keeps bit 31, so a reply with RY 0xAA compares equal to a
        /// constant like 0xAA55AA55. A disconnected controller returns false at once, and five
        /// exceptions in a row also return false. Any successful read resets that count, even when
        /// the value does not match.
        /// </summary>
        private static bool WaitForResponse(uint expected, int timeoutMs = 3000)
        {
            var tick = Environment.TickCount;
            var failCount = 0;

            while ((Environment.TickCount - tick) < timeoutMs)
            {
                try
                {
                    uint value = 0;

                    lock (xinputLock)
                    {
                        if (!controller.IsConnected)
                            return false;

                        var state = controller.GetState();
                        var gp = state.Gamepad;

                        value = (uint)((gp.LeftThumbX & 0xFF) |
                                     ((gp.LeftThumbY & 0xFF) << 8) |
                                     ((gp.RightThumbX & 0xFF) << 16) |
                                     ((gp.RightThumbY & 0xFF) << 24));
                    }

                    if (value == expected)
                        return true;

                    failCount = 0;
                }
                catch
                {
                    failCount++;
                    if (failCount >= 5)
                        return false;
                }

                System.Threading.Thread.Sleep(5);
            }

            return false;
        }

        /// <summary>
        /// Releases whatever ConnectionMethod currently names, so it must run before
        /// ConnectionMethod changes; handles of other transports are left alone. Errors are logged
        /// and the handle is nulled. For CDC the port is closed but the SerialPort object is kept,
        /// so GetConnectedPortName still returns its name while Connected reports false. For XInput
        /// it sends a zero packet and clears authenticated, so the next command has to run
        /// Authenticate again.
        /// </summary>
        public static void Close()
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    try
                    {
                        if (serial != null && serial.IsOpen)
                        {
                            serial.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        serial = null;
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    try
                    {
                        // Endpoints are disposed before the device is touched. Interface 0 is
                        // released before closing, and only if the device is still open; a device
                        // that already reports closed is just dropped.
                        if (libusbReader != null)
                        {
                            libusbReader.Dispose();
                            libusbReader = null;
                        }

                        if (libusbWriter != null)
                        {
                            libusbWriter.Dispose();
                            libusbWriter = null;
                        }

                        if (libusbDevice != null)
                        {
                            if (libusbDevice.IsOpen)
                            {
                                var device = libusbDevice as IUsbDevice;
                                if (device != null)
                                {
                                    device.ReleaseInterface(0);
                                }
                                libusbDevice.Close();
                            }
                            libusbDevice = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        libusbDevice = null;
                        libusbReader = null;
                        libusbWriter = null;
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    try
                    {
                        if (hidDevice != null)
                        {
                            hidDevice.Close();
                            hidDevice = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        hidDevice = null;
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    try
                    {
                        // Errors here are swallowed; if SendPacket throws, authenticated keeps its
                        // old value.
                        SendPacket(0x00, 0x00);
                        authenticated = false;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs without transportLock. For LibUSB and HID, a detected disconnect also closes and
        /// nulls the handles, so this call changes state.
        /// </summary>
        public static bool Connected()
        {
            // CDC counts as connected exactly when a SerialPort exists and reports open; no bytes
            // are exchanged.
            if (ConnectionMethod == ConnectionMethod.CDC)
            {
                if (serial == null)
                    return false;

                return serial.IsOpen;
            }
            else if (ConnectionMethod == ConnectionMethod.LibUSB)
            {
                // LibUSB checks that the handle is open, then that a device with the same VID and
                // PID is still listed in UsbDevice.AllDevices. A different device with the same
                // VID and PID keeps the result true, and every call enumerates all devices.
                if (libusbDevice == null)
                    return false;

                if (!libusbDevice.IsOpen)
                    return false;

                try
                {
                    // Check if the USB device is actually still connected
                    var deviceInfo = libusbDevice.Info;
                    if (deviceInfo == null)
                        return false;

                    // Verify device is still present on the system
                    var allDevices = UsbDevice.AllDevices;
                    bool deviceFound = false;

                    foreach (UsbRegistry device in allDevices)
                    {
                        if (device.Vid == deviceInfo.Descriptor.VendorID &&
                            device.Pid == deviceInfo.Descriptor.ProductID)
                        {
                            deviceFound = true;
                            break;
                        }
                    }

                    // The device is gone from the list, so the handles are disposed and nulled
                    // here and later calls fail at the null check. Cleanup errors are swallowed
                    // because the device is already gone.
                    if (!deviceFound)
                    {
                        // Device was disconnected, clean up without using the device
                        try
                        {
                            if (libusbReader != null)
                            {
                                libusbReader.Dispose();
                                libusbReader = null;
                            }

                            if (libusbWriter != null)
                            {
                                libusbWriter.Dispose();
                                libusbWriter = null;
                            }

                            if (libusbDevice != null)
                            {
                                libusbDevice.Close();
                                libusbDevice = null;
                            }
                        }
                        catch
                        {
                            // Ignore cleanup errors
                        }
                        return false;
                    }

                    return true;
                }
                catch
                {
                    // If we can't verify the device, assume it's disconnected
                    return false;
                }
            }
            else if (ConnectionMethod == ConnectionMethod.HID)
            {
                if (hidDevice == null)
                    return false;

                try
                {
                    // HID relies on the wrapper's IsConnected. A false result or an exception
                    // closes and nulls hidDevice, so the next call returns false at the null
                    // check.
                    if (!hidDevice.IsConnected())
                    {
                        try
                        {
                            if (hidDevice != null)
                            {
                                hidDevice.Close();
                                hidDevice = null;
                            }
                        }
                        catch { }
                        return false;
                    }
                    return true;
                }
                catch
                {
                    try
                    {
                        if (hidDevice != null)
                        {
                            hidDevice.Close();
                            hidDevice = null;
                        }
                    }
                    catch { }
                    return false;
                }
            }
            else if (ConnectionMethod == ConnectionMethod.XInput)
            {
                // XInput counts as connected while XInputAuthenticated holds, including its 3000
                // ms grace window, not just while a controller is plugged in.
                return XInputAuthenticated();
            }

            return false;
        }

        /// <summary>
        /// Only CDC has a port name; every other transport gives null. The name comes from the
        /// SerialPort object even after Close, because Close keeps the object.
        /// </summary>
        public static string? GetConnectedPortName()
        {
            if (ConnectionMethod != ConnectionMethod.CDC)
                return null;

            try
            {
                return serial?.PortName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the bytes as consecutive 4-byte values in the machine's byte order, which is
        /// little-endian on the usual Windows targets. Example: 01 00 00 00 FF FF FF FF gives [1,
        /// 4294967295]. Null input gives an empty array rather than null. A length that is not a
        /// multiple of 4 makes BitConverter throw at the last partial group; 6 bytes fail at offset
        /// 4.
        /// </summary>
        public static uint[] ConvertDataByteToUInt32(byte[] data)
        {
            if (data == null)
                return new uint[0];

            var ret = new List<uint>();
            for (int i = 0; i < data.Length; i += 4)
            {
                ret.Add(BitConverter.ToUInt32(data, i));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Same grouping as ConvertDataByteToUInt32, but read as IEEE single-precision values; 00
        /// 00 80 3F gives 1.0 on a little-endian machine. The same null and partial-group rules
        /// apply.
        /// </summary>
        public static float[] ConvertDataByteToFloat(byte[] data)
        {
            if (data == null)
                return new float[0];

            var ret = new List<float>();
            for (int i = 0; i < data.Length; i += 4)
            {
                ret.Add(BitConverter.ToSingle(data, i));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Tries to read the firmware version using the legacy protocol first (by short timeout),
        /// then falls back to the current protocol if legacy request fails/times out.
        /// </summary>
        public static uint? TryGetFirmwareVersionLegacyFirst(int legacyTimeoutMs)
        {
            // Runs without transportLock. The version is the first four payload bytes read through
            // BitConverter, and a shorter reply counts as failure. The modern attempt always gets
            // a fixed 1000 ms whatever legacyTimeoutMs is, and any exception gives null.
            try
            {
                // A transport that Connected reports as down gives null before any bytes are sent;
                // on LibUSB and HID the check itself may close stale handles.
                if (!Connected())
                    return null;

                // Determine transport-specific legacy attempt
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    // Legacy framing goes first, with the caller's timeout; the modern framing is
                    // tried only if that gives fewer than 4 bytes.
                    var data = TryGetDataLegacyCdc(FireBirdOption.FirmWareVersion, legacyTimeoutMs);
                    if (data != null && data.Length >= 4)
                        return BitConverter.ToUInt32(data, 0);

                    // Fallback to modern protocol with shorter grace window
                    var modernData = TryGetDataModernCdc(FireBirdOption.FirmWareVersion, 1000);
                    if (modernData != null && modernData.Length >= 4)
                        return BitConverter.ToUInt32(modernData, 0);
                    return null;
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    // Unified framing across versions
                    var data = GetData(FireBirdOption.FirmWareVersion);
                    // XInput has a single framing, so one GetData call decides the result; that
                    // call takes transportLock and relies on the SendCommand and ReceiveCommand
                    // timeouts.
                    if (data != null && data.Length >= 4)
                        return BitConverter.ToUInt32(data, 0);
                    return null;
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    // Same legacy-then-modern order as CDC, with the LibUSB request prefix.
                    var data = TryGetDataLegacyLibUsb(FireBirdOption.FirmWareVersion, legacyTimeoutMs);
                    if (data != null && data.Length >= 4)
                        return BitConverter.ToUInt32(data, 0);

                    var modernData = TryGetDataModernLibUsb(FireBirdOption.FirmWareVersion, 1000);
                    if (modernData != null && modernData.Length >= 4)
                        return BitConverter.ToUInt32(modernData, 0);
                    return null;
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var data = TryGetDataLegacyHid(FireBirdOption.FirmWareVersion, legacyTimeoutMs);
                    if (data != null && data.Length >= 4)
                        return BitConverter.ToUInt32(data, 0);

                    var modernData = TryGetDataModernHid(FireBirdOption.FirmWareVersion, 1000);
                    if (modernData != null && modernData.Length >= 4)
                        return BitConverter.ToUInt32(modernData, 0);
                    return null;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Legacy read: the request is 02 00 index, and the reply is one count byte N followed by N
        /// payload bytes. It polls every 1 ms until at least N+1 bytes are in or the deadline
        /// passes. Example: 03 AA BB CC returns AA BB CC. Because the test is at least N+1, bytes
        /// that arrive past the count in the same read stay in the result. A closed port and any
        /// exception give null.
        /// </summary>
        private static byte[]? TryGetDataLegacyCdc(FireBirdOption index, int timeoutMs)
        {
            if (serial == null || !serial.IsOpen)
                return null;

            try
            {
                var send = new byte[3];
                send[0] = 0x02; // Codes.Read
                send[1] = 0x00;
                send[2] = (byte)((int)index & 0xFF);

                serial.Write(send, 0, send.Length);

                var buffer = new List<byte>();
                // The deadline is an absolute tick (now plus timeoutMs) compared with <, so the
                // poll runs for about timeoutMs.
                var tick = Environment.TickCount + timeoutMs;
                while (Environment.TickCount < tick)
                {
                    while (serial.BytesToRead > 0)
                    {
                        buffer.Add((byte)serial.ReadByte());
                    }
                    if (buffer.Count > 0 && buffer.Count >= buffer[0] + 1)
                    {
                        buffer.RemoveAt(0);
                        return buffer.ToArray();
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Modern read: the request is 02 00 00 index, and the reply is a two-byte little-endian
        /// count followed by the payload. Example: 04 00 11 22 33 44 gives expected 4 and returns
        /// 11 22 33 44. Bytes past the count are dropped by Take, and a count of 0 returns an empty
        /// array as soon as the two count bytes arrive.
        /// </summary>
        private static byte[]? TryGetDataModernCdc(FireBirdOption index, int timeoutMs)
        {
            if (serial == null || !serial.IsOpen)
                return null;

            try
            {
                var send = new byte[4];
                send[0] = 0x02; // Codes.Read
                send[1] = 0x00;
                send[2] = 0x00; // header selector
                send[3] = (byte)((int)index & 0xFF);

                serial.Write(send, 0, send.Length);

                var buffer = new List<byte>();
                var tick = Environment.TickCount + timeoutMs;
                var expected = -1;
                while (Environment.TickCount < tick)
                {
                    while (serial.BytesToRead > 0)
                    {
                        buffer.Add((byte)serial.ReadByte());
                    }
                    if (expected < 0 && buffer.Count >= 2)
                    {
                        // The count is fixed from the first two bytes and never read again, so
                        // later bytes only fill the payload.
                        expected = buffer[0] | (buffer[1] << 8);
                    }
                    if (expected >= 0 && buffer.Count >= expected + 2)
                    {
                        return buffer.Skip(2).Take(expected).ToArray();
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// LibUSB form of the legacy read: the same request behind an FB AA prefix, written once
        /// with timeoutMs as the write timeout. The reply is gathered from 64-byte bulk reads until
        /// it holds at least N+1 bytes. Each Read can block for up to timeoutMs, so the loop can
        /// run past the deadline by up to one read. A write error or any exception gives null.
        /// </summary>
        private static byte[]? TryGetDataLegacyLibUsb(FireBirdOption index, int timeoutMs)
        {
            if (libusbWriter == null || libusbReader == null)
                return null;

            try
            {
                var send = new byte[5];
                send[0] = 0xFB;
                send[1] = 0xAA;
                send[2] = 0x02; // Read
                send[3] = 0x00;
                send[4] = (byte)((int)index & 0xFF);

                var err = libusbWriter.Write(send, timeoutMs, out int wrote);
                libusbWriter.Flush();
                if (err != ErrorCode.None)
                    return null;

                var buffer = new List<byte>();
                var tmp = new byte[64];
                var tick = Environment.TickCount + timeoutMs;
                while (Environment.TickCount < tick)
                {
                    err = libusbReader.Read(tmp, timeoutMs, out int got);
                    libusbReader.Flush();
                    if (err == ErrorCode.None && got > 0)
                    {
                        for (int i = 0; i < got; i++)
                            buffer.Add(tmp[i]);
                        if (buffer.Count > 0 && buffer.Count >= buffer[0] + 1)
                        {
                            buffer.RemoveAt(0);
                            return buffer.ToArray();
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// LibUSB form of the modern read: FB AA prefix, then 02 00 00 index, with the reply length
        /// taken from the first two bytes as in TryGetDataModernCdc.
        /// </summary>
        private static byte[]? TryGetDataModernLibUsb(FireBirdOption index, int timeoutMs)
        {
            if (libusbWriter == null || libusbReader == null)
                return null;

            try
            {
                var send = new byte[6];
                send[0] = 0xFB;
                send[1] = 0xAA;
                send[2] = 0x02; // Read
                send[3] = 0x00;
                send[4] = 0x00; // header selector
                send[5] = (byte)((int)index & 0xFF);

                var err = libusbWriter.Write(send, timeoutMs, out int wrote);
                libusbWriter.Flush();
                if (err != ErrorCode.None)
                    return null;

                var buffer = new List<byte>();
                var tmp = new byte[64];
                var tick = Environment.TickCount + timeoutMs;
                int expected = -1;
                while (Environment.TickCount < tick)
                {
                    err = libusbReader.Read(tmp, timeoutMs, out int got);
                    libusbReader.Flush();
                    if (err == ErrorCode.None && got > 0)
                    {
                        for (int i = 0; i < got; i++)
                            buffer.Add(tmp[i]);
                        if (expected < 0 && buffer.Count >= 2)
                        {
                            expected = buffer[0] | (buffer[1] << 8);
                        }
                        if (expected >= 0 && buffer.Count >= expected + 2)
                        {
                            return buffer.Skip(2).Take(expected).ToArray();
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// HID form of the legacy read. The count N comes from the first byte of the first report
        /// that arrives, and only N+1 bytes are copied, so report padding past the reply is
        /// ignored. Example: a 64-byte report starting 04 11 22 33 44 yields 11 22 33 44. Receive
        /// calls are spaced by a 10 ms pause.
        /// </summary>
        private static byte[]? TryGetDataLegacyHid(FireBirdOption index, int timeoutMs)
        {
            if (hidDevice == null)
                return null;

            try
            {
                var send = new byte[5];
                send[0] = 0xFB;
                send[1] = 0xAA;
                send[2] = 0x02; // Read
                send[3] = 0x00;
                send[4] = (byte)((int)index & 0xFF);

                hidDevice.Send(send);

                var buffer = new List<byte>();
                var tick = Environment.TickCount + timeoutMs;
                // expected stays 0 until the first non-empty report; N is one byte, so expected is
                // at most 256.
                var expected = 0;

                while (Environment.TickCount < tick)
                {
                    var tmp = hidDevice.Receive(timeoutMs);

                    if (tmp != null && tmp.Length > 0)
                    {
                        if (expected == 0)
                        {
                            expected = tmp[0] + 1;
                        }

                        for (int i = 0; i < tmp.Length && buffer.Count < expected; i++)
                            buffer.Add(tmp[i]);

                        if (buffer.Count > 0 && buffer.Count >= expected)
                        {
                            buffer.RemoveAt(0);
                            return buffer.ToArray();
                        }
                    }

                    System.Threading.Thread.Sleep(10);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// HID form of the modern read. Whole reports are appended, and the two-byte count then
        /// picks out the payload, so padding after it is dropped by Take. Example: a report
        /// starting 03 00 AA BB CC returns AA BB CC.
        /// </summary>
        private static byte[]? TryGetDataModernHid(FireBirdOption index, int timeoutMs)
        {
            if (hidDevice == null)
                return null;

            try
            {
                var send = new byte[6];
                send[0] = 0xFB;
                send[1] = 0xAA;
                send[2] = 0x02; // Read
                send[3] = 0x00;
                send[4] = 0x00; // header selector
                send[5] = (byte)((int)index & 0xFF);

                hidDevice.Send(send);

                var buffer = new List<byte>();
                var tick = Environment.TickCount + timeoutMs;
                int expected = -1;

                while (Environment.TickCount < tick)
                {
                    var tmp = hidDevice.Receive(timeoutMs);
                    if (tmp != null && tmp.Length > 0)
                    {
                        for (int i = 0; i < tmp.Length; i++)
                            buffer.Add(tmp[i]);

                        if (expected < 0 && buffer.Count >= 2)
                        {
                            expected = buffer[0] | (buffer[1] << 8);
                        }
                        if (expected >= 0 && buffer.Count >= expected + 2)
                        {
                            return buffer.Skip(2).Take(expected).ToArray();
                        }
                    }

                    System.Threading.Thread.Sleep(10);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Reads one option with the one-count-byte reply framing, sending command 0x02 on every
        /// transport. It returns the N payload bytes, or null on timeout, on a write error and on
        /// any exception, because everything is caught here. Deadlines are 1000 ms for CDC and 5000
        /// ms for LibUSB and HID; XInput uses the SendCommand and ReceiveCommand timeouts.
        /// </summary>
        public static byte[]? GetData(FireBirdOption index)
        {
            lock (transportLock)
            {
                try
                {
                    if (ConnectionMethod == ConnectionMethod.CDC)
                    {
                        var send = new byte[3];
                        send[0] = 0x02; // Codes.Read
                        send[1] = 0x00;
                        // The option index is sent as its low byte only, so an enum value of 0x123
                        // would go out as 0x23.
                        send[2] = (byte)((int)index & 0xFF);

                        serial.Write(send, 0, send.Length);

                        var ret = new List<byte>();
                        var tick = Environment.TickCount + 1000;

                        // The CDC poll has no sleep, so it spins on BytesToRead until the reply
                        // completes or 1000 ms pass.
                        while (Environment.TickCount < tick)
                        {
                            while (serial.BytesToRead > 0)
                            {
                                ret.Add((byte)serial.ReadByte());
                            }

                            // Completion needs the byte count to equal N+1 exactly, where N is the
                            // first byte; example 02 10 20 returns 10 20. If more than N+1 bytes
                            // are already buffered when the test runs, the count never equals N+1
                            // and the call ends at the deadline with null.
                            if (ret.Count > 0 && ret.Count == ret[0] + 1)
                            {
                                ret.RemoveAt(0);
                                System.Threading.Thread.Sleep(1);
                                return ret.ToArray();
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.LibUSB)
                    {
                        var send = new byte[5];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x02; // Read
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);

                        // LibUSB waits 16 ms before writing and again after a complete reply, so
                        // consecutive reads through this overload start at least 32 ms apart.
                        System.Threading.Thread.Sleep(16);
                        var err = libusbWriter.Write(send, 2000, out int wrote);
                        libusbWriter.Flush();

                        if (err != ErrorCode.None)
                            throw new Exception($"Write failed: {err}");

                        var ret = new List<byte>();
                        var tmp = new byte[64];
                        var tick = Environment.TickCount + 5000;

                        while (Environment.TickCount < tick)
                        {
                            // Each bulk Read blocks for up to 2000 ms, so a silent device gets
                            // three reads before the 5000 ms deadline stops the loop, taking up to
                            // about 6000 ms in all.
                            err = libusbReader.Read(tmp, 2000, out int got);
                            libusbReader.Flush();

                            if (err == ErrorCode.None && got > 0)
                            {
                                for (int i = 0; i < got; i++)
                                    ret.Add(tmp[i]);

                                if (ret.Count > 0 && ret.Count == ret[0] + 1)
                                {
                                    ret.RemoveAt(0);
                                    System.Threading.Thread.Sleep(16);
                                    return ret.ToArray();
                                }
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.HID)
                    {
                        // Only the HID branch catches a disconnect on its own: it closes and nulls
                        // hidDevice, so Connected reports false afterwards, and returns null.
                        try
                        {
                            var send = new byte[5];
                            send[0] = 0xFB; // Header
                            send[1] = 0xAA; // Header
                            send[2] = 0x02; // Read
                            send[3] = 0x00; // Reserved
                            send[4] = (byte)((int)index & 0xFF);

                            hidDevice.Send(send);

                            var ret = new List<byte>();
                            var tick = Environment.TickCount + 5000;
                            var expected = 0;

                            while (Environment.TickCount < tick)
                            {
                                var tmp = hidDevice.Receive();

                                if (tmp != null && tmp.Length > 0)
                                {
                                    if (expected == 0)
                                    {
                                        expected = tmp[0] + 1;
                                    }

                                    // Copying stops at N+1 bytes, so padding in a report is not
                                    // read as payload, and a reply can span several reports.
                                    for (int i = 0; i < tmp.Length && ret.Count < expected; i++)
                                        ret.Add(tmp[i]);

                                    if (ret.Count > 0 && ret.Count == expected)
                                    {
                                        ret.RemoveAt(0);
                                        System.Threading.Thread.Sleep(16);
                                        return ret.ToArray();
                                    }
                                }

                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        catch (Models.HIDDeviceDisconnectedException)
                        {
                            // Device disconnected during read, clean up and return null
                            try
                            {
                                if (hidDevice != null)
                                {
                                    hidDevice.Close();
                                    hidDevice = null;
                                }
                            }
                            catch { }
                            return null;
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.XInput)
                    {
                        // XInput sends the same three request bytes as CDC through SendCommand and
                        // returns ReceiveCommand's result as it is.
                        SendCommand(new byte[] { 0x02, 0x00, (byte)((int)index & 0xFF) });
                        return ReceiveCommand();
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Key-map read with command 0x03 and a fourth byte that selects the key map. Framing,
        /// deadlines and error handling match GetData(index), except that LibUSB waits only 1 ms
        /// after the reply and not at all before the write. Example: index low byte 0x20 and
        /// selector 2 send 03 00 20 02 on CDC and FB AA 03 00 20 02 on LibUSB and HID.
        /// </summary>
        public static byte[]? GetData(FireBirdOption index, int keyMapSelector)
        {
            lock (transportLock)
            {
                try
                {
                    if (ConnectionMethod == ConnectionMethod.CDC)
                    {
                        var send = new byte[4];
                        send[0] = 0x03; // DataMessageV3
                        send[1] = 0x00;
                        send[2] = (byte)((int)index & 0xFF);
                        // Selectors are masked to their low byte, so 258 becomes 0x02.
                        send[3] = (byte)(keyMapSelector & 0xFF);

                        serial.Write(send, 0, send.Length);

                        var ret = new List<byte>();
                        var tick = Environment.TickCount + 1000;

                        while (Environment.TickCount < tick)
                        {
                            while (serial.BytesToRead > 0)
                            {
                                ret.Add((byte)serial.ReadByte());
                            }

                            if (ret.Count > 0 && ret.Count == ret[0] + 1)
                            {
                                ret.RemoveAt(0);
                                System.Threading.Thread.Sleep(1);
                                return ret.ToArray();
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.LibUSB)
                    {
                        var send = new byte[6];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x03; // DataMessageV3
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);
                        send[5] = (byte)(keyMapSelector & 0xFF);

                        var err = libusbWriter.Write(send, 2000, out int wrote);
                        libusbWriter.Flush();

                        if (err != ErrorCode.None)
                            throw new Exception($"Write failed: {err}");

                        var ret = new List<byte>();
                        var tmp = new byte[64];
                        var tick = Environment.TickCount + 5000;

                        while (Environment.TickCount < tick)
                        {
                            err = libusbReader.Read(tmp, 2000, out int got);
                            libusbReader.Flush();

                            if (err == ErrorCode.None && got > 0)
                            {
                                for (int i = 0; i < got; i++)
                                    ret.Add(tmp[i]);

                                if (ret.Count > 0 && ret.Count == ret[0] + 1)
                                {
                                    ret.RemoveAt(0);
                                    System.Threading.Thread.Sleep(1);
                                    return ret.ToArray();
                                }
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.HID)
                    {
                        var send = new byte[6];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x03; // DataMessageV3
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);
                        send[5] = (byte)(keyMapSelector & 0xFF);

                        hidDevice.Send(send);

                        var ret = new List<byte>();
                        var tick = Environment.TickCount + 5000;
                        var expected = 0;

                        while (Environment.TickCount < tick)
                        {
                            var tmp = hidDevice.Receive();

                            if (tmp != null && tmp.Length > 0)
                            {
                                if (expected == 0)
                                {
                                    expected = tmp[0] + 1;
                                }

                                for (int i = 0; i < tmp.Length && ret.Count < expected; i++)
                                    ret.Add(tmp[i]);

                                if (ret.Count > 0 && ret.Count == expected)
                                {
                                    ret.RemoveAt(0);
                                    System.Threading.Thread.Sleep(16);
                                    return ret.ToArray();
                                }
                            }

                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.XInput)
                    {
                        // XInput carries the same four request bytes as the SendCommand payload.
                        SendCommand(new byte[] { 0x03, 0x00, (byte)((int)index & 0xFF), (byte)(keyMapSelector & 0xFF) });
                        return ReceiveCommand();
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Read with command 0x04 and two selector bytes, key map and then host, each masked to one
        /// byte. Framing and deadlines match the other GetData overloads; LibUSB pauses 1 ms after
        /// the reply and HID pauses 16 ms.
        /// </summary>
        public static byte[]? GetData(FireBirdOption index, int keyMapSelector, int hostSelector)
        {
            lock (transportLock)
            {
                try
                {
                    if (ConnectionMethod == ConnectionMethod.CDC)
                    {
                        var send = new byte[5];
                        send[0] = 0x04; // DataMessageV4
                        send[1] = 0x00;
                        send[2] = (byte)((int)index & 0xFF);
                        send[3] = (byte)(keyMapSelector & 0xFF);
                        send[4] = (byte)(hostSelector & 0xFF);

                        serial.Write(send, 0, send.Length);

                        var ret = new List<byte>();
                        var tick = Environment.TickCount + 1000;

                        while (Environment.TickCount < tick)
                        {
                            while (serial.BytesToRead > 0)
                            {
                                ret.Add((byte)serial.ReadByte());
                            }

                            if (ret.Count > 0 && ret.Count == ret[0] + 1)
                            {
                                ret.RemoveAt(0);
                                System.Threading.Thread.Sleep(1);
                                return ret.ToArray();
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.LibUSB)
                    {
                        var send = new byte[7];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x04; // DataMessageV4
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);
                        send[5] = (byte)(keyMapSelector & 0xFF);
                        send[6] = (byte)(hostSelector & 0xFF);

                        var err = libusbWriter.Write(send, 2000, out int wrote);
                        if (err != ErrorCode.None)
                            throw new Exception($"Write failed: {err}");

                        var ret = new List<byte>();
                        var tmp = new byte[64];
                        var tick = Environment.TickCount + 5000;

                        while (Environment.TickCount < tick)
                        {
                            err = libusbReader.Read(tmp, 2000, out int got);

                            if (err == ErrorCode.None && got > 0)
                            {
                                for (int i = 0; i < got; i++)
                                    ret.Add(tmp[i]);

                                if (ret.Count > 0 && ret.Count == ret[0] + 1)
                                {
                                    ret.RemoveAt(0);
                                    System.Threading.Thread.Sleep(1);
                                    return ret.ToArray();
                                }
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.HID)
                    {
                        var send = new byte[7];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x04; // DataMessageV4
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);
                        send[5] = (byte)(keyMapSelector & 0xFF);
                        send[6] = (byte)(hostSelector & 0xFF);

                        hidDevice.Send(send);

                        var ret = new List<byte>();
                        var tick = Environment.TickCount + 5000;
                        var expected = 0;

                        while (Environment.TickCount < tick)
                        {
                            var tmp = hidDevice.Receive();

                            if (tmp != null && tmp.Length > 0)
                            {
                                if (expected == 0)
                                {
                                    expected = tmp[0] + 1;
                                }

                                for (int i = 0; i < tmp.Length && ret.Count < expected; i++)
                                    ret.Add(tmp[i]);

                                if (ret.Count > 0 && ret.Count == expected)
                                {
                                    ret.RemoveAt(0);
                                    System.Threading.Thread.Sleep(16);
                                    return ret.ToArray();
                                }
                            }

                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.XInput)
                    {
                        SendCommand(new byte[] { 0x04, 0x00, (byte)((int)index & 0xFF), (byte)(keyMapSelector & 0xFF), (byte)(hostSelector & 0xFF) });
                        return ReceiveCommand();
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Reads one option and converts the payload to 4-byte unsigned values. Unlike GetData
        /// there is no catch: a LibUSB write error is thrown as an exception, as is any HID or
        /// serial failure, while a timeout returns null. On XInput a missing reply becomes an empty
        /// array, because ConvertDataByteToUInt32 turns null into an empty array.
        /// </summary>
        public static uint[]? GetDataUInt32(FireBirdOption index)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[3];
                    send[0] = 0x02; // Codes.Read
                    send[1] = 0x00;
                    send[2] = (byte)((int)index & 0xFF);

                    serial.Write(send, 0, send.Length);

                    var buffer = new List<byte>();
                    var tick = Environment.TickCount + 1000;

                    while (Environment.TickCount < tick)
                    {
                        while (serial.BytesToRead > 0)
                        {
                            buffer.Add((byte)serial.ReadByte());
                        }

                        if (buffer.Count > 0 && buffer.Count == buffer[0] + 1)
                        {
                            buffer.RemoveAt(0);
                            System.Threading.Thread.Sleep(1);
                            // A payload whose length is not a multiple of 4 makes the conversion
                            // throw, and that exception reaches the caller here.
                            return ConvertDataByteToUInt32(buffer.ToArray());
                        }
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    // Implementation for LibUSB
                    var send = new byte[5];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = 0x02; // Codes.Read
                    send[3] = 0x00; // Reserved
                    send[4] = (byte)((int)index & 0xFF);

                    var err = libusbWriter.Write(send, 2000, out int wrote);

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    var buffer = new List<byte>();
                    var tmp = new byte[64];
                    var tick = Environment.TickCount + 5000;

                    while (Environment.TickCount < tick)
                    {
                        err = libusbReader.Read(tmp, 2000, out int got);

                        if (err == ErrorCode.None && got > 0)
                        {
                            for (int i = 0; i < got; i++)
                                buffer.Add(tmp[i]);

                            if (buffer.Count > 0 && buffer.Count == buffer[0] + 1)
                            {
                                buffer.RemoveAt(0);
                                System.Threading.Thread.Sleep(1);
                                return ConvertDataByteToUInt32(buffer.ToArray());
                            }
                        }
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    // Implementation for HID
                    var send = new byte[5];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = 0x02; // Codes.Read
                    send[3] = 0x00; // Reserved
                    send[4] = (byte)((int)index & 0xFF);

                    hidDevice.Send(send);

                    var buffer = new List<byte>();
                    var tick = Environment.TickCount + 5000;
                    var expected = 0;

                    while (Environment.TickCount < tick)
                    {
                        var tmp = hidDevice.Receive();

                        if (tmp != null && tmp.Length > 0)
                        {
                            if (expected == 0)
                            {
                                expected = tmp[0] + 1;
                            }

                            for (int i = 0; i < tmp.Length && buffer.Count < expected; i++)
                                buffer.Add(tmp[i]);

                            if (buffer.Count > 0 && buffer.Count == expected)
                            {
                                buffer.RemoveAt(0);
                                System.Threading.Thread.Sleep(16);
                                return ConvertDataByteToUInt32(buffer.ToArray());
                            }
                        }

                        System.Threading.Thread.Sleep(10);
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    SendCommand(new byte[] { 0x02, 0x00, (byte)((int)index & 0xFF) });
                    var data = ReceiveCommand();
                    return ConvertDataByteToUInt32(data);
                }

                return null;
            }
        }

        /// <summary>
        /// Float counterpart of GetDataUInt32 with the same framing, but wrapped in a catch, so
        /// every failure and timeout returns null. On XInput a null reply still becomes an empty
        /// array.
        /// </summary>
        public static float[]? GetDataFloat(FireBirdOption index)
        {
            lock (transportLock)
            {
                try
                {
                    if (ConnectionMethod == ConnectionMethod.CDC)
                    {
                        var send = new byte[3];
                        send[0] = 0x02; // Codes.Read
                        send[1] = 0x00;
                        send[2] = (byte)((int)index & 0xFF);

                        serial.Write(send, 0, send.Length);

                        var buffer = new List<byte>();
                        var tick = Environment.TickCount + 1000;

                        while (Environment.TickCount < tick)
                        {
                            while (serial.BytesToRead > 0)
                            {
                                buffer.Add((byte)serial.ReadByte());
                            }

                            if (buffer.Count > 0 && buffer.Count == buffer[0] + 1)
                            {
                                buffer.RemoveAt(0);
                                System.Threading.Thread.Sleep(1);
                                return ConvertDataByteToFloat(buffer.ToArray());
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.LibUSB)
                    {
                        // Implementation for LibUSB
                        var send = new byte[5];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x02; // Codes.Read
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);

                        var err = libusbWriter.Write(send, 2000, out int wrote);
                        libusbWriter.Flush();

                        if (err != ErrorCode.None)
                            throw new Exception($"Write failed: {err}");

                        var buffer = new List<byte>();
                        var tmp = new byte[64];
                        var tick = Environment.TickCount + 5000;

                        while (Environment.TickCount < tick)
                        {
                            err = libusbReader.Read(tmp, 2000, out int got);
                            libusbReader.Flush();

                            if (err == ErrorCode.None && got > 0)
                            {
                                for (int i = 0; i < got; i++)
                                    buffer.Add(tmp[i]);

                                if (buffer.Count > 0 && buffer.Count == buffer[0] + 1)
                                {
                                    buffer.RemoveAt(0);
                                    System.Threading.Thread.Sleep(1);
                                    return ConvertDataByteToFloat(buffer.ToArray());
                                }
                            }
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.HID)
                    {
                        // Implementation for HID
                        var send = new byte[5];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = 0x02; // Codes.Read
                        send[3] = 0x00; // Reserved
                        send[4] = (byte)((int)index & 0xFF);

                        hidDevice.Send(send);

                        var buffer = new List<byte>();
                        var tick = Environment.TickCount + 5000;
                        var expected = 0;

                        while (Environment.TickCount < tick)
                        {
                            var tmp = hidDevice.Receive();

                            if (tmp != null && tmp.Length > 0)
                            {
                                if (expected == 0)
                                {
                                    expected = tmp[0] + 1;
                                }

                                for (int i = 0; i < tmp.Length && buffer.Count < expected; i++)
                                    buffer.Add(tmp[i]);

                                if (buffer.Count > 0 && buffer.Count == expected)
                                {
                                    buffer.RemoveAt(0);
                                    System.Threading.Thread.Sleep(16);
                                    return ConvertDataByteToFloat(buffer.ToArray());
                                }
                            }

                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    else if (ConnectionMethod == ConnectionMethod.XInput)
                    {
                        SendCommand(new byte[] { 0x02, 0x00, (byte)((int)index & 0xFF) });
                        var data = ReceiveCommand();
                        return ConvertDataByteToFloat(data);
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Sends a bare option code with no value. CDC frames are [count, index], where count is
        /// the number of bytes after itself, here 1. LibUSB and HID put FB AA first and count from
        /// after the count byte, again 1. Unlike the value-carrying overloads, CDC and LibUSB then
        /// wait 17 ms, or 1 ms when fast_mode is set, and HID waits 2 ms. XInput sends [1, index]
        /// through SendCommand.
        /// </summary>
        public static void SetData(FireBirdOption index)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[2];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(fast_mode ? 1 : 17);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[4];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(fast_mode ? 1 : 17);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    try
                    {
                        var send = new byte[4];
                        send[0] = 0xFB; // Header
                        send[1] = 0xAA; // Header
                        send[2] = (byte)(send.Length - 3); // Custom length
                        send[3] = (byte)((int)index & 0xFF);

                        hidDevice.Send(send);
                        // HID errors other than a disconnect are thrown to the caller; a
                        // disconnect closes and nulls hidDevice instead.
                        System.Threading.Thread.Sleep(2);
                    }
                    catch (Models.HIDDeviceDisconnectedException)
                    {
                        // Device disconnected, clean up
                        try
                        {
                            if (hidDevice != null)
                            {
                                hidDevice.Close();
                                hidDevice = null;
                            }
                        }
                        catch { }
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    var send = new byte[2];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Writes one byte value. It first calls Connected, which may close stale LibUSB or HID
        /// handles, and returns silently when that reports false, so a lost device drops the write
        /// instead of throwing. Example: index low byte 0x10 with data 0x05 sends 02 10 05 on CDC,
        /// FB AA 02 10 05 on LibUSB and HID, and [02, 10, 05] through SendCommand on XInput.
        /// </summary>
        public static void SetData(FireBirdOption index, byte data)
        {
            lock (transportLock)
            {
                if (!Connected())
                    return;

                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[3];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    send[2] = data;

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[5];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    send[4] = data;

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var send = new byte[5];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    send[4] = data;

                    hidDevice.Send(send);
                    System.Threading.Thread.Sleep(2);
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    var send = new byte[3];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    send[2] = data;
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Writes one key-map entry. Frames are [count, index, keyMapSelector, keyIndex, data] with
        /// count 4 on CDC and XInput, and FB AA followed by the same five bytes on LibUSB and HID.
        /// The selector and key index are cast to byte unchecked, so 300 becomes 44. There is no
        /// Connected check, so a null handle throws, and LibUSB write errors are thrown as
        /// exceptions.
        /// </summary>
        public static void SetData(FireBirdOption index, int keyMapSelector, int keyIndex, byte data)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[5];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    send[2] = (byte)keyMapSelector;
                    send[3] = (byte)keyIndex;
                    send[4] = data;

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[7];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    send[4] = (byte)keyMapSelector;
                    send[5] = (byte)keyIndex;
                    send[6] = data;

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var send = new byte[7];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    send[4] = (byte)keyMapSelector;
                    send[5] = (byte)keyIndex;
                    send[6] = data;

                    hidDevice.Send(send);
                    System.Threading.Thread.Sleep(2);
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    var send = new byte[5];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    send[2] = (byte)keyMapSelector;
                    send[3] = (byte)keyIndex;
                    send[4] = data;
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Like the key-map write, with a host selector inserted after the key-map selector. The
        /// count is 5 on every transport: [5, index, map, host, key, data] on CDC and XInput, and
        /// FB AA 05 followed by the rest on LibUSB and HID.
        /// </summary>
        public static void SetData(FireBirdOption index, int keyMapSelector, int hostSelector, int keyIndex, byte data)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[6];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    send[2] = (byte)keyMapSelector;
                    send[3] = (byte)hostSelector;
                    send[4] = (byte)keyIndex;
                    send[5] = data;

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[8];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    send[4] = (byte)keyMapSelector;
                    send[5] = (byte)hostSelector;
                    send[6] = (byte)keyIndex;
                    send[7] = data;

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var send = new byte[8];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    send[4] = (byte)keyMapSelector;
                    send[5] = (byte)hostSelector;
                    send[6] = (byte)keyIndex;
                    send[7] = data;

                    hidDevice.Send(send);
                    System.Threading.Thread.Sleep(2);
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    var send = new byte[6];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    send[2] = (byte)keyMapSelector;
                    send[3] = (byte)hostSelector;
                    send[4] = (byte)keyIndex;
                    send[5] = data;
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Writes a 32-bit value as four bytes in machine order after [count, index], with count 5.
        /// Example on a little-endian machine: 0x12345678 goes out as 05 idx 78 56 34 12 on CDC and
        /// FB AA 05 idx 78 56 34 12 on LibUSB and HID.
        /// </summary>
        public static void SetData(FireBirdOption index, uint data)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[6];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 2, temp.Length);

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[8];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 4, temp.Length);

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var send = new byte[8];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 4, temp.Length);

                    hidDevice.Send(send);
                    System.Threading.Thread.Sleep(2);
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    var send = new byte[6];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 2, temp.Length);
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Same layout as the uint overload, using the float's IEEE bytes; 1.0f goes out as 00 00
        /// 80 3F on a little-endian machine.
        /// </summary>
        public static void SetData(FireBirdOption index, float data)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[6];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 2, temp.Length);

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[8];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 4, temp.Length);

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var send = new byte[8];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 4, temp.Length);

                    hidDevice.Send(send);
                    System.Threading.Thread.Sleep(2);
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    var send = new byte[6];
                    var temp = BitConverter.GetBytes(data);
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    Array.Copy(temp, 0, send, 2, temp.Length);
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Writes any payload behind [count, index]. The count byte is data.Length + 1 on every
        /// transport and is cast to byte, so it is exact only for payloads up to 254 bytes; 255
        /// bytes would give a count of 0. A null data throws on any of the four transports before
        /// anything is sent.
        /// </summary>
        public static void SetData(FireBirdOption index, byte[] data)
        {
            lock (transportLock)
            {
                if (ConnectionMethod == ConnectionMethod.CDC)
                {
                    var send = new byte[data.Length + 2];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    Array.Copy(data, 0, send, 2, data.Length);

                    serial.Write(send, 0, send.Length);
                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    var send = new byte[data.Length + 4];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    Array.Copy(data, 0, send, 4, data.Length);

                    var err = libusbWriter.Write(send, 2000, out int wrote);
                    libusbWriter.Flush();

                    if (err != ErrorCode.None)
                        throw new Exception($"Write failed: {err}");

                    System.Threading.Thread.Sleep(1);
                }
                else if (ConnectionMethod == ConnectionMethod.HID)
                {
                    var send = new byte[data.Length + 4];
                    send[0] = 0xFB; // Header
                    send[1] = 0xAA; // Header
                    send[2] = (byte)(send.Length - 3); // Custom length
                    send[3] = (byte)((int)index & 0xFF);
                    Array.Copy(data, 0, send, 4, data.Length);

                    // Split data into 64-byte chunks for HID
                    int offset = 0;
                    // HID sends the frame as 64-byte reports, zero-padding the last one. Example:
                    // 100 bytes of data make a 104-byte frame, sent as bytes 0-63, then bytes
                    // 64-103 followed by 24 zeros. Before each report it spins on DeviceReady with
                    // no sleep, and after each one it pauses 2 ms.
                    while (offset < send.Length)
                    {
                        var chunk = new byte[64];
                        Array.Copy(send, offset, chunk, 0, Math.Min(64, send.Length - offset));

                        // Make sure device is ready before sending each chunk
                        while (!hidDevice.DeviceReady) ;

                        hidDevice.Send(chunk);
                        offset += 64;

                        // Small delay between chunks
                        System.Threading.Thread.Sleep(2);
                    }
                }
                else if (ConnectionMethod == ConnectionMethod.XInput)
                {
                    // XInput sends the same [count, index, data] bytes as CDC, one acknowledged
                    // packet per byte, so a long payload costs one round trip per byte.
                    var send = new byte[data.Length + 2];
                    send[0] = (byte)(send.Length - 1);
                    send[1] = (byte)((int)index & 0xFF);
                    Array.Copy(data, 0, send, 2, data.Length);
                    SendCommand(send);
                }
            }
        }

        /// <summary>
        /// Packs each uint as four bytes into one bulk write. At most 63 values fit the one-byte
        /// length (63 × 4 + 1 = 253). transportLock is taken only inside SetData(index, byte[]).
        /// </summary>
        public static void SetData(FireBirdOption index, uint[] data)
        {
            var ret = new byte[data.Length * 4];
            for (int i = 0; i < data.Length; i++)
            {
                // Example on a little-endian machine: [1, 0x12345678] packs to 01 00 00 00 78 56
                // 34 12.
                var temp = BitConverter.GetBytes(data[i]);
                Array.Copy(temp, 0, ret, i * 4, temp.Length);
            }

            SetData(index, ret);
        }

        /// <summary>
        /// Float counterpart of the uint[] overload: each value adds its four IEEE bytes, and the
        /// same 63-value limit on the count byte applies.
        /// </summary>
        public static void SetData(FireBirdOption index, float[] data)
        {
            var ret = new byte[data.Length * 4];
            for (int i = 0; i < data.Length; i++)
            {
                var temp = BitConverter.GetBytes(data[i]);
                Array.Copy(temp, 0, ret, i * 4, temp.Length);
            }

            SetData(index, ret);
        }

        /// <summary>
        /// Lists serial port names for one VID and PID from the Windows registry. It walks
        /// SYSTEM\CurrentControlSet\Enum under HKLM three levels down. For each instance under a
        /// key whose name matches the VID/PID pattern, it reads PortName from that instance's
        /// Device Parameters. A name is kept only if SerialPort.GetPortNames also lists it, so
        /// registry entries for ports that are not present right now are dropped.
        /// </summary>
        public static List<string> ComPortNames(string VID, string PID)
        {
            // VID and PID go into the pattern unescaped, and the pattern is anchored at the start
            // and ignores case. The dot accepts the ampersand in names like VID_2E8A&PID_10E0, and
            // any other single character too.
            var PIDVID = new System.Text.RegularExpressions.Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var comports = new List<string>();
            using RegistryKey? rk1 = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
            foreach (String s3 in rk1.GetSubKeyNames())
            {
                using RegistryKey? rk2 = rk1.OpenSubKey(s3);
                foreach (String s in rk2.GetSubKeyNames())
                {
                    if (PIDVID.Match(s).Success)
                    {
                        using RegistryKey? rk3 = rk2.OpenSubKey(s);
                        foreach (String s2 in rk3.GetSubKeyNames())
                        {
                            using RegistryKey? rk4 = rk3.OpenSubKey(s2);
                            string location = (string)rk4.GetValue("LocationInformation");
                            using RegistryKey? rk5 = rk4.OpenSubKey("Device Parameters");
                            // rk5 is read with ?. so an instance without Device Parameters yields
                            // a null name, which the check below skips.
                            string portName = (string)rk5?.GetValue("PortName");
                            if (!string.IsNullOrEmpty(portName) && System.IO.Ports.SerialPort.GetPortNames().Contains(portName))
                            {
                                comports.Add(portName);
                            }
                        }
                    }
                }
            }
            return comports;
        }

        /// <summary>
        /// Labels for the IDs from the last GetPortNames call, matched index for index; the whole
        /// array is replaced at the end of each call.
        /// </summary>
        private static string[] _deviceNames = new string[0];

        /// <summary>
        /// Returns a copy, so callers cannot change the stored labels; it is empty until
        /// GetPortNames has run.
        /// </summary>
        public static string[] GetDeviceNames()
        {
            return _deviceNames.ToArray();
        }

        /// <summary>
        /// Builds the list of connectable IDs and, in step, the labels that GetDeviceNames returns
        /// later. Pass one takes WMI Win32_PnPEntity names that contain a COM port and keeps those
        /// whose PNPDeviceID carries a supported VID/PID. Pass two walks Win32_USBHub device IDs
        /// and adds a LibUSB:VVVV:PPPP:label entry for each supported VID/PID whose serial gives a
        /// known board. Pass three adds XInput only when nothing else was found. Every branch adds
        /// one name and one label together, which keeps the two arrays aligned.
        /// </summary>
        public static string[] GetPortNames()
        {
            var names = new List<string>();
            var deviceNames = new List<string>();
            // Captures COM1 to COM999 from a name such as one ending in (COM12); only the first
            // match in the name is used.
            var comregex = new System.Text.RegularExpressions.Regex(@"(COM[1-9][0-9]?[0-9]?)");

            using var PnpEntities = new System.Management.ManagementClass("Win32_PnPEntity");
            foreach (System.Management.ManagementObject mo in PnpEntities.GetInstances())
            {
                var name = (string?)mo.GetPropertyValue("Name");

                if (name != null)
                {
                    var comMatch = comregex.Match(name);
                    if (comMatch.Success)
                    {
                        var pnpDeviceID = (string)mo.GetPropertyValue("PNPDeviceID");
                        var portName = comMatch.Groups[1].Value;

                        // The substring checks on PNPDeviceID are case-sensitive and expect
                        // upper-case hex. A device ID with an interface suffix after the PID still
                        // matches.
                        if (pnpDeviceID.Contains("USB\\VID_057E&PID_2009"))
                        {
                            names.Add(portName);
                            // Util.IsJp picks between the two label strings; for some devices both
                            // strings are the same.
                            if (Util.IsJp())
                            {
                                deviceNames.Add("Proコントローラー");
                            }
                            else
                            {
                                deviceNames.Add("Pro Controller");
                            }
                        }
                        else if (pnpDeviceID.Contains("USB\\VID_054C&PID_09CC"))
                        {
                            names.Add(portName);
                            if (Util.IsJp())
                            {
                                deviceNames.Add("DUALSHOCK 4");
                            }
                            else
                            {
                                deviceNames.Add("DUALSHOCK 4");
                            }
                        }
                        else if (pnpDeviceID.Contains("USB\\VID_2E8A&PID_10E0"))
                        {
                            names.Add(portName);
                            if (Util.IsJp())
                            {
                                deviceNames.Add("SInputコントローラー");
                            }
                            else
                            {
                                deviceNames.Add("SInput Controller");
                            }
                        }
                        else if (pnpDeviceID.Contains("USB\\VID_2E8A&PID_10E5"))
                        {
                            names.Add(portName);
                            if (Util.IsJp())
                            {
                                deviceNames.Add("PS4 FireBird (JEDI PCB Ver.1.2)");
                            }
                            else
                            {
                                deviceNames.Add("PS4 FireBird (JEDI PCB Ver.1.2)");
                            }
                        }
                        else if (pnpDeviceID.Contains("USB\\VID_20D6&PID_A713"))
                        {
                            names.Add(portName);
                            if (Util.IsJp())
                            {
                                deviceNames.Add("DirectInputコントローラー");
                            }
                            else
                            {
                                deviceNames.Add("DirectInput Controller");
                            }
                        }
                        else if (pnpDeviceID.Contains("USB\\VID_1532&PID_0401"))
                        {
                            names.Add(portName);
                            if (Util.IsJp())
                            {
                                deviceNames.Add("DirectInputコントローラー");
                            }
                            else
                            {
                                deviceNames.Add("DirectInput Controller");
                            }
                        }
                    }
                }
            }

            // Check for connected USB devices via WMI USB hub enumeration
            try
            {
                var supportedDevices = new[]
                {
                    new {Vid = 0x057E, Pid = 0x2009}, // Pro Controller
                    new {Vid = 0x054C, Pid = 0x09CC}, // DualShock 4
                    new {Vid = 0x2E8A, Pid = 0x10E0}, // SInput Controller (FireBird)
                    new {Vid = 0x2E8A, Pid = 0x10E5}, // SInput Controller (JEDI PCB Ver.1.2)
                    new {Vid = 0x20D6, Pid = 0xA713}, // DirectInput Controller
                    new {Vid = 0x1532, Pid = 0x0401}  // DirectInput Controller
                };

                // WMI errors in this pass are caught below, keeping the serial ports already
                // found.
                using var usbHubs = new System.Management.ManagementClass("Win32_USBHub");
                using var hubInstances = usbHubs.GetInstances();

                // Keep track of detected devices to avoid duplicates
                var detectedDevices = new Dictionary<string, string>();

                foreach (System.Management.ManagementBaseObject hub in hubInstances)
                {
                    var deviceID = hub.GetPropertyValue("DeviceID") as string;
                    if (!string.IsNullOrEmpty(deviceID))
                    {
                        foreach (var device in supportedDevices)
                        {
                            // In the verbatim string each \\ is a regex escape for one literal
                            // backslash, so the pattern matches USB\VID_2E8A&PID_10E0\ followed by
                            // an instance part and captures that part as the serial number. X4
                            // gives upper-case hex, and IgnoreCase also accepts lower case.
                            var pattern = $@"USB\\VID_{device.Vid:X4}&PID_{device.Pid:X4}\\(.+)";
                            var match = System.Text.RegularExpressions.Regex.Match(deviceID, pattern,
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                            if (match.Success)
                            {
                                var serialNumber = match.Groups[1].Value;
                                var vidPid = $"{device.Vid:X4}_{device.Pid:X4}";

                                // Only add if this VID/PID combination hasn't been detected before
                                if (!detectedDevices.ContainsKey(vidPid))
                                {
                                    detectedDevices[vidPid] = serialNumber;

                                    // Try to identify the board from serial number
                                    var boardName = GetBoardNameFromSerial(serialNumber);

                                    if (boardName != "Unknown" && boardName != "Unknown Board")
                                    {
                                        // Create a unique identifier for this LibUSB device
                                        var libusbId = $"LibUSB:{device.Vid:X4}:{device.Pid:X4}:{boardName}";
                                        names.Add(libusbId);

                                        // Add simple display name
                                        deviceNames.Add(boardName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If LibUSB detection fails, continue with only serial ports
                Console.WriteLine($"LibUSB device detection error: {ex}");
            }

            // Fallback for XInput
            if (names.Count == 0 && XInputConnected())
            {
                // XInput is offered only as a last resort, when neither earlier pass found a
                // device and a controller sits in slot one; authentication is not checked here.
                names.Add("XInput");
                if (Util.IsJp())
                {
                    deviceNames.Add("XInputコントローラー");
                }
                else
                {
                    deviceNames.Add("XInput Controller");
                }
            }

            // The label array is published only after all three passes, so GetDeviceNames keeps
            // returning the previous labels while this method runs.
            _deviceNames = deviceNames.ToArray();

            return names.ToArray();
        }
    }
}
