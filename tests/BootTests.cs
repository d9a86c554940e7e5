/*
 * Boots the game scene and checks what the player ends up with: the Login scene, the loading
 * labels, the hot code assembly and its loaded data, the shader lookup and the components added to
 * the boot object. The second test loads the hot code from the codedata zip by hand and calls the
 * GameGlobalSDKSingle helpers that reach into it. The third test sends the boot object the key and
 * exit messages that come from Java.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Assets.Plugins;
using UnityEngine;
using Xunit;

public class BootTests
{
    public BootTests()
    {
        GameScene.Reset();
    }

    [Fact]
    public void BootReachesLoginThroughEveryStep()
    {
        // The host reports 1.0.0, the same as the local version, so boot runs without an update.
        using (new UpdateHost("1.0.0"))
        {
            GameObject boot = GameScene.Boot();
            bool prompted = false;
            // prompted is ORed on every check, so a prompt that shows only briefly on the way to
            // Login is still caught.
            Assert.True(EngineHost.RunUntil(() => (prompted |= Player.PromptShown) || Player.Scene == "Login", 3000));

            // The server's version equals the local one: no update prompt, nothing stored.
            Assert.False(prompted);
            Assert.False(File.Exists(Path.Combine(EngineHost.PersistentDataPath, "AssetsMD5.xml")));
            foreach (string label in new[] { "loadingText", "speedText", "downLoadText", "gameVersion" })
            {
                Assert.Equal("nw7_P", Player.Label(label).bitmapFont.name);
            }
            Assert.Equal("1.0.0", Player.Label("gameVersion").text);
            Assert.NotNull(Player.View);
            Assert.Same(GameObject.Find("UI Root").transform, Player.View.transform.parent);
            Assert.Equal("HotCode", GameGlobalSDKSingle.assembly.GetName().Name);
            Assert.Contains("LoginReq", ((TextAsset)GameScene.HotValue("ProtobufUtil", "msgText")).text);
            Assert.Contains("失败", ((TextAsset)GameScene.HotValue("ProtobufUtil", "ecodeText")).text);
            // The hot code's ConfigDataManager holds exactly one config, and it contains
            // "1,Login".
            UnityEngine.Object[] configs = (UnityEngine.Object[])GameScene.HotValue("Assets.Scripts.Config.ConfigDataManager", "configs");
            Assert.Contains("1,Login", ((TextAsset)Assert.Single(configs)).text);
            Assert.Equal("UIParticle", ShaderManager.getShaderByName("UIParticle").name);
            Assert.Equal(1f, LoadingManager.Instance.LitmitProgressValue);
            Assert.True(GameLoader.loginSuccess);
            foreach (string type in new[] { "MainGame", "Login", "Assets.Scripts.Client.OutErrorLog" })
            {
                Assert.NotNull(boot.GetComponent(GameGlobalSDKSingle.assembly.GetType(type)));
            }
            // Besides the three hot-code types, the boot object also carries DonDestroyMe.
            Assert.NotNull(boot.GetComponent<DonDestroyMe>());
            // After boot the progress bar is hidden and the loading text is empty.
            Assert.False(LoadingManager.Instance.progressBar.gameObject.activeSelf);
            Assert.Equal("", Player.Label("loadingText").text);
        }
    }

    [Fact]
    public void SdkHelpersReachTheHotCode()
    {
        // HotCode.bytes is read straight from the codedata zip, so the helpers can be checked
        // without booting.
        using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(EngineHost.StreamingAssetsPath, "Code/codedata")))
        using (MemoryStream bytes = new MemoryStream())
        {
            zip.GetEntry("HotCode.bytes").Open().CopyTo(bytes);
            GameGlobalSDKSingle.assembly = Assembly.Load(bytes.ToArray());
        }
        Type audioType = GameGlobalSDKSingle.assembly.GetType("AudioManager");
        object audio = Activator.CreateInstance(audioType);
        // The hot AudioManager's static Instance is set by reflection, so that
        // GameGlobalSDKSingle.PlayButtonSound has an instance to use.
        audioType.GetProperty("Instance").SetValue(null, audio);

        GameGlobalSDKSingle.PlayButtonSound();

        // After PlayButtonSound, the common "btn" sound is playing at volume 0.5.
        AudioSource btn = (AudioSource)audioType.GetMethod("GetCommonSound").Invoke(audio, new object[] { "btn" });
        Assert.True(btn.isPlaying);
        Assert.Equal(0.5f, btn.volume);

        GameGlobalSDKSingle.ShowFloatTips("已保存");
        // The tip text ends up in the hot CommonTipsManagaer's curTips.
        Assert.Equal("已保存", GameScene.HotValue("Assets.Scripts.Client.CommonTipsManagaer", "curTips"));
    }

    [Fact]
    public void JavaMessagesSetEnterKeysAndQuit()
    {
        // The enter flags are static on UICamera, so they are cleared before this test and again
        // at its end.
        UICamera.EnterKeyDown = UICamera.EnterKeyUp = false;
        GameObject boot = GameScene.Boot();

        // Key codes arrive as strings. Code 65 leaves both enter flags false, while 66 sets
        // EnterKeyDown on key down and EnterKeyUp on key up.
        boot.SendMessage("onKeyDown", "65");
        boot.SendMessage("onKeyUp", "65");
        Assert.False(UICamera.EnterKeyDown || UICamera.EnterKeyUp);

        boot.SendMessage("onKeyDown", "66");
        Assert.True(UICamera.EnterKeyDown);
        Assert.False(UICamera.EnterKeyUp);
        boot.SendMessage("onKeyUp", "66");
        Assert.True(UICamera.EnterKeyUp);

        Assert.False(EngineHost.QuitCalled);
        // onExit ends in Application.Quit, which the stub records as EngineHost.QuitCalled.
        boot.SendMessage("onExit", "");
        Assert.True(EngineHost.QuitCalled);
        UICamera.EnterKeyDown = UICamera.EnterKeyUp = false;
    }
}
