/*
 * Builds the loading view under the existing "UI Root" object and lets callers drive its progress
 * bar and four labels. Init must run first: it creates "LoadingView" with children named
 * progressBar, loadingText, speedText, downLoadText and gameVersion and keeps their widgets, so
 * the bar and label setters hit null widgets before it. The child names are what Program's Label
 * finds with GameObject.Find.
 */
using UnityEngine;

/// <summary>
/// 加载界面：进度条、加载文字、下载速度、下载进度和游戏版本
/// </summary>
public class LoadingManager : Singleton<LoadingManager>
{
    public UIProgressBar progressBar;
    private UILabel _loadingLabel;
    private UILabel _speedLabel;
    private UILabel _downLoadLabel;
    private UILabel _versionLabel;

    //进度条当前的值
    public float barValue { get; private set; }
    //GameLoader每次FixedUpdate最多推进到的进度
    public float LitmitProgressValue { get; private set; }
    //进度条每次推进的值
    public float Velocity = 0.01f;
    //进度条满了以后执行一次
    public LoadFinish CallBack;

    public void Init()
    {
        GameObject view = new GameObject("LoadingView");
        // Needs "UI Root" to exist already; if GameObject.Find returns null, reading transform
        // throws a NullReferenceException.
        view.transform.parent = GameObject.Find("UI Root").transform;
        progressBar = CreateChild(view, "progressBar").AddComponent<UIProgressBar>();
        _loadingLabel = CreateChild(view, "loadingText").AddComponent<UILabel>();
        _speedLabel = CreateChild(view, "speedText").AddComponent<UILabel>();
        _downLoadLabel = CreateChild(view, "downLoadText").AddComponent<UILabel>();
        _versionLabel = CreateChild(view, "gameVersion").AddComponent<UILabel>();
        barValue = 0;
        LitmitProgressValue = 0;
    }

    private GameObject CreateChild(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    public void SetProgress(float value)
    {
        // Only the upper end is capped: 1.3 becomes 1, while a negative value passes through
        // unchanged.
        barValue = Mathf.Min(value, 1f);
        progressBar.value = barValue;
    }

    public void SetPorgressValue(float value)
    {
        // Only stores the limit; the bar does not move until SetProgress is called.
        LitmitProgressValue = value;
    }

    public void SetLoadingText(string text)
    {
        _loadingLabel.text = text;
    }

    public void SetSpeedText(string text)
    {
        _speedLabel.text = text;
    }

    public void SetDownLoadText(string text)
    {
        _downLoadLabel.text = text;
    }

    public void SetGameVersion(string version)
    {
        _versionLabel.text = version;
    }

    /// <summary>
    /// One font is set on all four labels at once.
    /// </summary>
    public void SetLoadingTipsFont(UIFont font)
    {
        _loadingLabel.bitmapFont = font;
        _speedLabel.bitmapFont = font;
        _downLoadLabel.bitmapFont = font;
        _versionLabel.bitmapFont = font;
    }
}
