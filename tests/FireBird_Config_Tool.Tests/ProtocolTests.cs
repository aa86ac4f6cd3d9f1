/*
 * Pins the bytes that ConnectionInterface puts on the wire. A write is a length byte, then the
 * option, then the payload, and the length counts the option plus the payload. A read request puts
 * 0x00 before the option and any selectors, and the reply comes back as the bare payload.
 * Multi-byte values are little-endian in both directions.
 */
using System;
using Xunit;

namespace FireBird_Config_Tool.Tests
{
    // ConnectionInterface's CDC framing and its reads with selectors and typed payloads.
    public class ProtocolTests : StandInTest
    {
        [Fact]
        public void WriteFramesAreLengthOptionPayload()
        {
            Cfg.usb_mode = 3;
            Cfg.UpdateUsbMode();                      // byte
            Cfg.lRcFilter = -3;
            Cfg.UpdateLsRcFilter();                   // uint
            Cfg.l_snapbackfix_angle_range = 1f;
            Cfg.UpdateLsSnapBackFixAngleRange();      // float
            Cfg.l_deadzone = new uint[] { 100, 200, 300, 400 };
            Cfg.UpdateLsDeadZone();                   // uint[]
            Cfg.button_remap2[2][6][4] = 9;
            Cfg.UpdateKeyMapsV2(2, 6, 4);             // key map with host
            Cfg.button_remap2[2][5][4] = 9;
            Cfg.UpdateKeyMapsV2(2, 5, 4);             // key map without host
            Cfg.SoftwareReset();                      // bare command

            // The lengths trace as follows: byte 1+1=2, uint and float 1+4=5, four uints
            // 1+16=0x11, key map with host option+set+host+button+value=5, without host 4, bare
            // command 1.
            Assert.True(Dev.WaitForFrames(7));
            Assert.Equal(new[]
            {
                new byte[] { 0x02, 0x01, 0x03 },
                new byte[] { 0x05, 0x4D, 0xFD, 0xFF, 0xFF, 0xFF },
                new byte[] { 0x05, 0x0B, 0x00, 0x00, 0x80, 0x3F },
                new byte[] { 0x11, 0x49, 0x64, 0, 0, 0, 0xC8, 0, 0, 0, 0x2C, 0x01, 0, 0, 0x90, 0x01, 0, 0 },
                new byte[] { 0x05, 0x33, 0x02, 0x06, 0x04, 0x09 },
                new byte[] { 0x04, 0x41, 0x02, 0x04, 0x09 },
                new byte[] { 0x01, 0xFD },
            }, Dev.Received);
        }

        [Fact]
        public void ReadsWithSelectorsFrameRequestAndStripLength()
        {
            var mac = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var map5 = new byte[32];
            map5[0] = 0x0A;
            var map6 = new byte[32];
            map6[31] = 0x1F;
            Dev.Set(0xF8, mac);
            // The replies are registered under the same option and selectors that the reads below
            // pass.
            Dev.Set(0x41, map5, 2);
            Dev.Set(0x33, map6, 2, 6);

            Assert.Equal(mac, ConnectionInterface.GetData(FireBirdOption.MacAddress));
            Assert.Equal(map5, ConnectionInterface.GetData(FireBirdOption.KeyMapsSetter2, 2));
            Assert.Equal(map6, ConnectionInterface.GetData(FireBirdOption.KeyMapsSetter, 2, 6));
            // Each request's length covers the 0x00 marker, the option and the selectors, giving
            // 2, 3 and 4 here.
            Assert.Equal(new[]
            {
                new byte[] { 0x02, 0x00, 0xF8 },
                new byte[] { 0x03, 0x00, 0x41, 0x02 },
                new byte[] { 0x04, 0x00, 0x33, 0x02, 0x06 },
            }, Dev.Received);
        }

        [Fact]
        public void UInt32AndFloatReadsDecodeLittleEndian()
        {
            var colours = new uint[36];
            // Each entry steps every byte by 1, so colours[0], 0x00112233, travels as 33 22 11 00,
            // and any byte-order mix-up would fail.
            for (int i = 0; i < 36; i++) colours[i] = 0x00112233u + (uint)i * 0x01010101u;
            Dev.Set(0x15, Bytes(colours)); // 144-byte reply
            var angles = new[] { 1.5f, -2f, 0f, 359.25f, 0.125f, -0.5f, 7f, 8f };
            Dev.Set(0x06, Bytes(angles));

            Assert.Equal(colours, ConnectionInterface.GetDataUInt32(FireBirdOption.LedColors));
            Assert.Equal(angles, ConnectionInterface.GetDataFloat(FireBirdOption.LsAngleCorrections));
        }

        [Fact]
        public void FirmwareProbeAsksLegacyFirst()
        {
            Dev.Set(0x00, BitConverter.GetBytes(0x0301u));

            Assert.Equal(0x0301u, ConnectionInterface.TryGetFirmwareVersionLegacyFirst(200));
            // Only the legacy read of option 0x00 is sent, because it is answered.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x00 }, Assert.Single(Dev.Received));
        }
    }
}
