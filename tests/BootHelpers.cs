// Shared by BootTests, HotUpdateTests and LoadingManagerTests: the update host and what the player sees and taps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Plugins;
using UnityEngine;

// Serves a copy of GameScene.Root/update on 127.0.0.1 with python3 and points FilePath.targetFilePath at it.
sealed class UpdateHost : IDisposable
{
    readonly Process _server;
    /// <summary>
    /// Lines from the server's stderr, where Python's HTTP server logs each request; the events
    /// arrive on another thread, so every access takes the lock.
    /// </summary>
    readonly List<string> _log = new List<string>();
    readonly string _folder;
    public readonly string Assets;

    public UpdateHost(string serverVersion = "1.0.1")
    {
        // Each host gets its own copy, named with a new Guid, so hosts never share files and
        // Dispose can delete the whole folder.
        string folder = _folder = Path.Combine(GameScene.Root, "host-" + Guid.NewGuid().ToString("N"));
        string from = Path.Combine(GameScene.Root, "update");
        GameScene.Copy(from, folder);
        Assets = Path.Combine(folder, "OutSideAndroidStreamingAssets");
        // Overwriting the version file lets each test choose the version the server reports.
        File.WriteAllText(Path.Combine(Assets, "Config/GameVersion.txt"), serverVersion);

        _server = Program.Serve(folder);
        // A null Data marks the end of the stream, so it is not logged.
        _server.ErrorDataReceived += (s, e) => { lock (_log) if (e.Data != null) _log.Add(e.Data); };
        _server.BeginErrorReadLine();
    }

    // How many requests for that path the server has logged.
    public int Requests(string path)
    {
        // Waits first so that log lines still on their way from the server are counted. The
        // trailing space in the match stops a path from also matching longer paths that start with
        // it.
        Thread.Sleep(200);
        lock (_log) return _log.FindAll(l => l.Contains("GET /OutSideAndroidStreamingAssets/" + path + " ")).Count;
    }

    public void Dispose()
    {
        // The process is killed and waited for before the folder is deleted.
        _server.Kill();
        _server.WaitForExit();
        Directory.Delete(_folder, true);
    }
}

static class Player
{
    public static NoNetWorkView View { get { return GameLoader.noNetWorkView; } }

    /// <summary>
    /// False while no view exists, so it can be polled before the view has been made.
    /// </summary>
    public static bool PromptShown { get { return View != null && View.gameObject.activeSelf; } }

    public static string Prompt { get { return View.transform.Find("panel/detail").GetComponent<UILabel>().text; } }

    public static bool Shows(string button) { return View.transform.Find(button).gameObject.activeSelf; }

    public static string ButtonText(string button)
    {
        return View.transform.Find(button).gameObject.GetComponentInChildren<UILabel>().text;
    }

    public static void Tap(string button)
    {
        GameObject go = View.transform.Find(button).gameObject;
        // Calls the button's onClick handler directly; this throws if no handler is set.
        UIEventListener.Get(go).onClick(go);
    }

    public static bool WaitForPrompt() { return EngineHost.RunUntil(() => PromptShown, 3000); }

    public static string Scene { get { return Program.SceneName(); } }

    public static bool ReachLogin() { return EngineHost.RunUntil(() => Scene == "Login", 3000); }

    public static UILabel Label(string name)
    {
        return GameObject.Find("UI Root").transform.Find("LoadingView/" + name).GetComponent<UILabel>();
    }
}
