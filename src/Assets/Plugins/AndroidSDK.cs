/*
 * Wraps calls into the current Android activity through Unity's Java bridge. The constructor
 * fetches the activity once from UnityPlayer, and each method forwards to a Java method of the
 * given name on it. GetNetType works asynchronously: it stores the callback and asks the activity,
 * and the answer arrives through SetNetType, which hands the string to the stored callback. Other
 * methods cover network settings, device details, restarting, downloading and installing an APK,
 * speech recording and voice playback.
 */
using UnityEngine;

namespace Assets.Plugins
{
    public class AndroidSDK
    {
        private AndroidJavaObject _ajo;

        public delegate void GlobalCallback(string str);

        /// <summary>
        /// Written by GetNetType and read by SetNetType; only the latest callback is kept, so a
        /// second request before the answer replaces the first.
        /// </summary>
        private GlobalCallback getNetTypeCallback;

        public AndroidSDK()
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            if (null != unityPlayer)
            {
                // Every other method calls through this activity object.
                _ajo = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        public void GetNetType(GlobalCallback callback)
        {
            getNetTypeCallback = callback;
            _ajo.Call("GetNetType");
        }

        /// <summary>
        /// Passes the network type to the callback stored by GetNetType, so a GetNetType call must
        /// come first.
        /// </summary>
        public void SetNetType(string netType)
        {
            getNetTypeCallback(netType);
        }

        public void OpenNetWorkSetting()
        {
            // Sets StartCheckNetWork on the shared no-network view, when one exists, before the
            // settings screen is opened.
            if (GameLoader.noNetWorkView != null)
            {
                GameLoader.noNetWorkView.StartCheckNetWork = true;
            }
            DebugUtil.Log("打开网络设置");
            _ajo.Call("openNetWorkSetting");           
        }

        public string GetDeviceDetail()
        {
            DebugUtil.Log("获取设备信息");
            return _ajo.Call<string>("getDeviceDetail");
        }

        public void Restart()
        {
            DebugUtil.Log("重启app");
            _ajo.Call("restart");
        }

        public void DownLoadGame(string url, string saveName)
        {
            DebugUtil.Log("下载安装包");
            _ajo.Call("DownLoadGame",url,saveName);
        }

        public void StopDownLoadGame()
        {
            DebugUtil.Log("取消下载安装包");
            _ajo.Call("StopDownLoadGame");
        }

        public void InstallApk(string saveName)
        {
            DebugUtil.Log("安装安装包");
            _ajo.Call("InstallApk", saveName);
        }

        /// <summary>
        /// DeleteApk, IsExistApk and GetApkSize return the Java side's int as is; its meaning is
        /// defined there.
        /// </summary>
        public int DeleteApk(string apkName)
        {
            DebugUtil.Log("删除apk");
            return _ajo.Call<int>("DeleteApk", apkName);
        }

        public int IsExistApk(string apkName)
        {
            DebugUtil.Log("apk是否存在");
            return _ajo.Call<int>("IsExistApk", apkName);
        }

        public int GetApkSize(string url)
        {
            DebugUtil.Log("获取apk大小");
            return _ajo.Call<int>("GetApkSize", url);
        }

        public void CreateSpeech()
        {
            _ajo.Call("InitSpeech");
        }

        public void StartSpeech(string path)
        {
            _ajo.Call("StartSpeech", path);
        }

        public void CancelSpeech()
        {
            _ajo.Call("CancelSpeech");
        }

        public void StopSpeech()
        {
            _ajo.Call("StopSpeech");
        }

        public void PlayVoice(byte[] voice, string path)
        {
            _ajo.Call("Play", voice, path);
        }

        public void StopVoice()
        {
            _ajo.Call("StopMusic");
        }
    }
}
