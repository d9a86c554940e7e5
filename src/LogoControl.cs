/*
 * After Start, Invoke waits showTime seconds (2 by default), then sets static loadComplete to
 * true.
 */
using UnityEngine;

/// <summary>
/// 启动场景的logo，展示完成后通知GameLoader开始加载
/// </summary>
public class LogoControl : MonoBehaviour
{
    public static bool loadComplete = false;
    //logo展示时间
    public float showTime = 2f;

    void Start()
    {
        Invoke("ShowComplete", showTime);
    }

    void ShowComplete()
    {
        loadComplete = true;
    }
}
