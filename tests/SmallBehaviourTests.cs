/*
 * Adds small behaviours to objects and checks what each does once it is added or after one frame.
 * The behaviours cover sound switching, the frame rate and keeping an object across loads. They
 * also cover fitting the UI root to the screen and the iTween samples with their info GUI.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class SmallBehaviourTests
{
    public SmallBehaviourTests() { GameScene.Reset(); }

    [Fact]
    public void SmallBehavioursDoTheirPartOnAwake()
    {
        GameObject go = new GameObject("dancer");
        AudioSource first = go.AddComponent<AudioSource>();
        AudioSource second = go.AddComponent<AudioSource>();
        go.AddComponent<AnimationPlayMusic>();
        go.SendMessage("PlaySound", 1);
        go.SendMessage("PlaySound", 2);
        Assert.True(second.isPlaying);
        // After both messages, only the second source plays.
        Assert.False(first.isPlaying);

        // The rate is set to -1 first, so 60 can only come from SetFPS on being added.
        Application.targetFrameRate = -1;
        go.AddComponent<SetFPS>();
        Assert.Equal(60, Application.targetFrameRate);
        go.AddComponent<DonDestroyMe>();
        Assert.Equal(new Object[] { go }, EngineHost.KeptOnLoad);

        GameObject root = new GameObject("UI Root");
        UIRoot uiRoot = root.AddComponent<UIRoot>();
        // The screen size is set only for UpdateUIRoot's Awake and is put back in finally for
        // later tests.
        int w = EngineHost.ScreenWidth, h = EngineHost.ScreenHeight;
        EngineHost.ScreenWidth = 1024;
        EngineHost.ScreenHeight = 768;
        try
        {
            root.AddComponent<UpdateUIRoot>();
        }
        finally
        {
            EngineHost.ScreenWidth = w;
            EngineHost.ScreenHeight = h;
        }
        Assert.Equal(960, uiRoot.manualHeight);
        Assert.Equal(UIRoot.Scaling.Constrained, uiRoot.scalingStyle);
        // UpdateUIRoot removes itself once done and leaves its root active.
        Assert.Null(root.GetComponent<UpdateUIRoot>());
        Assert.True(root.activeSelf);
    }

    [Fact]
    public void ITweenSamplesAskOnStartAndInfoDraws()
    {
        // The recorded calls are static and kept between tests, so they are cleared first.
        iTween.moveBy.Clear();
        iTween.rotateBy.Clear();
        GameObject go = new GameObject("sample");
        go.AddComponent<MoveSample>();
        go.AddComponent<RotateSample>();
        go.AddComponent<SampleInfo>();
        // A GUI button with this label reports a click, so the opened URL list gets its text.
        EngineHost.GuiClick = "http://itween.pixelplacement.com";
        // One frame runs Start on both samples and draws the info's GUI.
        EngineHost.Frame();

        Assert.Same(go, Assert.Single(iTween.moveBy).Key);
        Hashtable move = iTween.moveBy[0].Value;
        Assert.Equal(new object[] { 2, "easeInOutExpo", "pingPong", .1 }, new[] { move["x"], move["easeType"], move["loopType"], move["delay"] });
        Assert.Same(go, Assert.Single(iTween.rotateBy).Key);
        Hashtable rotate = iTween.rotateBy[0].Value;
        Assert.Equal(new object[] { .25, "easeInOutBack", "pingPong", .4 }, new[] { rotate["x"], rotate["easeType"], rotate["loopType"], rotate["delay"] });

        Assert.Equal(5, EngineHost.Gui.Count);
        Assert.StartsWith("Label:iTween can spin", EngineHost.Gui[0]);
        Assert.Equal(new[] { "BeginHorizontal", "Button:http://itween.pixelplacement.com", "EndHorizontal" }, new[] { EngineHost.Gui[1], EngineHost.Gui[3], EngineHost.Gui[4] });
        Assert.Equal(new[] { "http://itween.pixelplacement.com" }, EngineHost.OpenedUrls);
    }
}
