/*
 * Loads the shader bundle through ShaderManager. It then checks that getShaderByName returns the
 * bundle's shader by name and null for an unknown name.
 */
using System.Linq;
using com.loader;
using UnityEngine;
using Xunit;

public class ShaderManagerTests
{
    public ShaderManagerTests()
    {
        GameScene.Reset();
        new GameObject("UI Root");
    }

    [Fact]
    public void LoadAllRegistersTheBundlesShaders()
    {
        bool done = false;
        Singleton<ShaderManager>.Instance.loadAll(() => done = true);
        Assert.True(EngineHost.RunUntil(() => done, 10));
        // The finished loader is kept in AssetManager's record under its bundle path.
        WwwLoader loader = (WwwLoader)AssetManager.Instance.tempRecordDic["Asset/shaderbundle"];
        Shader shader = loader.assetBundle.LoadAllAssets().OfType<Shader>().Single();

        // Forget the engine's own shaders (Shader.Find), so only ShaderManager's table answers.
        EngineHost.Reset();
        // The result must be the same instance, not just an equal one.
        Assert.Same(shader, ShaderManager.getShaderByName("UIParticle"));
        Assert.Null(ShaderManager.getShaderByName("Unknown/Shader"));
    }
}
