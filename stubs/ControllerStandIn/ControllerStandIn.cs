// Test stand-in for a FireBird controller board on its USB CDC serial port (the device side of
// ConnectionInterface's CDC framing). It makes a pseudo-terminal pair; the program opens SlavePath
// with ConnectionInterface.Open (ConnectionMethod.CDC) while a background thread here reads the
// master side. Frames are [L][bytes...], L = count of bytes after it:
//   read   [02][00][opt], [03][00][opt][map], [04][00][opt][map][host] -> reply [n][n payload bytes]
//   write  [L][opt][payload]; key maps [05][33][map][host][key][v] and [04][41][map][key][v]
// Writes get no reply. Run the host with LD_PRELOAD=libptyshim.so (stubs/ptyshim) so that
// SerialPort can raise DTR/RTS on the pty.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ControllerStandIn
{
    public sealed class DeviceStandIn : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, nint len);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buf, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buf, nint count);
        [DllImport("libc")] private static extern int close(int fd);

        private readonly int master;
        private readonly Thread thread;
        private readonly object sync = new object();
        // Settings by (option code, key-map selector, host selector); -1 where a frame has none.
        private readonly Dictionary<(int, int, int), byte[]> stored = new Dictionary<(int, int, int), byte[]>();
        private readonly List<byte[]> received = new List<byte[]>();
        private volatile bool silent;
        private volatile bool disposed;

        // firmwareVersion is answered to option 0x00; 0x0221 opens every current code path.
        public DeviceStandIn(uint firmwareVersion = 0x0221)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0)
                throw new InvalidOperationException($"posix_openpt failed: errno {Marshal.GetLastWin32Error()}");
            var name = new byte[128];
            var termios = new byte[256]; // larger than struct termios
            if (grantpt(master) != 0 || unlockpt(master) != 0 || ptsname_r(master, name, name.Length) != 0
                || tcgetattr(master, termios) != 0)
            {
                var errno = Marshal.GetLastWin32Error();
                close(master);
                throw new InvalidOperationException($"pseudo-terminal setup failed: errno {errno}");
            }
            // Raw line discipline: no echo of replies, no newline translation.
            cfmakeraw(termios);
            tcsetattr(master, TCSANOW, termios);
            SlavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            stored[(0x00, -1, -1)] = BitConverter.GetBytes(firmwareVersion);
            // StickValue at rest: outputs LX,LY,RX,RY centred at 0x8000, hall values at 0x800.
            stored[(0xEC, -1, -1)] = new byte[] { 0, 0x80, 0, 0x80, 0, 0x80, 0, 0x80, 0, 8, 0, 8, 0, 8, 0, 8 };

            thread = new Thread(Run) { IsBackground = true, Name = "DeviceStandIn" };
            thread.Start();
        }

        // Path of the pty slave, e.g. /dev/pts/3, to pass to ConnectionInterface.Open.
        public string SlavePath { get; }

        // When true, reads are recorded but never answered; writes are still kept.
        public bool Silent
        {
            get => silent;
            set => silent = value;
        }

        // Every non-empty frame received so far, each with its length byte, oldest first.
        public IReadOnlyList<byte[]> Received
        {
            get { lock (sync) return received.ToArray(); }
        }

        // Current value of an option (low byte of a FireBirdOption is enough); map/host select a
        // key map for 0x33 (map, host) and 0x41 (map).
        public byte[] Stored(int option, int map = -1, int host = -1)
        {
            lock (sync)
                return (byte[])Get((option & 0xFF, map, host)).Clone();
        }

        // Presets a value as if the device held it (e.g. platform 0xFA, live data 0xEF).
        public void Set(int option, byte[] value, int map = -1, int host = -1)
        {
            lock (sync)
                stored[(option & 0xFF, map, host)] = (byte[])value.Clone();
        }

        // Waits until at least count frames have been received; a write has no reply to wait for.
        public bool WaitForFrames(int count, int timeoutMs = 1000)
        {
            var deadline = Environment.TickCount64 + timeoutMs;
            lock (sync)
            {
                while (received.Count < count)
                {
                    var left = deadline - Environment.TickCount64;
                    if (left <= 0 || !Monitor.Wait(sync, (int)left))
                        return received.Count >= count;
                }
                return true;
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            thread.Join();
            close(master);
        }

        // Plain defaults: zeros, in the lengths the program reads (FireBirdConfigs.Reload and the
        // live-data reads).
        private static int DefaultLength(int option) => option switch
        {
            0x00 or 0x4D or 0x4E or (>= 0x74 and <= 0x77) or 0xF3 or 0xF5 or 0xF6 => 4,
            (>= 0x1D and <= 0x20) or 0x4F => 3,
            0x06 or 0x07 or 0x33 or 0x41 => 32,
            0x15 or 0x40 => 144,
            0x24 or 0x25 or 0x47 or 0x48 or 0x49 or 0x4A or 0x7E or 0xEC => 16,
            0x34 => 7,
            0x3B or 0x58 or 0x7F => 24,
            0x3D or 0x4B or 0x4C or 0x50 or 0x51 => 8,
            0xEF => 14,
            0xF0 or 0xF1 => 26,
            0xF2 or 0xF4 => 128,
            0xF8 => 6,
            _ => 1,
        };

        private byte[] Get((int, int, int) key)
        {
            return stored.TryGetValue(key, out var value) ? value : new byte[DefaultLength(key.Item1)];
        }

        private void Run()
        {
            var buf = new byte[4096];
            var pending = new List<byte>();
            var pfd = new PollFd { fd = master, events = POLLIN };
            while (!disposed)
            {
                pfd.revents = 0;
                if (poll(ref pfd, 1, 50) <= 0)
                    continue;
                var n = (pfd.revents & POLLIN) != 0 ? (int)read(master, buf, buf.Length) : 0;
                if (n <= 0)
                {
                    // No host has the slave open (hang-up): drop any partial frame and wait.
                    pending.Clear();
                    Thread.Sleep(10);
                    continue;
                }
                for (int i = 0; i < n; i++)
                    pending.Add(buf[i]);
                while (pending.Count > 0 && pending.Count >= pending[0] + 1)
                {
                    var frame = pending.GetRange(0, pending[0] + 1).ToArray();
                    pending.RemoveRange(0, frame.Length);
                    if (frame.Length > 1) // L == 0 is an empty frame and is ignored
                        Handle(frame);
                }
            }
        }

        private void Handle(byte[] frame)
        {
            byte[] reply = null;
            lock (sync)
            {
                received.Add(frame);
                Monitor.PulseAll(sync);
                if (frame[1] == 0x00 && frame.Length >= 3)
                {
                    if (silent)
                        return;
                    var value = Get((frame[2], frame.Length > 3 ? frame[3] : -1, frame.Length > 4 ? frame[4] : -1));
                    reply = new byte[value.Length + 1];
                    reply[0] = (byte)value.Length;
                    value.CopyTo(reply, 1);
                }
                else if (frame[1] == 0x33 && frame.Length == 6)
                    Poke((0x33, frame[2], frame[3]), frame[4], frame[5]);
                else if (frame[1] == 0x41 && frame.Length == 5)
                    Poke((0x41, frame[2], -1), frame[3], frame[4]);
                else
                    stored[(frame[1], -1, -1)] = frame[2..];
            }
            if (reply != null)
                WriteAll(reply);
        }

        // One key of a key map: the map keeps its other bytes.
        private void Poke((int, int, int) key, int index, byte value)
        {
            var map = (byte[])Get(key).Clone();
            if (index >= map.Length)
                Array.Resize(ref map, index + 1);
            map[index] = value;
            stored[key] = map;
        }

        private void WriteAll(byte[] data)
        {
            for (int done = 0; done < data.Length;)
            {
                var part = data[done..];
                var n = (int)write(master, part, part.Length);
                if (n <= 0)
                    return; // pty gone
                done += n;
            }
        }
    }
}
