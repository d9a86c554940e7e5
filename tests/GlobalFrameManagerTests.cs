/*
 * Tests GlobalFrameManager's timers and update lists. Frames are advanced through
 * GameScene.RunTimedFrames, and each callback is tagged with the frame it ran on. Frame intervals
 * count Update calls, while the time and real-time intervals follow the clock. ResetSingleton
 * drops registrations and restarts the clocks, including when it is called from inside a callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GlobalFrameManagerTests
{
    readonly GlobalFrameManager gfm = GlobalFrameManager.GetInstance();
    readonly List<string> log = new List<string>();
    int frame;

    public GlobalFrameManagerTests() { GameScene.Reset(); }

    void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            frame++;
            GameScene.RunTimedFrames(1);
        }
    }

    /// <summary>
    /// Logs "tag@frame", adding ":param1,param2" only when param1 is set.
    /// </summary>
    GlobalFrameManager.FrameCallback Rec(string tag)
    {
        return fo => log.Add(tag + "@" + frame + (fo.param1 == null ? "" : ":" + fo.param1 + "," + fo.param2));
    }

    [Fact]
    public void IntervalsRunOnTheirFramesAndTimes()
    {
        // The 3-frame interval with count 2 runs at 3 and 6 with its params. At 1/30 s, 300 ms
        // real time lands at 10 and 19, and its count of 2 stops it there. 400 ms of game time
        // lands at 13 and 25, the 500 ms real-time wait at 16 and the 900 ms wait at 28.
        gfm.setFrameInterval(Rec("f"), 3, 2, "p", 7);
        gfm.waitForFrames(Rec("w"), 2);
        gfm.setRealtimeInterval(Rec("r"), 300, 2);
        gfm.waitForRealTime(Rec("wr"), 500, "q");
        gfm.setTimeInterval(Rec("t"), 400);
        gfm.waitForTime(Rec("wt"), 900);
        Run(30);
        Assert.Equal(new[] { "w@2", "f@3:p,7", "f@6:p,7", "r@10", "t@13", "wr@16:q,", "r@19", "t@25", "wt@28" }, log);
    }

    [Fact]
    public void ClearsEndOnlyTheirTimers()
    {
        GlobalFrameManager.FrameCallback a = Rec("a"), b = Rec("b");
        int id = gfm.setFrameInterval(a, 1);
        gfm.setFrameInterval(b, 2, 1);
        Assert.True(gfm.clearFrameInterval(id));
        Assert.False(gfm.clearFrameInterval(id + 100));
        // A null callback is refused with -1.
        Assert.Equal(-1, gfm.setFrameInterval(null, 1));
        gfm.setRealtimeInterval(a, 50);
        gfm.waitForRealTime(a, 60);
        gfm.setRealtimeInterval(b, 60, 1);
        // Clearing by function removes both of a's real-time entries. Only b's frame interval and
        // b's 60 ms real-time interval remain, and each fires once at frame 2.
        gfm.clearRealTimeIntervalByFun(a);
        Run(3);
        Assert.Equal(new[] { "b@2", "b@2" }, log);
    }

    [Fact]
    public void UpdateCallbacksAreAddedOnce()
    {
        int updates = 0, fixedUpdates = 0;
        GlobalFrameManager.Callback u = () => updates++;
        GlobalFrameManager.Callback f = () => fixedUpdates++;
        gfm.Add(u, GlobalFrameManager.UPDATE);
        // The second Add is ignored. Add with no mode puts f on the fixed-update list, which
        // IndexOf does not search.
        gfm.Add(u, GlobalFrameManager.UPDATE);
        gfm.Add(f);
        Assert.Equal(0, gfm.IndexOf(u));
        Assert.Equal(-1, gfm.IndexOf(f));
        gfm.Update();
        gfm.FixedUpdate();
        gfm.Remove(u, GlobalFrameManager.UPDATE);
        // A second Remove is harmless.
        gfm.Remove(u, GlobalFrameManager.UPDATE);
        gfm.Update();
        gfm.FixedUpdate();
        Assert.Equal(1, updates);
        Assert.Equal(2, fixedUpdates);
        // ResetSingleton empties the fixed-update list as well.
        gfm.ResetSingleton();
        gfm.FixedUpdate();
        Assert.Equal(2, fixedUpdates);
    }

    [Fact]
    public void ResetStartsTheClocksAfreshAndMayComeFromACallback()
    {
        // Sixty frames move both clocks ahead first. The 500 ms waits not firing a frame after the
        // reset shows the clocks start over.
        Run(60);
        gfm.ResetSingleton();
        gfm.waitForTime(Rec("t"), 500);
        gfm.waitForRealTime(Rec("r"), 500);
        Run(1);
        Assert.Empty(log);

        // f misses frame 61, when the reset runs from inside a callback, and then runs at 62.
        gfm.setFrameInterval(fo => gfm.ResetSingleton(), 1);
        gfm.setFrameInterval(Rec("f"), 1);
        Run(2);
        Assert.Equal(new[] { "f@62" }, log);
    }
}
