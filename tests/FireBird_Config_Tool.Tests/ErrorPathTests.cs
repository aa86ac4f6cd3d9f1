using System.Threading;
using Xunit;

namespace FireBird_Config_Tool.Tests
{
    public class ErrorPathTests : StandInTest
    {
        [Fact]
        public void ReplyThatNeverComesGivesNull()
        {
            Dev.Silent = true;

            Assert.Null(ConnectionInterface.GetData(FireBirdOption.Platform));
            Assert.Null(ConnectionInterface.GetData(FireBirdOption.KeyMapsSetter, 0, 6));
            Assert.Null(ConnectionInterface.GetDataUInt32(FireBirdOption.LedColors));
            Assert.Null(ConnectionInterface.GetDataFloat(FireBirdOption.LsAngleCorrections));
            Assert.Null(ConnectionInterface.TryGetFirmwareVersionLegacyFirst(200));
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

            Thread.Sleep(100);
            Assert.Empty(Dev.Received);
        }
    }
}
