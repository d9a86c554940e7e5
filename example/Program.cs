// The start: does the host's part that Unity and the boot scene do in the game. It makes the boot
// scene in code, serves the example update files on 127.0.0.1, runs frames on the engine
// stand-in, taps the prompts a player would tap, and prints what the player sees until the scene
// is "Login". Run with --log to print the game's own log after GameLoader.Awake.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Assets.Plugins;
using UnityEngine;

public class Program
{
    static int Main(string[] args)
    {
        string bin = FindPacked(AppContext.BaseDirectory);
        EngineHost.StreamingAssetsPath = Path.Combine(bin, "StreamingAssets");
        EngineHost.PersistentDataPath = Path.Combine(bin, "persistent");
        EngineHost.DataPath = Path.Combine(bin, "data");
        Directory.CreateDirectory(EngineHost.PersistentDataPath);

        Process server = Serve(Path.Combine(bin, "update"));
        try
        {
            return Run(Array.IndexOf(args, "--log") >= 0);
        }
        finally
        {
            server.Kill();
        }
    }

    /// <summary>Serves the folder on 127.0.0.1 with python3 and points FilePath.targetFilePath at it.</summary>
    public static Process Serve(string folder)
    {
        int port = FreePort();
        Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + folder + "\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        WaitForPort(port);
        FilePath.targetFilePath = "http://127.0.0.1:" + port + "/";
        return server;
    }

    /// <summary>The boot scene: "UI Root" with UIRoot and its "Camera" with UICamera, and the object with GameLoader and LogoControl.</summary>
    public static GameObject BootScene()
    {
        GameObject uiRoot = new GameObject("UI Root");
        uiRoot.AddComponent<UIRoot>();
        GameObject camera = new GameObject("Camera");
        camera.transform.parent = uiRoot.transform;
        camera.AddComponent<UICamera>();
        GameObject boot = new GameObject("GameLoader");
        boot.AddComponent<GameLoader>();
        boot.AddComponent<LogoControl>();
        return boot;
    }

    static int Run(bool log)
    {
        BootScene();
        DebugUtil.EnableLog = log;

        string shown = null;
        for (int frame = 0; frame < 3000; frame++)
        {
            EngineHost.Frame();
            string now = Label("loadingText") + " | " + Label("downLoadText") + " | 版本 " + Label("gameVersion");
            if (now != shown)
            {
                Console.WriteLine("[loading] " + now);
                shown = now;
            }
            NoNetWorkView view = GameLoader.noNetWorkView;
            if (view != null && view.gameObject.activeSelf)
            {
                Console.WriteLine("[prompt] " + view.transform.Find("panel/detail").GetComponent<UILabel>().text.Replace("\n", " "));
                Tap(view, view.transform.Find("panel/Button/btn").gameObject.activeSelf ? "panel/Button/btn" : "panel/Button/choose1");
            }
            if (SceneName() == "Login")
            {
                Console.WriteLine("[scene] Login");
                return 0;
            }
        }
        Console.WriteLine("the boot did not reach the scene Login");
        return 1;
    }

    static void Tap(NoNetWorkView view, string button)
    {
        GameObject go = view.transform.Find(button).gameObject;
        Console.WriteLine("[tap] " + go.transform.Find(button.EndsWith("btn") ? "Text" : "label").GetComponent<UILabel>().text);
        UIEventListener.Get(go).onClick(go);
    }

    static string Label(string name)
    {
        GameObject go = GameObject.Find(name);
        return go == null ? "" : go.GetComponent<UILabel>().text;
    }

    public static string SceneName()
    {
        if (GameGlobalSDKSingle.assembly == null)
        {
            return null;
        }
        object scene = GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Client.SceneManager").GetProperty("Instance").GetValue(null);
        return scene == null ? null : (string)scene.GetType().GetField("curSceneName").GetValue(scene);
    }

    /// <summary>The folder the build packs StreamingAssets and the update files into.</summary>
    public static string FindPacked(string dir)
    {
        while (!Directory.Exists(Path.Combine(dir, "bin", "StreamingAssets")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        return Path.Combine(dir, "bin");
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static void WaitForPort(int port)
    {
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return;
                }
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
    }
}
