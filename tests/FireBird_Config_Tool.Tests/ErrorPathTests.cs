/*
 * Checks that a silent device, a closed connection and a port that cannot be opened all end in
 * null reads and no writes, with no hang or exception. Every shape of read is tried: plain, with
 * selectors, as uint32 and float arrays, and the firmware probe.
 */
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FireBird_Config_Tool.Tests
{
    public class ErrorPathTests : StandInTest
    {
        [Fact]
        public void ReplyThatNeverComesGivesNull()
        {
            // With Silent set the device never answers, so each read has to stop waiting and
            // return null.
            Dev.Silent = true;

            Assert.Null(ConnectionInterface.GetData(FireBirdOption.Platform));
            Assert.Null(ConnectionInterface.GetData(FireBirdOption.KeyMapsSetter, 0, 6));
            Assert.Null(ConnectionInterface.GetDataUInt32(FireBirdOption.LedColors));
            Assert.Null(ConnectionInterface.GetDataFloat(FireBirdOption.LsAngleCorrections));
            Assert.Null(ConnectionInterface.TryGetFirmwareVersionLegacyFirst(200));
        }

        // SerialInterface, the older CDC class, on the same silent device: its read times out.
        [Fact]
        public async Task SerialInterfaceReplyThatNeverComesGivesNull()
        {
            // ConnectionInterface is closed first, so that SerialInterface opens the device's port
            // path on its own.
            ConnectionInterface.Close();
            Dev.Silent = true;
            SerialInterface.Open(Dev.SlavePath);
            var read = Task.Run(() => SerialInterface.GetData(FireBirdOption.Platform));

            // The 5-second delay bounds the test: if the read never returned, WhenAny would yield
            // the delay task and the assert would fail.
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
            Assert.Null(await read);
            SerialInterface.Close();
        }

        [Fact]
        public void ClosedOrUnopenablePortSendsNothing()
        {
            ConnectionInterface.Close();
            Assert.False(ConnectionInterface.Connected());

            Cfg.UpdateUsbMode();
            Cfg.UpdateLedColors();
            Cfg.UpdateKeyMapsV2(0, 0, 0);
            Cfg.ResetConfigs();
            Assert.Null(ConnectionInterface.GetData(FireBirdOption.Platform));
            Assert.Null(ConnectionInterface.GetDataFloat(FireBirdOption.LsAngleCorrections));
            Assert.Null(ConnectionInterface.TryGetFirmwareVersionLegacyFirst(200));

            ConnectionInterface.Open("/dev/no-such-port");
            Assert.False(ConnectionInterface.Connected());

            // The pause gives any stray frame time to reach the device before the empty check.
            Thread.Sleep(100);
            Assert.Empty(Dev.Received);
        }
    }
}
