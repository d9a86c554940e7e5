/*
 * Boots the game scene against an UpdateHost to test hot updates end to end. It covers the prompt
 * showing size and network, downloading changed files into the persistent folder and closing the
 * prompt. It also covers retries on failed downloads, the no-network settings flow, and
 * whole-package updates carried out through Android activity calls. Player reads and taps prompt
 * buttons and waits for the login step. EngineHost.Activity records activity calls by method name
 * and returns answers the tests set beforehand.
 */
using System.IO;
using System.Linq;
using Assets.Plugins;
using com.loader;
using UnityEngine;
using Xunit;

public class HotUpdateTests
{
    public HotUpdateTests()
    {
        GameScene.Reset();
    }

    /// <summary>
    /// Maps a relative asset path into the persistent folder, where downloads are stored.
    /// </summary>
    static string Stored(string path)
    {
        return Path.Combine(EngineHost.PersistentDataPath, path);
    }

    /// <summary>
    /// Counts the recorded activity calls made under that method name.
    /// </summary>
    static int Calls(string method)
    {
        return EngineHost.Activity.Calls.Count(c => c.Key == method);
    }

    [Fact]
    public void UpdateDownloadsChangedFilesAndLaterLoadsTakeThem()
    {
        using (new UpdateHost())
        {
            GameScene.Boot();
            Assert.True(Player.WaitForPrompt());
            // The prompt text carries the update size and the network type.
            Assert.Contains("更新大小:0.02MB", Player.Prompt);
            Assert.Contains("当前网络:WIFI", Player.Prompt);

            Player.Tap("panel/Button/btn");
            Assert.True(Player.ReachLogin());

            // The downloaded bundle must match the served copy byte for byte. The unchanged
            // dependenciseui is not fetched at all.
            Assert.Equal(File.ReadAllBytes(Path.Combine(GameScene.Root, "update/OutSideAndroidStreamingAssets/Asset/nonetworkui")), File.ReadAllBytes(Stored("Asset/nonetworkui")));
            Assert.True(File.Exists(Stored("Config/configdata")));
            Assert.False(File.Exists(Stored("Asset/dependenciseui")));
            Assert.Equal("1.0.1", File.ReadAllText(Stored("Config/GameVersion.txt")));
            Assert.Contains("3e5a7b9d1f3c5e7a9b1d3f5c7e9a1b24", File.ReadAllText(Stored("AssetsMD5.xml")));
            // A finished update leaves HotUpdateSize at 0. A nonzero value marks an unfinished
            // one, which with no network forces the settings prompt, as a later test shows.
            Assert.True(PlayerPrefs.HasKey("HotUpdateSize"));
            Assert.Equal(0f, PlayerPrefs.GetFloat("HotUpdateSize", -1));
            Assert.Equal("1.0.1", Player.Label("gameVersion").text);

            // Bundles that were downloaded load from persistentDataPath; untouched ones keep
            // loading from dataPath.
            Assert.Equal(FilePath.persistentDataPath, AssetManager.Instance.loadAssetBundle("Asset/", "nonetworkui").path);
            Assert.Equal(FilePath.dataPath, AssetManager.Instance.tempRecordDic["Asset/dependenciseui"].path);
        }
    }

    [Fact]
    public void ClosingTheUpdatePromptGoesOnWithoutUpdating()
    {
        using (new UpdateHost())
        {
            GameScene.Boot();
            Assert.True(Player.WaitForPrompt());
            Player.Tap("panel/closeBtn");
            Assert.True(Player.ReachLogin());

            Assert.False(File.Exists(Stored("Asset/nonetworkui")));
            Assert.False(File.Exists(Stored("AssetsMD5.xml")));
            Assert.False(File.Exists(Stored("Config/GameVersion.txt")));
            // Closing the prompt writes nothing, so the bundle still loads from dataPath.
            Assert.Equal(FilePath.dataPath, AssetManager.Instance.loadAssetBundle("Asset/", "nonetworkui").path);

            // A bundle stored by an earlier update still loads from persistentDataPath.
            string host = FilePath.targetFilePath;
            // Reset empties the persistent folder and resets targetFilePath, so the host address
            // is saved and restored around it.
            GameScene.Reset();
            FilePath.targetFilePath = host;
            File.WriteAllText(Stored("AssetsMD5.xml"), "<root><asset URL=\"Asset/nonetworkui\" MD5=\"0\" Size=\"0.01\" /></root>");
            GameScene.Boot();
            Assert.True(Player.WaitForPrompt());
            Player.Tap("panel/closeBtn");
            Assert.True(Player.ReachLogin());
            // The path follows the stored AssetsMD5.xml listing; no bundle file was written into
            // the emptied folder.
            Assert.Equal(FilePath.persistentDataPath, AssetManager.Instance.loadAssetBundle("Asset/", "nonetworkui").path);
        }
    }

    [Fact]
    public void FailingDownloadIsRetriedThenPromptsAndRetryRunsTheStepAgain()
    {
        using (UpdateHost host = new UpdateHost())
        {
            string missing = Path.Combine(host.Assets, "Asset/nonetworkui");
            // Hiding the file makes every request for it fail.
            File.Move(missing, missing + ".away");
            GameScene.Boot();
            Assert.True(Player.WaitForPrompt());
            Player.Tap("panel/Button/btn");

            Assert.True(Player.WaitForPrompt());
            // Four requests are the first try and three retries. The error prompt that follows has
            // no close button, only retry and settings buttons.
            Assert.Equal(4, host.Requests("Asset/nonetworkui"));
            Assert.False(Player.Shows("panel/closeBtn"));
            Assert.Equal("重试", Player.ButtonText("panel/Button/choose1"));
            Assert.Equal("设置", Player.ButtonText("panel/Button/choose2"));
            Assert.False(File.Exists(Stored("Asset/nonetworkui")));

            File.Move(missing + ".away", missing);
            // With the file back, retry runs the download step again, and the update completes
            // through to the version file.
            Player.Tap("panel/Button/choose1");
            Assert.True(Player.ReachLogin());
            Assert.True(File.Exists(Stored("Asset/nonetworkui")));
            Assert.Equal("1.0.1", File.ReadAllText(Stored("Config/GameVersion.txt")));
        }
    }

    [Fact]
    public void NoNetworkPromptsSettingsAndFocusBackChecksAgain()
    {
        using (new UpdateHost("1.0.0"))
        {
            // Without a network, the prompt offers network settings and can still be closed.
            EngineHost.Reachability = NetworkReachability.NotReachable;
            GameScene.Boot();
            Assert.True(Player.WaitForPrompt());
            Assert.Equal("网络设置", Player.ButtonText("panel/Button/btn"));
            Assert.True(Player.Shows("panel/closeBtn"));

            Player.Tap("panel/Button/btn");
            Assert.Equal(1, Calls("openNetWorkSetting"));

            // Back without a network: checks at 0 s, 3 s and 6 s, then the view again.
            EngineHost.SendFocus(true);
            // 150 frames is 5 s, still before the third check's view. By 210 frames the prompt is
            // back and no scene has been loaded.
            EngineHost.RunFrames(150);
            Assert.False(Player.PromptShown);
            EngineHost.RunFrames(60);
            Assert.True(Player.PromptShown);
            Assert.Null(Player.Scene);

            Player.Tap("panel/Button/btn");
            // With a network back, the next focus lets the boot go on to login.
            EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            EngineHost.SendFocus(true);
            Assert.True(Player.ReachLogin());
        }
    }

    [Fact]
    public void NoNetworkAfterAnUnfinishedUpdateForcesTheSettingsPrompt()
    {
        // A nonzero HotUpdateSize marks an update left unfinished; offline, the prompt then hides
        // its close button.
        PlayerPrefs.SetFloat("HotUpdateSize", 0.5f);
        EngineHost.Reachability = NetworkReachability.NotReachable;
        GameScene.Boot();
        Assert.True(Player.WaitForPrompt());
        Assert.True(Player.Shows("panel/Button/btn"));
        Assert.False(Player.Shows("panel/closeBtn"));
    }

    [Fact]
    public void WholePackageIsDownloadedByTheActivity()
    {
        using (new UpdateHost("2.0.0"))
        {
            // 3 MiB from GetApkSize is shown as 3MB. Nothing is installed before the tap.
            EngineHost.Activity.Answers["GetApkSize"] = 3 * 1024 * 1024;
            GameObject boot = GameScene.Boot();
            Assert.True(Player.WaitForPrompt());
            Assert.Contains("更新大小:3MB", Player.Prompt);
            Assert.Equal(0, Calls("InstallApk"));

            Player.Tap("panel/Button/btn");
            object[] args = EngineHost.Activity.Calls.Single(c => c.Key == "DownLoadGame").Value;
            // The activity gets the package URL under serverPathRoot and the file name that
            // InstallApk later receives.
            Assert.Equal(new object[] { FilePath.serverPathRoot + "App/PianoStar.apk", "PianoStar2" }, args);

            // Progress arrives as "done/total" bytes: 1048576/2097152 becomes "1MB / 2MB" and a
            // bar value of 0.5.
            boot.SendMessage("DownLoadGameProgressCallback", "1048576/2097152");
            EngineHost.RunFrames(2);
            Assert.Equal("当前进度: 1MB / 2MB", Player.Label("downLoadText").text);
            Assert.Equal(0.5f, LoadingManager.Instance.barValue);

            // A result of -1 makes the code ask for the size again, and so does -2 below. A result
            // of 0 quits the app.
            boot.SendMessage("DownLoadGameCallback", "-1");
            Assert.Equal(2, Calls("GetApkSize"));
            // The stall checker ends with the result; a new tap starts one that stops a stalled download.
            EngineHost.RunFrames(630);
            // 630 frames, 21 s, pass with no stop call. After the new tap, 301 frames are enough
            // to stop the stalled download.
            Assert.Equal(0, Calls("StopDownLoadGame"));
            Player.Tap("panel/Button/btn");
            EngineHost.RunFrames(301);
            Assert.Equal(1, Calls("StopDownLoadGame"));
            boot.SendMessage("DownLoadGameCallback", "-2");
            Assert.Equal(3, Calls("GetApkSize"));
            Assert.False(EngineHost.QuitCalled);
            boot.SendMessage("DownLoadGameCallback", "0");
            Assert.True(EngineHost.QuitCalled);
        }
    }

    [Fact]
    public void WholePackageInstallsAPresentApkOrAsksForSettingsWithoutASize()
    {
        using (new UpdateHost("2.0.0"))
        {
            // When the activity reports the apk as present, it is installed without asking for a
            // size.
            EngineHost.Activity.Answers["IsExistApk"] = 1;
            GameScene.Boot();
            Assert.True(EngineHost.RunUntil(() => Calls("InstallApk") > 0, 3000));
            Assert.Equal("PianoStar2", EngineHost.Activity.Calls.First(c => c.Key == "InstallApk").Value[0]);
            Assert.Equal(0, Calls("GetApkSize"));

            string host = FilePath.targetFilePath;
            GameScene.Reset();
            FilePath.targetFilePath = host;
            GameScene.Boot();
            // After the reset no IsExistApk or GetApkSize answer is set. The boot asks for the
            // size once and then shows a settings prompt that cannot be closed.
            Assert.True(Player.WaitForPrompt());
            Assert.Equal(1, Calls("GetApkSize"));
            Assert.Equal("网络设置", Player.ButtonText("panel/Button/btn"));
            Assert.False(Player.Shows("panel/closeBtn"));
        }
    }
}
