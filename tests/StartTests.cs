/*
 * Starts the plug-in once through World, then checks the log it captured and the scene for applied
 * patches, the runner object, an open gate and the written config file.
 */
using System.IO;
using SBGItems;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void AwakeVerifiesPatchesAndStartsTheRunner()
    {
        World.Start();
        var text = World.Log.ToString();
        Assert.False(Rt.Dead, text);
        Assert.Contains("59 patches applied, 321 game members verified", text);
        Assert.Contains("SBGItems ready", text);
        Assert.NotNull(GameObject.Find("SBGItems.Runner"));
        Assert.True(Rt.GateOn);
        Assert.True(File.Exists(Path.Combine(World.Dir, "galverel.sbgitems.cfg")));
    }
}
