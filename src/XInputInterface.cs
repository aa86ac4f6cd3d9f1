/*
 * Talks to a FireBird controller over XInput: bytes go out encoded in the two rumble motor speeds,
 * and reply bytes come back in the low bytes of the thumb-stick axes. A command frame is length,
 * command index, payload and an 8-bit sum, sent one byte per 8 ms busy-wait and followed by a
 * marker byte. Replies are gathered by polling with a three-second limit and checked with the same
 * sum. Device presence is checked separately through SetupAPI by matching the XInput port tag in
 * device instance IDs and "FireBird" in the device description. All traffic uses the controller in
 * user slot one, and GetData and SetData do nothing until the authenticated flag is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using SharpDX.XInput;

namespace FireBird_Config_Tool
{
    public static class XInputInterface
    {
        /// <summary>
        /// Created once in the static constructor for UserIndex.One; every read and write below
        /// goes through this instance.
        /// </summary>
        private static Controller controller;
        private static readonly object syncObj = new object();
        /// <summary>
        /// MAGIC_PC fills the high byte of the left motor speed for every sent byte and is also
        /// sent as a trailing byte; a reply byte counts only while the low byte of the left stick X
        /// equals MAGIC_CONTROLLER.
        /// </summary>
        private const byte MAGIC_PC = 0xAA;
        private const byte MAGIC_CONTROLLER = 0x55;
        private static bool authenticated = false;
        /// <summary>
        /// Shared by every Wait8ms call and restarted each time.
        /// </summary>
        private static Stopwatch timer = Stopwatch.StartNew();

        // SetupAPI 定数
        private const int DIGCF_PRESENT = 0x00000002;
        private const int DIGCF_ALLCLASSES = 0x00000004;

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(IntPtr ClassGuid, [MarshalAs(UnmanagedType.LPTStr)] string Enumerator, IntPtr hwndParent, int Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, StringBuilder DeviceInstanceId, int DeviceInstanceIdSize, out int RequiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, int Property, out int PropertyRegDataType, StringBuilder PropertyBuffer, int PropertyBufferSize, out int RequiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// Sequential layout so the struct matches the native one; cbSize must be set from
        /// Marshal.SizeOf before enumeration starts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// One shared struct is changed and sent for every byte, so both motor fields always hold
        /// the most recent values.
        /// </summary>
        private static Vibration vibration = new Vibration { LeftMotorSpeed = 0, RightMotorSpeed = 0 };

        static XInputInterface()
        {
            controller = new Controller(UserIndex.One);
        }

        // 個別 XInput ポートに対して FireBird 存在確認を行うメソッド
        public static bool IsFireBirdConnected(int xinputPort)
        {
            // XInput has four ports, 0 to 3; anything else is reported as not connected.
            if (xinputPort < 0 || xinputPort > 3)
                return false;

            // Example: port 2 gives "IG_02", the substring looked for in device instance IDs.
            string subIdPattern = $"IG_0{xinputPort}";

            IntPtr deviceInfoSet = SetupDiGetClassDevs(IntPtr.Zero, null, IntPtr.Zero, DIGCF_PRESENT | DIGCF_ALLCLASSES);
            // SetupAPI reports failure as zero or as the invalid handle value -1.
            if (deviceInfoSet == IntPtr.Zero || deviceInfoSet.ToInt64() == -1)
                return false;

            try
            {
                SP_DEVINFO_DATA devInfoData = new SP_DEVINFO_DATA();
                devInfoData.cbSize = Marshal.SizeOf(devInfoData);
                uint index = 0;

                // The loop ends when enumeration returns false after the last device.
                while (SetupDiEnumDeviceInfo(deviceInfoSet, index, ref devInfoData))
                {
                    StringBuilder instanceId = new StringBuilder(256);
                    int reqSize;

                    // Capacity 256; an ID that needs more space makes the call fail and that
                    // device is skipped.
                    if (SetupDiGetDeviceInstanceId(deviceInfoSet, ref devInfoData, instanceId, instanceId.Capacity, out reqSize))
                    {
                        string instanceIdStr = instanceId.ToString();

                        if (instanceIdStr.Contains(subIdPattern))
                        {
                            StringBuilder deviceDesc = new StringBuilder(256);
                            int propertyRegDataType;
                            int regReqSize;
                            const int SPDRP_DEVICEDESC = 0x00000000;

                            // A device matches only if its description contains "FireBird" and its
                            // instance ID has the port tag.
                            if (SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref devInfoData, SPDRP_DEVICEDESC, out propertyRegDataType, deviceDesc, deviceDesc.Capacity, out regReqSize))
                            {
                                string nameStr = deviceDesc.ToString();
                                if (nameStr.Contains("FireBird"))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    index++;
                }
            }
            finally
            {
                // The device list is freed in finally, so it is also freed on the early return
                // true.
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }

            return false;
        }

        public static bool Connected()
        {
            return controller.IsConnected;
        }

        public static bool IsAuthenticated()
        {
            return authenticated;
        }

        public static uint GetThumbLx()
        {
            // Adding 32768 maps the signed axis range -32768..32767 onto 0..65535. Example: -1
            // becomes 65535. It only flips the top bit, so the low byte matches the raw axis. Each
            // getter polls the controller on its own.
            return (uint)(controller.GetState().Gamepad.LeftThumbX + 32768);
        }
        public static uint GetThumbLy()
        {
            return (uint)(controller.GetState().Gamepad.LeftThumbY + 32768);
        }
        public static uint GetThumbRx()
        {
            return (uint)(controller.GetState().Gamepad.RightThumbX + 32768);
        }
        public static uint GetThumbRy()
        {
            return (uint)(controller.GetState().Gamepad.RightThumbY + 32768);
        }

        public static async Task<bool> AuthenticateAsync()
        {
            // Presence is checked on port 1 before anything is sent.
            if (!IsFireBirdConnected(1))
                return false;

            // Cleared before the handshake, so GetData and SetData refuse to run while it is in
            // progress.
            authenticated = false;

            try
            {
                // Polls once, then sends the two fixed motor pairs of the handshake.
                controller.GetState();
                SendInitByte1();
                SendInitByte2();
                return false;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }

        public static byte[] GetData(FireBirdOption index)
        {
            if (!authenticated)
                return null;

            // Read requests always use command index 0x00, with the option's low byte as the
            // payload; an option value of 0x134 sends 0x34.
            SendCommand(0x00, new byte[] { (byte)((int)index & 0xff) });
            return ReceiveCommand();
        }

        public static byte[] GetData(FireBirdOption index, int keyMapSelector)
        {
            if (!authenticated)
                return null;

            // Each selector is cut to its low byte, like the option.
            SendCommand(0x00, new byte[] { (byte)((int)index & 0xff), (byte)(keyMapSelector & 0xff) });
            return ReceiveCommand();
        }

        public static byte[] GetData(FireBirdOption index, int keyMapSelector, int hostSelector)
        {
            if (!authenticated)
                return null;

            // Three payload bytes; the reply is read with the same framing as the shorter forms.
            SendCommand(0x00, new byte[] { (byte)((int)index & 0xff), (byte)(keyMapSelector & 0xff), (byte)(hostSelector & 0xff) });
            return ReceiveCommand();
        }

        public static void SetData(FireBirdOption index, byte[] data)
        {
            if (!authenticated)
                return;

            // Writes use the option value itself as the command index and read no reply.
            SendCommand((byte)index, data);
        }

        public static UInt32[] GetDataUInt32(FireBirdOption index)
        {
            // Reply bytes are grouped four at a time in machine byte order; the reply length must
            // be a multiple of 4, or BitConverter throws on the last partial group.
            byte[] su8array = GetData(index);
            if (su8array == null)
                return null;

            var u32array = new List<UInt32>();
            for (int j = 0; j < su8array.Length; j += 4)
            {
                u32array.Add(BitConverter.ToUInt32(su8array, j));
            }
            return u32array.ToArray();
        }

        public static float[] GetDataFloat(FireBirdOption index)
        {
            // Same grouping as GetDataUInt32, read as 32-bit floats.
            byte[] su8array = GetData(index);
            if (su8array == null)
                return null;

            var fl32array = new List<float>();
            for (int j = 0; j < su8array.Length; j += 4)
            {
                fl32array.Add(BitConverter.ToSingle(su8array, j));
            }
            return fl32array.ToArray();
        }

        private static void SendCommand(byte index, byte[] payload)
        {
            var data = new List<byte>();
            // The length counts the index plus the payload, so the payload must stay under 255
            // bytes to fit in one byte.
            data.Add((byte)(payload.Length + 1));
            data.Add(index);
            data.AddRange(payload);

            // The sum wraps modulo 256. Example: payload [0x05] gives 02 00 05 and sum 07, so 02
            // 00 05 07 is sent, then MAGIC_PC.
            byte sum = 0;
            foreach (byte element in data)
            {
                sum += element;
            }
            data.Add(sum);

            foreach (byte element in data)
            {
                SendByte(element);
            }
            // Closes the frame; it is not covered by the sum.
            SendByte(MAGIC_PC);
        }

        private static void SendByte(byte data)
        {
            // Each sent byte sits in the high byte of the right motor speed, with a zero low byte,
            // while the left motor carries MAGIC_PC in its high byte.
            vibration.LeftMotorSpeed = MAGIC_PC << 8;
            vibration.RightMotorSpeed = (ushort)(data << 8);
            controller.SetVibration(vibration);
            // Keeps consecutive vibration values at least 8 ms apart.
            Wait8ms();
        }
        private static void SendInitByte1()
        {
            // Fixed motor pair, followed by the usual 8 ms wait.
            vibration.LeftMotorSpeed = 195 << 8;
            vibration.RightMotorSpeed = 212 << 8;
            controller.SetVibration(vibration);
            Wait8ms();
        }
        private static void SendInitByte2()
        {
            // The second pair is sent with no wait afterwards.
            vibration.LeftMotorSpeed = 161 << 8;
            vibration.RightMotorSpeed = 178 << 8;
            controller.SetVibration(vibration);
        }

        private static void Wait8ms()
        {
            // Busy-waits on the shared stopwatch, keeping the calling thread spinning instead of
            // sleeping.
            timer.Restart();
            while (timer.ElapsedMilliseconds < 8)
            { }
        }

        private static byte[] ReceiveCommand()
        {
            var data = new List<byte>();
            var stopwatch = Stopwatch.StartNew();
            bool waitingSecondByte = false;
            // Gives up after three seconds and returns null if no complete, valid frame has come.
            while (stopwatch.ElapsedMilliseconds < 3000)
            {
                controller.GetState();
                // Only the low bytes matter: left X carries the marker and right X carries the
                // data byte.
                Byte inputDataMagic = (Byte)(GetThumbLx() & 0xFF);
                Byte inputDataLen = (Byte)(GetThumbRx() & 0xFF);
                // The first marked byte is the body length; a zero length is ignored and polling
                // goes on.
                if (inputDataMagic == MAGIC_CONTROLLER && waitingSecondByte == false)
                {
                    if (inputDataLen > 0)
                    {
                        data.Add(inputDataLen);
                        waitingSecondByte = true;
                        // Short pause after taking the length byte before the next poll.
                        System.Threading.Thread.Sleep(4);
                    }
                    continue;
                }
                if (inputDataMagic == MAGIC_CONTROLLER && waitingSecondByte)
                {
                    // Each further byte is taken 8 ms after the marker is seen; if the marker is
                    // gone by then, the whole reply is dropped.
                    Wait8ms();
                    controller.GetState();
                    Byte inputDataMagic2 = (Byte)(GetThumbLx() & 0xFF);
                    Byte inputDataLen2 = (Byte)(GetThumbRx() & 0xFF);
                    if (inputDataMagic2 != MAGIC_CONTROLLER)
                    {
                        return null;
                    }
                    data.Add(inputDataLen2);
                    // Complete when it holds the length byte, data[0] body bytes and the checksum.
                    // Example: length 4 needs 6 bytes.
                    if (data.Count >= data[0] + 2)
                    {
                        // The sum covers the length and body bytes, wrapping at 256, the same as
                        // SendCommand.
                        Byte check = 0;
                        for (int i = 0; i < data.Count - 1; i++)
                        {
                            check += data[i];
                        }
                        if (check != data[data.Count - 1])
                        {
                            return null;
                        }
                        // Returns the body only, without the length and checksum bytes.
                        return data.GetRange(1, data[0]).ToArray();
                    }
                }
            }
            // A timeout also returns null, so callers cannot tell it apart from a bad checksum or
            // a lost marker.
            return null;
        }
    }
}
