using System;
using ControllerStandIn;
using FireBird_Config_Tool;
using Xunit;

// ConnectionInterface is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FireBird_Config_Tool.Tests
{
    // Opens ConnectionInterface (CDC) on a fresh controller stand-in for each test.
    public abstract class StandInTest : IDisposable
    {
        protected readonly DeviceStandIn Dev = new DeviceStandIn();
        protected readonly FireBirdConfigs Cfg = new FireBirdConfigs { firmware_version = 0x0221 };

        protected StandInTest()
        {
            ConnectionInterface.ConnectionMethod = ConnectionMethod.CDC;
            ConnectionInterface.Open(Dev.SlavePath);
            Assert.True(ConnectionInterface.Connected());
        }

        // Waits until the stand-in has taken frames in all, then gives what it stored for option.
        protected byte[] StoredAfter(int frames, int option, int map = -1, int host = -1)
        {
            Assert.True(Dev.WaitForFrames(frames), $"stand-in got {Dev.Received.Count} of {frames} frames");
            return Dev.Stored(option, map, host);
        }

        protected static byte[] Bytes(params uint[] values)
        {
            var b = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, b, 0, b.Length);
            return b;
        }

        protected static byte[] Bytes(params float[] values)
        {
            var b = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, b, 0, b.Length);
            return b;
        }

        public void Dispose()
        {
            ConnectionInterface.Close();
            Dev.Dispose();
        }
    }
}
