/*
 * Holds process-wide static state shared between the loader and the code assembly loaded at
 * runtime: that Assembly, the UI root and camera, the camera's event mask, the network type and a
 * button switch. androidSDK creates its instance on first read and reuses it afterwards.
 * PlayButtonSound and ShowFloatTips reach types inside the loaded assembly purely by reflection,
 * so they only have something to call once assembly has been assigned.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Assets.Plugins
{
    public class GameGlobalSDKSingle
    {
        //从热更新dll中获取的程序集
        public static Assembly assembly;

        private static AndroidSDK _androidSDK = null;
        public static AndroidSDK androidSDK
        {
            get
            {
                if (_androidSDK == null)
                {
                    _androidSDK = new AndroidSDK();
                }
                return _androidSDK;
            }
        }

        //当前网络类型
        public static string curNetType = string.Empty;

        //UIRoot组件
        public static UIRoot uiRoot;

        //UICamera组件
        public static UICamera uiCamera;

        //UICamera BlockLayer设置
        public static int eventReceiverMask;

        //按钮开关
        public static bool IsButtonEnable = true;

        //声音播放组件
        private static AudioSource _audioSource = null;

        //播放按钮音效

        public static void PlayButtonSound()
        {
            // Does nothing until assembly is set. The AudioSource is fetched once from
            // AudioManager.Instance.GetCommonSound("btn") and cached, so each later call only
            // resets the volume to 0.5 and plays it.
            if (assembly != null)
            {
                if (_audioSource == null)
                {
                    Type type = assembly.GetType("AudioManager");
                    object obj = type.GetProperty("Instance").GetValue(null, null);
                    _audioSource = type.GetMethod("GetCommonSound").Invoke(obj, new object[] { "btn" })  as AudioSource;
                }
                _audioSource.volume = 0.5f;
                _audioSource.Play();
            }
        }

        //启动浮动tips
        public static void ShowFloatTips(string content)
        {
            Type tipsType = assembly.GetType("Assets.Scripts.Client.CommonTipsManagaer");
            if (tipsType != null)
            {
                object obj = tipsType.GetProperty("Instance").GetValue(null, null);
                if(obj != null)
                {
                    // Selects the ShowDefaultTips overload that takes (string, bool) and passes
                    // true as the second argument; if the type or its Instance is missing, the tip
                    // is silently skipped.
                    MethodInfo info =tipsType.GetMethod("ShowDefaultTips", new Type[] { typeof(string), typeof(bool) });
                    info.Invoke(obj, new object[] { content,true });
                }
            }
        }

    }
}
