/*
 * Exercises the effect components on the test engine host. It covers render queues from
 * EffectControl and UIParticleRenderQ, and the frame count that marks an effect for recycling. It
 * also covers ParticleSystemParams snapshots, ParticleControl's stop/play cycle under unscaled
 * time, and UvAnimation's sheet stepping, scrolling and mesh UV rotation. Each test starts from
 * GameScene.Reset, and time moves only when EngineHost frames are run, at 1/30 s per frame as the
 * particle time check shows.
 */
using Assets.Plugins;
using UnityEngine;
using Xunit;

public class EffectsTests
{
    public EffectsTests() { GameScene.Reset(); }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Reads the main-texture offset that UvAnimation writes on the renderer's material.
    /// </summary>
    static Vector2 Offset(GameObject go) { return go.GetComponent<Renderer>().material.GetTextureOffset("_MainTex"); }

    [Fact]
    public void EffectControlSetsRenderQueueAndCountsFrames()
    {
        GameObject root = new GameObject("fx");
        Renderer r1 = Child(root, "a").AddComponent<Renderer>();
        // One renderer with two shared materials; both must receive the queue.
        r1.sharedMaterials = new[] { new Material(), new Material() };
        GameObject hidden = Child(root, "b");
        // The renderer on this inactive child is expected to get the queue too.
        hidden.SetActive(false);
        Renderer r2 = hidden.AddComponent<Renderer>();
        EffectControl fx = root.AddComponent<EffectControl>();
        fx.ModuleDepth = 2;
        fx.PanelDepth = 3;
        fx.AddDepth = 1;
        // 631 for module 2, panel 3 and add 1, and 300 further down for module 1 alone. Both agree
        // with module×300 + panel×10 + add.
        Assert.Equal(631, fx.RenderQ);
        Assert.All(new[] { r1.sharedMaterials[0], r1.sharedMaterials[1], r2.sharedMaterial }, m => Assert.Equal(631, m.renderQueue));

        // With EffectFrame 3, NeedRecycle is still false after two frames and turns true on the
        // third.
        fx.EffectFrame = 3;
        EngineHost.RunFrames(2);
        Assert.False(fx.NeedRecycle);
        EngineHost.Frame();
        Assert.True(fx.NeedRecycle);
        // After Reset the flag is false and stays false through ten more frames, so the count does
        // not run again by itself.
        fx.Reset();
        Assert.False(fx.NeedRecycle);
        EngineHost.RunFrames(10);
        Assert.False(fx.NeedRecycle);

        // Depths set before the object wakes are applied on Awake.
        GameObject other = new GameObject("fx2");
        other.SetActive(false);
        Renderer r3 = other.AddComponent<Renderer>();
        // The depth is written to the field while the object is inactive; the queue shows up only
        // once activation wakes the component.
        other.AddComponent<EffectControl>()._moduleDepth = 1;
        other.SetActive(true);
        Assert.Equal(300, r3.sharedMaterial.renderQueue);
    }

    [Fact]
    public void ParticleRenderQueueGoesThroughChildrenWithOffsets()
    {
        GameObject root = new GameObject("ui fx");
        Renderer own = root.AddComponent<Renderer>();
        GameObject child = Child(Child(root, "mid"), "leaf");
        Renderer leaf = child.AddComponent<Renderer>();
        ParticleSystem ps = child.AddComponent<ParticleSystem>();
        // Start values are snapshotted when ParticleSystemParams is added. The later change of
        // startSpeed to 2 leaves Original_StartSpeed at 9.
        ps.startSpeed = 9;
        ps.startColor = new Color(1, 0, 0, 1);
        ParticleSystemParams p = child.AddComponent<ParticleSystemParams>();
        p.renderQOfffset = 3;
        ps.startSpeed = 2;
        Assert.Equal(9, p.Original_StartSpeed);
        Assert.Equal(0, p.Original_StartColor.g);
        Assert.Equal(ps.duration, p.Original_Duration);

        UIParticleRenderQ q = root.AddComponent<UIParticleRenderQ>();
        // Both the root's own renderer and a renderer two levels down get a queue. The leaf sits 3
        // above because of its renderQOfffset.
        Assert.Equal(1005, own.material.renderQueue);
        Assert.Equal(1008, leaf.material.renderQueue);
        // After setRenderQ the leaf keeps its +3 over the new RenderQ: 2007 + 3 = 2010.
        q.setRenderQ(2, 7);
        Assert.Equal(2007, q.RenderQ);
        Assert.Equal(2010, leaf.material.renderQueue);
    }

    [Fact]
    public void ParticlesStopAndPlayInCyclesAndRunOnUnscaledTime()
    {
        GameObject go = new GameObject("sparks");
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        ps.Play();
        ParticleControl pc = go.AddComponent<ParticleControl>();
        go.AddComponent<ParticleUnScaleTime>();
        // Counting from the first SetTime, the checks fall at frames 40 (playing), 50 (stopped),
        // 110 (playing) and 140 (stopped).
        pc.SetTime(2, 1);
        EngineHost.RunFrames(15);
        pc.SetTime(2, 1);
        EngineHost.RunFrames(25);
        Assert.True(ps.isPlaying);
        EngineHost.RunFrames(10);
        Assert.False(ps.isPlaying);
        EngineHost.RunFrames(60);
        Assert.True(ps.isPlaying);
        EngineHost.RunFrames(30);
        Assert.False(ps.isPlaying);
        // ps.time equals all 140 frames at 1/30 s. The system advanced through every frame, the
        // stopped spans included.
        Assert.Equal(140 / 30f, ps.time, 3);
    }

    /// <summary>
    /// The object is built inactive so that every field is set before activation starts the
    /// animation. The single mesh UV point feeds the rotation test.
    /// </summary>
    static GameObject Uv(UvAnimation.PlayMode mode, int tiles, float delay = 0, UvAnimation.RotationMode rotation = UvAnimation.RotationMode.ENull)
    {
        GameObject go = new GameObject("uv");
        go.SetActive(false);
        go.AddComponent<Renderer>();
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { uv = new[] { new Vector2(0.1f, 0.2f) } };
        UvAnimation uv = go.AddComponent<UvAnimation>();
        uv.uvAnimationTileX = uv.uvAnimationTileY = tiles;
        uv.offsetSpeed = 0.25f;
        uv.playMode = mode;
        uv.delay = delay;
        uv.rotation = rotation;
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void UvAnimationStepsGridFramesAndScrolls()
    {
        GameObject grid = Uv(UvAnimation.PlayMode.Loop, 2);
        // A 2×2 sheet scales the texture to half a tile in each direction.
        Assert.Equal("(0.5, 0.5)", grid.GetComponent<Renderer>().material.GetTextureScale("_MainTex").ToString());
        string seen = "";
        for (int i = 0; i < 5; i++)
        {
            // Samples at frames 2, 5, 8, 11 and 14. The offset walks the grid row by row from the
            // top row, (0, 0.5) then (0.5, 0.5), and returns to the first tile after the fourth.
            EngineHost.RunFrames(i == 0 ? 2 : 3);
            seen += Offset(grid);
        }
        Assert.Equal("(0.0, 0.5)(0.5, 0.5)(0.0, 0.0)(0.5, 0.0)(0.0, 0.5)", seen);
        // reset() waits the delay again, then starts at the first tile.
        GameObject delayed = Uv(UvAnimation.PlayMode.Loop, 2, 0.15f);
        EngineHost.RunFrames(8);
        // After reset, the next frame shows (-1, 0) while the delay runs again; four frames later
        // the first tile is back.
        delayed.GetComponent<UvAnimation>().reset();
        EngineHost.Frame();
        Assert.Equal("(-1.0, 0.0)", Offset(delayed).ToString());
        EngineHost.RunFrames(4);
        Assert.Equal("(0.0, 0.5)", Offset(delayed).ToString());

        // With one tile, the x offset scrolls down by offsetSpeed 0.25 from 1 to 0, then jumps
        // back to 1. Once then parks at -1, while Loop carries on at 0.75.
        GameObject once = Uv(UvAnimation.PlayMode.Once, 1);
        GameObject loop = Uv(UvAnimation.PlayMode.Loop, 1);
        string o = "", l = "";
        for (int i = 0; i < 7; i++)
        {
            EngineHost.Frame();
            o += Offset(once).x + " ";
            l += Offset(loop).x + " ";
        }
        Assert.Equal("1 0.75 0.5 0.25 0 1 -1 ", o);
        Assert.Equal("1 0.75 0.5 0.25 0 1 0.75 ", l);

        GameObject late = Uv(UvAnimation.PlayMode.Loop, 1, 0.15f);
        // A 0.15 s delay is 4.5 frames. The offset holds (-1, 0) from activation through four
        // frames and starts at 1 on the fifth.
        Assert.Equal("(-1.0, 0.0)", Offset(late).ToString());
        EngineHost.RunFrames(4);
        Assert.Equal("(-1.0, 0.0)", Offset(late).ToString());
        EngineHost.Frame();
        Assert.Equal("(1.0, 0.0)", Offset(late).ToString());
    }

    [Fact]
    public void UvAnimationRotatesMeshUvs()
    {
        string uvs = "";
        // The point (u, v) = (0.1, 0.2) becomes (v, 1-u) at 90, (1-u, 1-v) at 180 and (1-v, u) at
        // 270.
        foreach (UvAnimation.RotationMode r in new[] { UvAnimation.RotationMode.ENull, UvAnimation.RotationMode.E90, UvAnimation.RotationMode.E180, UvAnimation.RotationMode.E270 })
            uvs += Uv(UvAnimation.PlayMode.Loop, 1, 0, r).GetComponent<MeshFilter>().mesh.uv[0];
        Assert.Equal("(0.1, 0.2)(0.2, 0.9)(0.9, 0.8)(0.8, 0.1)", uvs);
    }
}
