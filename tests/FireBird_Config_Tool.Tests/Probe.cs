using System;
using FireBird_Config_Tool;
using FireBird_Config_Tool.Models;
using ControllerStandIn;
using Xunit;
using Xunit.Abstractions;

public class Probe
{
    private readonly ITestOutputHelper o;
    public Probe(ITestOutputHelper o) { this.o = o; }
    [Fact] public void GlobalVarFlag() { GlobalVar.EnabledConfigUpdate = true; }
    [Fact] public void UtilAngle() { Assert.Equal(0.0, Util.CalcAngle(0, 100)); }
    [Fact] public void Reload()
    {
        using var dev = new DeviceStandIn();
        ConnectionInterface.ConnectionMethod = ConnectionMethod.CDC;
        ConnectionInterface.Open(dev.SlavePath);
        var c = new FireBirdConfigs();
        c.Reload(0xfe);
        o.WriteLine(c.firmware_version.ToString());
        ConnectionInterface.Close();
        Assert.Equal(0x221u, c.firmware_version);
    }
    [Fact] public void Write()
    {
        using var dev = new DeviceStandIn();
        ConnectionInterface.ConnectionMethod = ConnectionMethod.CDC;
        ConnectionInterface.Open(dev.SlavePath);
        var c = new FireBirdConfigs();
        c.usb_mode = 3; c.UpdateUsbMode();
        Assert.True(dev.WaitForFrames(1));
        ConnectionInterface.Close();
        Assert.Equal(new byte[]{3}, dev.Stored(1));
    }
}
