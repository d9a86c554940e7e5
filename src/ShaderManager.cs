/*
 * Loads every shader from the shaderbundle asset bundle into a static cache keyed by name, and
 * looks shaders up by name, falling back to Shader.Find for names the bundle did not supply.
 * loadAll stores the completion callback for LoadAssetCallBack, which fills the cache and then
 * calls it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.loader;

public delegate void LoadFinish();

public class ShaderManager : Singleton<ShaderManager>
{
    private LoadFinish loadFinish;

    private static Dictionary<string, Shader> _shaderDic = new Dictionary<string, Shader>();
    public static bool isPause = false;

    /// <summary>
    /// 根据名字获取shader
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static Shader getShaderByName(string name)
    {
        return ShaderManager.Instance.GetShaderByName(name);
    }

    public void loadAll(LoadFinish loadFinish)
    {
        DebugUtil.Log("正在加载shader");
        this.loadFinish = loadFinish;
        AssetManager.Instance.loadAssetBundle("Asset/","shaderbundle",null, LoadAssetCallBack,false);
    }

    private void LoadAssetCallBack(BaseLoader loader)
    {
        WwwLoader wwwLoader = loader as WwwLoader;
        if (wwwLoader != null)
        {
            // Assets that are not shaders are skipped, and a later shader with a name already in
            // the cache replaces the earlier one.
            UnityEngine.Object[] objs = wwwLoader.assetBundle.LoadAllAssets();
            if (objs != null && objs.Length > 0)
            {
                for (int i = 0; i <objs.Length; i++)
                {
                    Shader shader = objs[i] as Shader;
                    if (shader != null)
                    {
                        if (!ShaderManager._shaderDic.ContainsKey(shader.name))
                        {
                            ShaderManager._shaderDic.Add(shader.name, shader);
                        }
                        else
                        {
                            ShaderManager._shaderDic[shader.name]=shader;
                        }
                    }
                }
            }
        }
        // The completion callback runs even when the loader is not a WwwLoader, so callers are
        // told the load finished whether or not any shader was cached.
        DebugUtil.Log("shader加载完成");
        loadFinish();
    }

    public Shader GetShaderByName(string name)
    {
        Shader shader = null;
        if (ShaderManager._shaderDic.ContainsKey(name))
        {
            shader = ShaderManager._shaderDic[name];
        }
        if (shader == null)
        {
            shader= Shader.Find(name);
        }
        return shader;
    }
}
