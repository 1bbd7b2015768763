using System;
using System.IO;
using BepInEx;
using SBGItems;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void AwakeVerifiesPatchesAndStartsTheRunner()
    {
        var dir = Path.Combine(Path.GetTempPath(), "sbgitems-start-" + Guid.NewGuid().ToString("N"));
        BaseUnityPlugin.Load(dir, typeof(Plugin).Assembly.Location);
        var log = new StringWriter();
        var was = Console.Out;
        Console.SetOut(log);
        try { new GameObject("BepInEx").AddComponent<Plugin>(); Engine.Frame(); }
        finally { Console.SetOut(was); }
        var text = log.ToString();
        Assert.False(Rt.Dead, text);
        Assert.Contains("game members verified", text);
        Assert.Contains("SBGItems ready", text);
        Assert.NotNull(GameObject.Find("SBGItems.Runner"));
        Assert.True(File.Exists(Path.Combine(dir, "galverel.sbgitems.cfg")));
    }
}
