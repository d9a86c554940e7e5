// 热更新程序集：启动层按名字调用的类型，各自只做让游戏继续下去的最少的事
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out one AudioSource per sound name, all added as components of one "AudioManager"
/// GameObject created on first need.
/// </summary>
public class AudioManager
{
    public static AudioManager Instance { get; set; }

    private GameObject _soundRoot;
    private Dictionary<string, AudioSource> _commonSounds = new Dictionary<string, AudioSource>();

    /// <summary>
    /// A name seen before returns the same AudioSource; each new name adds another component to the
    /// shared object, so ten names give ten AudioSources on one GameObject. A null name throws
    /// ArgumentNullException from the dictionary.
    /// </summary>
    public AudioSource GetCommonSound(string name)
    {
        AudioSource source;
        if (!_commonSounds.TryGetValue(name, out source))
        {
            if (_soundRoot == null)
            {
                _soundRoot = new GameObject("AudioManager");
            }
            source = _soundRoot.AddComponent<AudioSource>();
            _commonSounds[name] = source;
        }
        return source;
    }
}

public class ProtobufUtil
{
    public static ProtobufUtil Instance { get; set; }

    public TextAsset msgText;
    public TextAsset ecodeText;

    public void initMsgDic(TextAsset text)
    {
        msgText = text;
    }

    /// <summary>
    /// Clears msgText, undoing an earlier initMsgDic.
    /// </summary>
    public void initMsgXml()
    {
        msgText = null;
    }

    public void InitEcode(TextAsset text)
    {
        ecodeText = text;
    }
}

public class MainGame : MonoBehaviour
{
    public static MainGame Instance { get; set; }

    /// <summary>
    /// Passes Unity's per-frame Update, and below FixedUpdate, on to the GlobalFrameManager
    /// instance.
    /// </summary>
    void Update()
    {
        GlobalFrameManager.GetInstance().Update();
    }

    void FixedUpdate()
    {
        GlobalFrameManager.GetInstance().FixedUpdate();
    }
}

public class Login : MonoBehaviour
{
}

namespace Assets.Scripts.Config
{
    public class ConfigDataManager
    {
        public static ConfigDataManager Instance { get; set; }

        public UnityEngine.Object[] configs;

        public void LoadConfig(UnityEngine.Object[] objArr)
        {
            configs = objArr;
        }
    }
}

namespace Assets.Scripts.Client
{
    public class GameExtendLoad
    {
        /// <summary>
        /// Sets GameLoader.hadLoadExtend at once, so code waiting on that flag sees the extension
        /// load as finished within this call.
        /// </summary>
        public void StartLoad()
        {
            GameLoader.hadLoadExtend = true;
        }
    }

    public class SceneManager
    {
        public static SceneManager Instance { get; set; }

        public string curSceneName;

        /// <summary>
        /// Only records the name; Program.SceneName reads curSceneName through reflection, and the
        /// value "Login" ends its run.
        /// </summary>
        public void ChangeScene(string sceneName)
        {
            curSceneName = sceneName;
        }
    }

    public class OutErrorLog : MonoBehaviour
    {
    }

    public class CommonTipsManagaer
    {
        /// <summary>
        /// Built eagerly, unlike the other Instance properties here, which stay null until
        /// something assigns them.
        /// </summary>
        public static CommonTipsManagaer Instance { get; } = new CommonTipsManagaer();

        public string curTips;

        public void ShowDefaultTips(string content, bool autoHide)
        {
            // Keeps only the latest content, replacing any earlier tip.
            curTips = content;
        }
    }
}

namespace Assets.Scripts.Client.UI
{
    public class ModuleManager
    {
        public static ModuleManager Instance { get; set; }

        public List<object> openModules = new List<object>();

        public void OpenModule(Type moduleType, object param1, object param2, object param3, int layer, bool isCache)
        {
            // Each call builds and keeps a new instance of moduleType through its parameterless
            // constructor, so opening the same type twice stores two objects; opening LoginModule
            // this way runs its constructor, which sets GameLoader.loginSuccess.
            openModules.Add(Activator.CreateInstance(moduleType));
        }
    }
}

namespace Assets.Scripts.Client.UI.Login
{
    public class LoginModule
    {
        public LoginModule()
        {
            // Construction alone sets GameLoader.loginSuccess, so creating this type is what
            // signals a finished login.
            GameLoader.loginSuccess = true;
        }
    }
}
