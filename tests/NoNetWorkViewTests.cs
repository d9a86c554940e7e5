/*
 * Tests NoNetWorkView, the prompt built from the packed nonetworkui bundle. The tests check which
 * buttons each view type shows and that each button hides the view before its callback runs. They
 * also check that the network name in the prompt follows focus changes. Polling starts on focus
 * when StartCheckNetWork is set and checks every three seconds. A found network restarts the hot
 * update step and hides the view, while three failed checks show the view again.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins;
using com.loader;
using UnityEngine;
using Xunit;
using static Assets.Plugins.NoNetWorkView;

public class NoNetWorkViewTests
{
    readonly NoNetWorkView view;

    public NoNetWorkViewTests()
    {
        GameScene.Reset();
        view = MakeView();
    }

    // As GameLoader makes it: the packed Asset/nonetworkui instantiated under "UI Root", hidden.
    internal static NoNetWorkView MakeView()
    {
        GameObject root = new GameObject("UI Root");
        WwwLoader loader = AssetManager.Instance.loadAssetBundle("Asset/", "nonetworkui", null, null, true);
        // The bundle loads over several frames, and up to ten frames are run for it to reach
        // Loaded.
        EngineHost.RunUntil(() => loader.state == DownLoadState.Loaded, 10);
        GameObject go = (GameObject)Object.Instantiate(loader.LoadAllAssets().OfType<GameObject>().First());
        NoNetWorkView view = go.AddComponent<NoNetWorkView>();
        go.transform.parent = root.transform;
        go.SetActive(false);
        // The view is also stored in GameLoader.noNetWorkView before being returned.
        return GameLoader.noNetWorkView = view;
    }

    GameObject Part(string path) { return view.transform.Find(path).gameObject; }

    [Fact]
    public void EachTypeShowsItsButtonsAndEachButtonHidesThenRunsItsCallback()
    {
        string[] buttons = { "panel/Button/choose1", "panel/Button/choose2", "panel/closeBtn", "panel/Button/btn" };
        var shown = new Dictionary<ViewType, string>
        {
            { ViewType.DoubleBtn, "choose1 choose2 closeBtn" },
            { ViewType.ForceDoubleBtn, "choose1 choose2" },
            { ViewType.SingleBtn, "closeBtn btn" },
            { ViewType.ForceSingleBtn, "btn" },
        };
        List<string> ran = new List<string>();
        // The dictionary values list the active buttons in the order of buttons, so a missing or
        // extra button changes the joined string.
        foreach (var type in shown)
        {
            view.SetViewType(type.Key, "one", "two", "text", () => ran.Add("1"), () => ran.Add("2"), () => ran.Add("cancel"));
            Assert.True(view.gameObject.activeSelf);
            Assert.Equal(type.Value, string.Join(" ", buttons.Select(Part).Where(b => b.activeSelf).Select(b => b.name)));
        }
        // The labels still hold the texts from the last call in the loop.
        Assert.Equal("one", Part("panel/Button/btn/Text").GetComponent<UILabel>().text);
        Assert.Equal("one", Part("panel/Button/choose1/label").GetComponent<UILabel>().text);
        Assert.Equal("two", Part("panel/Button/choose2/label").GetComponent<UILabel>().text);
        Assert.Equal("text", Player.Prompt);

        // Each button is tapped on a fresh DoubleBtn view. The callbacks record whether the view
        // was still active, so each False shows that the view was hidden first.
        foreach (string button in buttons)
        {
            view.SetViewType(ViewType.DoubleBtn, "one", "two", "text",
                () => ran.Add("1" + view.gameObject.activeSelf), () => ran.Add("2" + view.gameObject.activeSelf), () => ran.Add("cancel" + view.gameObject.activeSelf));
            Player.Tap(button);
            Assert.False(view.gameObject.activeSelf);
        }
        // choose1 and btn both run the first callback, choose2 runs the second and closeBtn runs
        // the cancel one. The first loop tapped nothing, so nothing comes before these.
        Assert.Equal(new[] { "1False", "2False", "cancelFalse", "1False" }, ran);
    }

    [Fact]
    public void DetailNamesTheCurrentNetwork()
    {
        view.SetViewType(ViewType.SingleBtn, "ok", "", "当前网络:WIFI", null);
        EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        // Regaining focus rewrites the name after the prefix from the current reachability.
        EngineHost.SendFocus(true);
        Assert.Equal("当前网络:移动网络", Player.Prompt);

        view.SetViewType(ViewType.SingleBtn, "ok", "", "当前网络:", null);
        // With no focus event, one frame is enough for the current name to be filled in.
        EngineHost.Frame();
        Assert.Equal("当前网络:移动网络", Player.Prompt);

        // Only the network line of a multi-line text is replaced, and the lines around it stay.
        view.SetViewType(ViewType.SingleBtn, "ok", "", "更新大小:1MB\n当前网络:移动网络\n是否更新?", null);
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.SendFocus(true);
        Assert.Equal("更新大小:1MB\n当前网络:WIFI\n是否更新?", Player.Prompt);
    }

    // Polling as after the settings button: no network, a HotUpdate at its first step; the first check runs next frame.
    UILabel StartPolling()
    {
        LoadingManager.Instance.Init();
        GameLoader.hotUpdateView = new GameObject("hot").AddComponent<HotUpdate>();
        EngineHost.Reachability = NetworkReachability.NotReachable;
        view.StartCheckNetWork = true;
        view.OnApplicationFocus(true);
        EngineHost.Frame();
        return Player.Label("loadingText");
    }

    [Fact]
    public void FocusWithCheckPollsEveryThreeSecondsAndRestartsTheStepWhenTheNetworkIsBack()
    {
        UILabel loading = StartPolling();
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        float start = Time.time;
        // Up to 200 frames are run, and the label fills once a check finds the network.
        Assert.True(EngineHost.RunUntil(() => loading.text != "", 200));
        // The check that sees the network comes three seconds after polling starts, within 0.05 s.
        Assert.Equal(3f, Time.time - start, 0.05f);
        Assert.False(view.StartCheckNetWork);
        Assert.False(view.gameObject.activeSelf);
    }

    [Fact]
    public void ThreeFailedChecksShowTheViewAgain()
    {
        float start = Time.time;
        UILabel loading = StartPolling();
        Assert.True(EngineHost.RunUntil(() => view.gameObject.activeSelf, 400));
        // Start is taken before StartPolling's frame, and the first check comes one frame in. The
        // third check, six seconds after the first, therefore lands near 6.03 s.
        Assert.Equal(6.03f, Time.time - start, 0.05f);
        Assert.False(view.StartCheckNetWork);
        // The step ran again: with still no network it asks for the settings.
        Assert.Equal("正在和音乐星球通讯中...", loading.text);
        Assert.Equal(ViewType.SingleBtn, view.CurViewType);
    }
}
