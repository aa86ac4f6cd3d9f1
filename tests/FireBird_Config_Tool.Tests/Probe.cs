using System;
using System.Runtime.CompilerServices;
using FireBird_Config_Tool;
using FireBird_Config_Tool.Models;
using Xunit;

public class Probe
{
    [Fact] public void MainNullCheck() { Assert.True(GlobalVar.Main == null); }
    static bool Inner() => GlobalVar.Main?.MWVM?.IsBrowserToolOnly ?? false;
    [Fact] public void GuardedCall() { bool r = false; try { if (GlobalVar.Main != null && Inner()) r = true; } catch { r = true; } Assert.False(r); }
}
