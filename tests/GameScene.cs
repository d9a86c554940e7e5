// Test helper: sets the device's folders once per test run (FilePath reads them once), puts the
// engine and the game's static state back before each test, and makes the boot scene as the
// start does.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.Plugins;
using com.loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameScene
{
    public static string Root;

    [ModuleInitializer]
    internal static void SetFolders()
    {
        Root = Path.Combine(Path.GetTempPath(), "boot-tests-" + Environment.ProcessId);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
        string packed = Program.FindPacked(AppContext.BaseDirectory);
        Copy(Path.Combine(packed, "StreamingAssets"), Path.Combine(Root, "StreamingAssets"));
        Copy(Path.Combine(packed, "update"), Path.Combine(Root, "update"));
        EngineHost.StreamingAssetsPath = Path.Combine(Root, "StreamingAssets");
        EngineHost.PersistentDataPath = Path.Combine(Root, "persistent");
        EngineHost.DataPath = Path.Combine(Root, "data");
        EngineHost.ResourcesPath = Path.Combine(Root, "data", "Resources");
        Directory.CreateDirectory(EngineHost.ResourcesPath);
    }

    public static void Copy(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    /// <summary>The engine and the game's static state as at a fresh start, with an empty persistent folder.</summary>
    public static void Reset()
    {
        EngineHost.Reset();
        if (Directory.Exists(EngineHost.PersistentDataPath))
        {
            Directory.Delete(EngineHost.PersistentDataPath, true);
        }
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        GameLoader.hadLoadExtend = false;
        GameLoader.hasOpenLoginView = false;
        GameLoader.loginSuccess = false;
        GameLoader.hasInitScene = false;
        GameLoader.initGuideSuccess = true;
        GameLoader.noNetWorkView = null;
        GameLoader.hotUpdateView = null;
        LogoControl.loadComplete = false;
        HotUpdate._isStartHotUpdate = false;
        HotUpdate.localMainVersion = "1";
        HotUpdate.localCenterVersion = "0";
        HotUpdate.localLastAssetVersion = "0";
        WwwLoader.allDependencises.Clear();
        WwwLoader.loadDependenciseDic.Clear();
        WwwLoader.waitLoaderDic.Clear();
        AssetManager.assetManiFest = null;
        GameGlobalSDKSingle.assembly = null;
        typeof(GameGlobalSDKSingle).GetField("_androidSDK", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(GameGlobalSDKSingle).GetField("_audioSource", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GlobalFrameManager.GetInstance().ResetSingleton();
        FilePath.targetFilePath = "http://127.0.0.1:9/";
        DebugUtil.EnableLog = true;
        DebugUtil.filterParam = int.MaxValue;
    }

    /// <summary>The boot scene as the start makes it.</summary>
    public static GameObject Boot()
    {
        return Program.BootScene();
    }

    /// <summary>Frames as the game runs them once MainGame is up: the engine frame, then GlobalFrameManager's Update.</summary>
    public static void RunTimedFrames(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Frame();
            GlobalFrameManager.GetInstance().Update();
        }
    }

    /// <summary>A static value of the hot-update assembly, by type and member name.</summary>
    public static object HotValue(string typeName, string member)
    {
        Type type = GameGlobalSDKSingle.assembly.GetType(typeName);
        object instance = type.GetProperty("Instance").GetValue(null);
        return instance.GetType().GetField(member).GetValue(instance);
    }
}
