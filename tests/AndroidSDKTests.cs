/*
 * Checks that AndroidSDK passes each of its calls to the activity object held by EngineHost, under
 * the Java method names and in call order, and returns the answers set on that object. Calls()
 * turns the activity's recorded calls into one string, so a single assertion checks names,
 * arguments and order together. The second test also checks the net-type callback and the
 * network-settings call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins;
using UnityEngine;
using Xunit;

public class AndroidSDKTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so GameScene.Reset runs before every test.
    /// </summary>
    public AndroidSDKTests()
    {
        GameScene.Reset();
    }

    static string Calls()
    {
        // A byte array argument is written as "bytes" plus its length, so PlayVoice(new byte[3],
        // "v") shows up as Play(bytes3,v).
        return string.Join(";", EngineHost.Activity.Calls.Select(c => c.Key + "(" + string.Join(",", c.Value.Select(a => a is byte[] b ? "bytes" + b.Length : a)) + ")"));
    }

    [Fact]
    public void EveryCallReachesTheActivityAndReturnsItsAnswer()
    {
        EngineHost.Activity.Answers["getDeviceDetail"] = "phone";
        EngineHost.Activity.Answers["DeleteApk"] = 1;
        EngineHost.Activity.Answers["IsExistApk"] = 2;
        // A Func answer is run on the call's arguments: "u/apk" has 5 characters, which is why
        // GetApkSize returns 5 below.
        EngineHost.Activity.Answers["GetApkSize"] = (Func<object[], object>)(args => ((string)args[0]).Length);
        AndroidSDK sdk = new AndroidSDK();

        Assert.Equal("phone", sdk.GetDeviceDetail());
        Assert.Equal(1, sdk.DeleteApk("a.apk"));
        Assert.Equal(2, sdk.IsExistApk("b.apk"));
        Assert.Equal(5, sdk.GetApkSize("u/apk"));
        sdk.Restart();
        sdk.DownLoadGame("u", "save");
        sdk.StopDownLoadGame();
        sdk.InstallApk("save");
        sdk.CreateSpeech();
        sdk.StartSpeech("p");
        sdk.CancelSpeech();
        sdk.StopSpeech();
        sdk.PlayVoice(new byte[3], "v");
        sdk.StopVoice();
        // The names show which Java method each wrapper calls; some differ from the C# names, e.g.
        // CreateSpeech sends InitSpeech, StopVoice sends StopMusic and Restart sends restart.
        Assert.Equal("getDeviceDetail();DeleteApk(a.apk);IsExistApk(b.apk);GetApkSize(u/apk);restart();DownLoadGame(u,save);"
            + "StopDownLoadGame();InstallApk(save);InitSpeech();StartSpeech(p);CancelSpeech();StopSpeech();Play(bytes3,v);StopMusic()", Calls());
    }

    [Fact]
    public void NetTypeCallbackAndNetworkSettings()
    {
        AndroidSDK sdk = new AndroidSDK();
        string netType = null;
        // GetNetType only stores the callback and sends GetNetType() to the activity; the answer
        // reaches the callback later, when SetNetType is called with "wifi".
        sdk.GetNetType(t => netType = t);
        sdk.SetNetType("wifi");
        Assert.Equal("wifi", netType);

        // The first call comes before any NoNetWorkView exists and the second comes after one is
        // made; both still reach the activity, as the final string shows.
        sdk.OpenNetWorkSetting();
        NoNetWorkView view = NoNetWorkViewTests.MakeView();
        sdk.OpenNetWorkSetting();
        Assert.True(view.StartCheckNetWork);
        Assert.Equal("GetNetType();openNetWorkSetting();openNetWorkSetting()", Calls());
    }
}
