/*
 * Drives game startup as a chain of asynchronous bundle loads, each callback starting the next
 * step: first dependencies, the no-network view, the hot update check, the manifest, dependencies,
 * the code bundle, proto and ecode data, config, then shaders. The code bundle is loaded as an
 * Assembly into GameGlobalSDKSingle.assembly, and every later step creates and calls types from it
 * by reflection. FixedUpdate polls static flags to start the chain, advance the loading bar and,
 * once loading is complete, open the login view and then the first scene. These flags are public
 * statics, so other code can raise or read them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Assets.Plugins;
using System.Reflection;

public class GameLoader : MonoBehaviour
{
    /// <summary>
    /// Nothing in this class sets this true; FixedUpdate consumes it and resets it to false.
    /// </summary>
    public static bool hadLoadExtend = false;
    public static bool startIOSLoad = false;
    public static NoNetWorkView noNetWorkView;
    public static HotUpdate hotUpdateView;

    public static bool isEditor = false;
    UIFont firstFont;
    bool allLoadComplete = false;
    private static UIAtlas commonAtlas;
    TextAsset protoTextAsset;
    void Awake()
    {
        // Reset here on every Awake, so unless other code sets it afterwards, TryHotUpdate takes
        // the hot update branch.
        isEditor = false;
        Application.targetFrameRate = 30;
        //禁止待机
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        //UI相机组件初始化
        GameGlobalSDKSingle.uiRoot = GameObject.Find("UI Root").GetComponent<UIRoot>();
        // GameObject.Find returns null when no "UI Root" exists, and Transform.Find returns null
        // without a "Camera" child; either case makes this line throw.
        GameGlobalSDKSingle.uiCamera = GameGlobalSDKSingle.uiRoot.transform.Find("Camera").GetComponent<UICamera>();
        // Copies the camera's current mask into the shared static so other code can read it.
        GameGlobalSDKSingle.eventReceiverMask = GameGlobalSDKSingle.uiCamera.eventReceiverMask;
        //loadingManager初始化
        Singleton<LoadingManager>.Instance.Init();
        DebugUtil.EnableLog = false;
    }
    /// <summary>
    /// 初始加载
    /// </summary>
    private void StartLoad()
    {
        //启动加载时间
        com.loader.AssetManager.Instance.StartLoaderTimeUpdate();
        //启动加载前置资源
        com.loader.WwwLoader.allDependencises.Add("firstdependenciseui");
        com.loader.AssetManager.Instance.loadAssetBundle(FilePath.AssetPath,"firstdependenciseui",null,LoadFirstDepenceiseCallBack);
    }

    public static bool initGuideSuccess = true;
    /// <summary>
    /// Runs at the fixed timestep and acts as the loader's polling loop. Bar example: barValue
    /// 0.50, limit 0.80 and Velocity 0.01 give 0.51 on the next step. The pending CallBack runs
    /// only when barValue equals exactly 1, and it is cleared so it runs once.
    /// </summary>
    void FixedUpdate()
    {
        if (LogoControl.loadComplete)
        {
            StartLoad();
            // Cleared right after starting, so StartLoad runs once each time loadComplete is
            // raised.
            LogoControl.loadComplete = false;
        }
        if (!HotUpdate._isStartHotUpdate && Singleton<LoadingManager>.Instance.barValue < Singleton<LoadingManager>.Instance.LitmitProgressValue)
        {
            Singleton<LoadingManager>.Instance.SetProgress(Singleton<LoadingManager>.Instance.barValue + Singleton<LoadingManager>.Instance.Velocity);
        }
        else if (Singleton<LoadingManager>.Instance.barValue == 1)
        {
            if (Singleton<LoadingManager>.Instance.CallBack != null)
            {
                Singleton<LoadingManager>.Instance.CallBack();
                Singleton<LoadingManager>.Instance.CallBack = null;
            }
        }

        // The login view opens once, guarded by hasOpenLoginView. InitScene also needs
        // loginSuccess and initGuideSuccess and runs once, guarded by hasInitScene.
        if (Singleton<LoadingManager>.Instance.LitmitProgressValue == 1 && allLoadComplete)
        {
            if (!hasOpenLoginView)
            {
                OpenLoginView();
            }

            if (loginSuccess && initGuideSuccess && !hasInitScene)
            {
                InitScene();
            }
        }
        // This block comes after the login check, so the frame that turns hadLoadExtend into
        // allLoadComplete can open the login view no earlier than the following fixed step.
        if (hadLoadExtend)
        {
            DebugUtil.Log("准备初始化场景", LogType.GAME_LOADER);
            allLoadComplete = true;
            Singleton<LoadingManager>.Instance.SetPorgressValue(1.0f);
            hadLoadExtend = false;
        }
    }
    /// <summary>
    /// 加载前置资源完成
    /// </summary>
    /// <param name="loader"></param>
    private void LoadFirstDepenceiseCallBack(com.loader.BaseLoader loader)
    {
        // Takes the first GameObject in the bundle with a UIFont named "nw7_P". If there is none,
        // firstFont stays null and null is handed to the loading tips and the no-network view.
        firstFont = null;
        com.loader.WwwLoader www = loader as com.loader.WwwLoader;
        UnityEngine.Object[] objArr =www.LoadAllAssets();
        if (objArr != null && objArr.Length>0)
        {
            for (int i = 0, count = objArr.Length; i < count; ++i)
            {
                if (objArr[i] is GameObject)
                {
                    GameObject go = objArr[i] as GameObject;
                    UIFont font = go.GetComponent<UIFont>();
                    if (font != null && font.name.Equals("nw7_P"))
                    {
                        firstFont =font;
                        break;
                    }
                }
            }
        }
        Singleton<LoadingManager>.Instance.SetLoadingTipsFont(firstFont);
        //启动加载网络加载界面
        Singleton<LoadingManager>.Instance.SetLoadingText("加载中");
        DebugUtil.Log("加载nonetworkui", LogType.GAME_LOADER);
        com.loader.AssetManager.Instance.loadAssetBundle(FilePath.AssetPath, "nonetworkui", null, LoadNotNetWorkUICallBack);
    }

    /// <summary>
    /// 加载无网络ui完成
    /// </summary>
    /// <param name="loader"></param>
    private void LoadNotNetWorkUICallBack(com.loader.BaseLoader loader)
    {
        DebugUtil.Log("加载nonetworkui完成", LogType.GAME_LOADER);
        com.loader.WwwLoader www = loader as com.loader.WwwLoader;
        UnityEngine.Object[] objArr = www.LoadAllAssets();
        GameObject needLoadObj =null;
        if (objArr != null && objArr.Length > 0)
        {
            GameObject go =null;
            for (int i =0;i<objArr.Length;i++)
            {
                if (objArr[i] is GameObject)
                {
                    go = objArr[i] as GameObject;
                    // Only the first GameObject is instantiated. The copy is parented under UI
                    // Root, given firstFont and hidden, so it exists before any network check
                    // needs it.
                    needLoadObj =UnityEngine.Object.Instantiate(go) as GameObject;
                    break;
                }
            }
        }
        if (needLoadObj != null)
        {
            noNetWorkView = needLoadObj.AddComponent<NoNetWorkView>();
            noNetWorkView.transform.parent = GameObject.Find("UI Root").transform;
            noNetWorkView.SetFont(firstFont);
            needLoadObj.SetActive(false);
        }
        // Runs whether or not the view was built, so a missing no-network bundle does not stop
        // startup.
        TryHotUpdate();
    }

    /// <summary>
    /// 开始处理自动更新
    /// </summary>
    private void TryHotUpdate()
    {
        Singleton<LoadingManager>.Instance.SetLoadingText("正在和音乐星球通讯中...");
        hotUpdateView =this.gameObject.AddComponent<HotUpdate>();
        // Both the callback field and the CheckRemainUpdate argument are LoadMainFest, so the
        // chain resumes at the manifest load through either path.
        hotUpdateView._noUpdateCallBack = LoadMainFest;
        //全局scene控制用的
        if (!isEditor)
        {
            hotUpdateView.CheckRemainUpdate(LoadMainFest);
        }
        else
        {
            LoadMainFest();
        }

    }
    void LoadMainFest()
    {
        com.loader.AssetManager.Instance.LoadAssetBundleMainFest(LoadMainFestCallBack);
    }

    /// <summary>
    /// The loader argument is not read; reaching this callback is enough to move on to
    /// dependencies.
    /// </summary>
    void LoadMainFestCallBack(com.loader.BaseLoader loader)
    {
        LoadDependencise();
    }

    void LoadShader()
    {
        Singleton<ShaderManager>.Instance.loadAll(LoadAllShaderCallBack);
    }

    void LoadAllShaderCallBack()
    {
        // Each reflected manager here and below follows the same pattern: create an instance, then
        // store it in its own static Instance property. For a static property, SetValue ignores
        // the target argument. GameExtendLoad.StartLoad is the last step this chain starts.
        Type audioType = GameGlobalSDKSingle.assembly.GetType("AudioManager");
        object audioManagerObj = GameGlobalSDKSingle.assembly.CreateInstance("AudioManager");
        audioType.GetProperty("Instance").SetValue(audioManagerObj, audioManagerObj, null);

        Type ge = GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Client.GameExtendLoad");
        object geObj = GameGlobalSDKSingle.assembly.CreateInstance("Assets.Scripts.Client.GameExtendLoad");
        ge.GetMethod("StartLoad").Invoke(geObj, new object[] { });
    }

    private void CheckWholePackUpdate()
    {
         
    }
    void LoadDependencise()
    {
        DebugUtil.Log("加载依赖", LogType.GAME_LOADER);
        com.loader.AssetManager.Instance.loadAssetBundle(FilePath.AssetPath, "dependenciseui", null, LoadDepenceiseCallBack);
    }
    void LoadDepenceiseCallBack(com.loader.BaseLoader loader)
    {
        DebugUtil.Log("依赖加载结束", LogType.GAME_LOADER);
        LoadCodeData();
    }
     
    void LoadCodeData()
    {
        DebugUtil.Log("加载代码", LogType.GAME_LOADER);
        // Loaded from "Code/" rather than FilePath.AssetPath, and later unloaded with the same
        // folder and name.
        com.loader.AssetManager.Instance.loadAssetBundle("Code/","codedata",null,LoadCodeDataCallBack);
    }

    void LoadCodeDataCallBack(com.loader.BaseLoader baseLoader)
    {
        com.loader.WwwLoader wwwLoader = baseLoader as com.loader.WwwLoader;
        if (wwwLoader != null)
        {
            // Reads the bundle directly and loads the raw bytes of the first CodeData found as an
            // assembly; later CodeData entries are ignored.
            UnityEngine.Object[] objs = wwwLoader.assetBundle.LoadAllAssets();
            CodeData codeData = null;
            for (int i = 0; i < objs.Length; i++)
            {
                codeData = objs[i] as CodeData;
                if (codeData != null)
                {
                    GameGlobalSDKSingle.assembly = Assembly.Load(codeData.data);
                    break;
                }
            }
            // On success the code bundle is unloaded, the limit moves to 0.8 and proto loading
            // starts. On failure only a log is written and no later step is called, so the chain
            // stops here.
            if (GameGlobalSDKSingle.assembly != null)
            {
                com.loader.AssetManager.Instance.unloadAsset("Code/","codedata",null,com.loader.AssetType.ASSET_BUNDLE);
                Singleton<LoadingManager>.Instance.SetPorgressValue(0.8f);
                DebugUtil.Log("加载代码完成", LogType.GAME_LOADER);
                LoadProtoData();
            }
            else
            {
                DebugUtil.Log ("加载代码失败", DebugUtil.LOGTYPE.GAME_LOADER);
            }
        }
        else
        {
            DebugUtil.Log("加载代码失败", DebugUtil.LOGTYPE.GAME_LOADER);
        }
    }
    void LoadProtoData()
    {
        com.loader.AssetManager.Instance.loadAssetBundle("ProtoBuf/", "protoxmldata", null, LoadProtoDataCallBack, false ,true,null,null);
    }

    void LoadProtoDataCallBack(com.loader.BaseLoader baseLoader)
    {
        com.loader.WwwLoader wwwLoader = baseLoader as com.loader.WwwLoader;
        if (wwwLoader != null)
        {
            UnityEngine.Object[] objArr = wwwLoader.LoadAllAssets();
            if (objArr != null && objArr.Length > 0)
            {
                for (int i = 0, count = objArr.Length; i < count; ++i)
                {
                    TextAsset text = objArr[i] as TextAsset;
                    if (text != null)
                    {
                        // Keeps the first TextAsset. If none is found, protoTextAsset stays null
                        // and LoadProtoAndEcode takes its initMsgXml branch.
                        protoTextAsset = text;
                        break;
                    }
                }
            }
        }
        // Called regardless of the outcome, so a missing proto bundle does not halt startup.
        LoadEcodeData();
    }

    void LoadEcodeData()
    {
        com.loader.AssetManager.Instance.loadAssetBundle("ProtoBuf/", "ecodedata", null, LoadEcodeDataCallBack ,false ,true,null,null);
    }

    void LoadEcodeDataCallBack(com.loader.BaseLoader baseLoader)
    {
        com.loader.WwwLoader wwwLoader = baseLoader as com.loader.WwwLoader;
        if (wwwLoader != null)
        {
            UnityEngine.Object[] objArr = wwwLoader.LoadAllAssets();
            if (objArr != null && objArr.Length > 0)
            {
                for (int i = 0, count = objArr.Length; i < count; ++i)
                {
                    TextAsset text = objArr[i] as TextAsset;
                    if (text != null)
                    {
                        // ProtobufUtil is only set up when the ecode bundle yields a TextAsset;
                        // otherwise it is skipped and config loading still follows.
                        LoadProtoAndEcode(protoTextAsset, text);
                        break;
                    }
                }
            }
        }
        LoadConfigData();
    }

    void LoadConfigData()
    {
        DebugUtil.Log("加载配置", LogType.GAME_LOADER);
        com.loader.AssetManager.Instance.loadAssetBundle("Config/", "configdata",null, LoadConfigDataCallBack, false, true,null,null);
    }
    void LoadConfigDataCallBack(com.loader.BaseLoader baseLoader)
    {
        com.loader.WwwLoader wwwLoader = baseLoader as com.loader.WwwLoader;
        // Gathers each DataClass.text from the first ConfigData. On any failure the list stays
        // empty, and an empty array still goes to LoadConfig, so the chain continues.
        List<TextAsset> dataList = new List<TextAsset>();
        if (wwwLoader != null)
        {
            UnityEngine.Object[] objs = wwwLoader.assetBundle.LoadAllAssets();
            ConfigData data = null;
            for (int i = 0; i < objs.Length; i++)
            {
                data = objs[i] as ConfigData;
                if (data != null)
                {
                    break;
                }
            }
            if (data != null && data.dataClassArr!=null && data.dataClassArr.Length>0)
            {
                foreach(DataClass dataClass in data.dataClassArr)
                {
                    dataList.Add(dataClass.text);
                }
            }
            else
            {
                DebugUtil.Log("加载配置失败", LogType.GAME_LOADER);
            }
        }
        else
        {
            DebugUtil.Log("加载配置失败", LogType.GAME_LOADER);
        }
        // The TextAsset[] is passed where Object[] is expected, through array covariance.
        LoadConfig(dataList.ToArray());
    }


    void LoadCode()
    {
        // Builds the editor's compiled script path from the project folder: "/proj/Assets" becomes
        // "/proj/Library/ScriptAssemblies/Assembly-CSharp.dll". Replace removes every "/Assets" in
        // the path, not only the last.
        string path = Application.dataPath.Replace("/Assets", string.Empty);
        path += "/Library" + "/ScriptAssemblies" + "/Assembly-CSharp.dll";
        GameGlobalSDKSingle.assembly = Assembly.LoadFrom(path);
    }
 
    void LoadConfig(UnityEngine.Object[] objArr)
    {
        Type configType = GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Config.ConfigDataManager");
        object configObj = GameGlobalSDKSingle.assembly.CreateInstance("Assets.Scripts.Config.ConfigDataManager");
        configType.GetProperty("Instance").SetValue(configObj, configObj, null);
        // The array is wrapped in object[] so reflection passes it as the single LoadConfig
        // argument instead of spreading it.
        configType.GetMethod("LoadConfig").Invoke(configObj, new object[] { objArr });
        LoadConfigComplete();
    }
    /// <summary>
    /// When protoText is null, ProtobufUtil initialises through initMsgXml with no arguments;
    /// ecodeText is passed to InitEcode as it is.
    /// </summary>
    void LoadProtoAndEcode(TextAsset protoText=null,TextAsset ecodeText=null)
    {
        Type type = GameGlobalSDKSingle.assembly.GetType("ProtobufUtil");
        object obj = GameGlobalSDKSingle.assembly.CreateInstance("ProtobufUtil");
        type.GetProperty("Instance").SetValue(obj, obj, null);
        if (protoText != null)
        {
            type.GetMethod("initMsgDic").Invoke(obj, new object[] { protoText });            
        }
        else
        {
            type.GetMethod("initMsgXml").Invoke(obj, new object[] {});  
        }
        type.GetMethod("InitEcode").Invoke(obj, new object[] { ecodeText });  
    }
    void LoadConfigComplete()
    {
        DebugUtil.Log("加载配置完成", LogType.GAME_LOADER);
        // The config bundle is unloaded only after ConfigDataManager has received its TextAssets,
        // then shader loading continues the chain.
        com.loader.AssetManager.Instance.unloadAsset("Config/", "configdata",null, com.loader.AssetType.ASSET_BUNDLE);
        LoadShader();
    }

    private static bool _hasInitScene = false;
    public static bool hasInitScene
    {
        get { return _hasInitScene; }
        set { _hasInitScene = value; }
    }
    void InitScene()
    {
        DebugUtil.Log("初始化场景", LogType.GAME_LOADER);
        // Set before any reflection call, so FixedUpdate will not call InitScene again even if
        // ChangeScene throws. ChangeScene("Login") runs before SceneManager.Instance is assigned.
        hasInitScene = true;
        Type sceneManagerType = GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Client.SceneManager");
        object sceneManagerObj = GameGlobalSDKSingle.assembly.CreateInstance("Assets.Scripts.Client.SceneManager");
        sceneManagerType.GetMethod("ChangeScene").Invoke(sceneManagerObj, new object[] {  "Login" });
        sceneManagerType.GetProperty("Instance").SetValue(sceneManagerObj, sceneManagerObj, null);
    }

    public static bool hasOpenLoginView = false;
    public static bool loginSuccess = false;
    void OpenLoginView()
    {
        // MainGame and Login are added to this GameObject by their reflected types, and the
        // MainGame component becomes MainGame.Instance.
        Component mainComponent = this.gameObject.AddComponent(GameGlobalSDKSingle.assembly.GetType("MainGame"));
        Component loginComponent = this.gameObject.AddComponent(GameGlobalSDKSingle.assembly.GetType("Login"));
        GameGlobalSDKSingle.assembly.GetType("MainGame").GetProperty("Instance").SetValue(mainComponent, mainComponent, null);
        this.gameObject.AddComponent<DonDestroyMe>();
        this.gameObject.AddComponent(GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Client.OutErrorLog"));
        // Set before ModuleManager is created, so a later failure in this method does not cause
        // FixedUpdate to reopen the view.
        hasOpenLoginView = true;

        Type moduleType = GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Client.UI.ModuleManager");
        object moduleObj = GameGlobalSDKSingle.assembly.CreateInstance("Assets.Scripts.Client.UI.ModuleManager");
        
        moduleType.GetProperty("Instance").SetValue(moduleObj, moduleObj, null);
        Type moduleLoginType = GameGlobalSDKSingle.assembly.GetType("Assets.Scripts.Client.UI.Login.LoginModule");

        moduleType.GetMethod("OpenModule").Invoke(moduleObj, new object[] { moduleLoginType, null, null, null, -1, false});

        // Hides the loading bar and clears its text once the login module has been requested.
        Singleton<LoadingManager>.Instance.progressBar.gameObject.SetActive(false);
        Singleton<LoadingManager>.Instance.SetLoadingText(string.Empty);
    }
    //test enter up and down
    void onKeyDown(string code)
    {
        // Compares the code with the string "66". The flags on UICamera are set here but never
        // cleared in this class.
        if (code == "66")
        {
            UICamera.EnterKeyDown = true;
        }
    }

    void onKeyUp(string code)
    {
        if (code == "66")
        {
            UICamera.EnterKeyUp = true;
        }
    }

    void onExit(string content)
    {
        // The content argument is ignored; any call quits the application.
        Application.Quit();
    }
}
