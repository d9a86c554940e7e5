/*
 * Tests LoadingManager's four text labels and its progress bar, which creeps toward the target
 * from SetPorgressValue by Velocity. CallBack runs once when the bar reaches 1.
 */
using UnityEngine;
using Xunit;

public class LoadingManagerTests
{
    public LoadingManagerTests()
    {
        GameScene.Reset();
    }

    [Fact]
    public void GameLoaderCreepsTheBarToItsLimitAndRunsTheCallBackOnceWhenFull()
    {
        // The loader without the logo: nothing loads, only the loading screen runs.
        GameObject boot = GameScene.Boot();
        Object.Destroy(boot.GetComponent<LogoControl>());
        LoadingManager loading = LoadingManager.Instance;
        loading.SetLoadingText("加载中");
        loading.SetSpeedText("下载速度: 3KB/s");
        loading.SetDownLoadText("当前进度: 1MB / 2MB");
        loading.SetGameVersion("1.0.1");
        Assert.Equal("加载中", Player.Label("loadingText").text);
        Assert.Equal("下载速度: 3KB/s", Player.Label("speedText").text);
        Assert.Equal("当前进度: 1MB / 2MB", Player.Label("downLoadText").text);
        Assert.Equal("1.0.1", Player.Label("gameVersion").text);

        int called = 0;
        loading.CallBack = () => called++;
        loading.Velocity = 0.125f;
        // Even at 0.125 per step, thirty frames leave the bar at the 0.5 target without passing
        // it. CallBack does not run below 1.
        loading.SetPorgressValue(0.5f);
        EngineHost.RunFrames(30);
        Assert.Equal(0.5f, loading.barValue);
        Assert.Equal(0.5f, loading.progressBar.value);
        Assert.Equal(0, called);

        // 0.5 + 0.3 + 0.3 stops at 1.
        loading.Velocity = 0.3f;
        loading.SetPorgressValue(1f);
        EngineHost.RunFrames(30);
        // Once full, CallBack runs exactly once and is then cleared to null, so later frames
        // cannot run it again.
        Assert.Equal(1f, loading.barValue);
        Assert.Equal(1, called);
        Assert.Null(loading.CallBack);
        loading.Velocity = 0.01f;
    }
}
