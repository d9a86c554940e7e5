/*
 * Runs the startup update check for an Android Unity game as a state machine. The current step is
 * kept in _curUpdateState, so ReStartCurState can repeat whichever step failed. Control goes from
 * a network check to the local and server version files. From there it takes one of two paths: a
 * whole-APK download through the Android SDK when the main version differs, or an MD5 comparison
 * of asset lists that downloads changed asset bundles one at a time. Each step is a loader
 * callback chained through AssetManager.updateAssetBundle, Invoke timers catch stalled loads, and
 * LoadFail offers a retry dialog. Progress is kept in a persistent-data MD5 XML and the
 * PlayerPrefs value HotUpdateSize, and both paths end by giving AssetManager the bundled and
 * persistent MD5 dictionaries and calling the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;
using com.loader;
using System.Linq;

namespace Assets.Plugins
{
    /// <summary>
    /// Its Update method and Invoke timers run only while the component is active. Callers start
    /// the full check with CheckRemainUpdate, or skip the server with NoUpdateSetVersion.
    /// </summary>
    public class HotUpdate : MonoBehaviour
    {
        /// <summary>
        /// Status strings that DownLoadGameCallback compares with the code the SDK reports: success
        /// quits the app, while failure and cancellation rerun the current step.
        /// </summary>
        public const string APK_DOWNLOAD_FAIL = "-1";
        public const string APK_CANCEL_DOWNLOAD_SUCCESS = "-2";
        public const string APK_DOWNLOAD_SUCCESS = "0";

        /// <summary>
        /// Seconds before CheckLoadServerOverTime fires once for a version-file or asset-list
        /// request.
        /// </summary>
        private const int _loadOverTime = 10;
        /// <summary>
        /// Seconds between CheckLoadAssetsOverTime ticks; a download that gains no progress over
        /// one whole interval counts as timed out.
        /// </summary>
        private const int _assetLoadOverTime = 10;
        /// <summary>
        /// Frames between download-speed samples in Update; a sample is taken on frames 1, 31, 61
        /// and so on.
        /// </summary>
        private const int _refreshSpeedInterval = 30;

        //记录出现超时现象时的进度
        private float _checkOverTimeStartProgress;
        //记录现在正在进行的loder
        private WwwLoader _onCheckOverTimeLoader;
        //记录上一次下载的更新的大小
        private float _lastWholePackDownByte;
        //记录当前正在下载的更新的大小
        private float _curWholePackDownByte;
        //总共需要更新的包的大小
        private float _wholePackSizeByte;
        //热更自己定义的大小
        private float _hotUpdateSize;

        /// <summary>
        /// Signature shared by the game-entry callback and the no-update callback; neither receives
        /// a result.
        /// </summary>
        public delegate void HotUpdateCallBack();
        //不热更回调
        public HotUpdateCallBack _noUpdateCallBack;
        //检测回调
        private HotUpdateCallBack _updateCallBack;
        //定义一个静态变量用来让场景知道是否开始了热更新
        public static bool _isStartHotUpdate = false;

        //版本信息下载的数组
        private Dictionary<string, BaseLoader> _versionLoaderData = new Dictionary<string, BaseLoader>();
        //热更新下载文件的数组
        private Dictionary<string, BaseLoader> _hotUpdateData = new Dictionary<string, BaseLoader>();
        //当前更新的状态
        public enum UpdateState
        {
            CheckRemainUpdate,    //检测有没有之前冲断的热更新
            CheckGameVersion,     //检测当前游戏的版本和资源的版本
            CheckMd5,             //检验MD5
            OnUpdate,             //正在更新
            OnWholeUpdate,        //大版本更新
            HotUpdateEnd,         //热更新结束
            NoHotUpdate,          //不热更
            HotUpdateAllDone,     //热更新结束，可以进游戏
        };
        //记录当前的更新的是进行哪一步
        private UpdateState _curUpdateState;

        /// <summary>
        /// Text parts of the local version "main.center.asset", set from whichever version file was
        /// read last. Main parts are compared with the server as strings, asset parts as integers.
        /// </summary>
        public static string localMainVersion = "1";
        public static string localCenterVersion = "0";
        public static string localLastAssetVersion = "0";
        //最近一次服务器的版本     
        private string _serverMainVersion;
        private string _serverCenterVersion;
        private string _serverLastAssetVersion;
        //记录下服务器的Version  byte[] 方便保存到persistent
        private byte[] _serverGameVersionByte;
        //缓存本地热更新的MD5
        private XmlDocument _persistentXmlDoc = new XmlDocument();
        //缓存本地原始的MD5
        private XmlDocument _localXmlDoc = new XmlDocument();
        //缓存服务器的MD5
        private XmlDocument _serverXmlDoc = new XmlDocument();
        //第一层根目录
        private XmlElement _rootVer;
        //缓存本地MD5字典
        private Dictionary<string, VersionXmlNode> _localDic;
        //缓存本地热更新的MD5字典
        private Dictionary<string, VersionXmlNode> _persistentDic;
        //缓存服务器MD5字典
        private Dictionary<string, VersionXmlNode> _serverDic;
        //需要更新的素材字典
        private Dictionary<string, VersionXmlNode> _updateDic = new Dictionary<string, VersionXmlNode>();

        //记录有无热更素材
        private bool _isPersistentXmlDoc;
        //能不能保持游戏版本
        private bool _isSaveGameVersion;
        //更新时的帧数计数
        private int _curUpdateFrame;
        //上一次下载的更新的大小
        private double _lastDownLoadSize;
        //最后计算出的下载速度
        private int _lastDownLoadSpeed;
        //缓存正在更新的素材的大小
        private int _curUpdateSize;
        //总大小
        private double _updateTotal = 0;
        //缓存当前下载了的大小
        private int _updateByte;
        private int _needShowSize = 2;

        //是否需要保存MD5总表
        private bool _needSave;
        /// <summary>
        /// Earliest Time.time at which CheckUpdate may write the MD5 XML and PlayerPrefs again;
        /// every save pushes it 5 seconds ahead.
        /// </summary>
        private float _nextSaveTime;
        //更新指示器
        private bool _isUpdate;
        /// <summary>
        /// Index into _xmlNoteArr of the asset now downloading. It advances only after a file is
        /// stored, so a retry fetches the same asset again.
        /// </summary>
        private int _curUpdateIndex;
        //更新素材的数组
        private VersionXmlNode[] _xmlNoteArr;
        //下载更新素材的下载Id
        private WwwLoader _currentUpdateLoader;

        //重新执行当前的步骤
        public void ReStartCurState()
        {
            DebugUtil.Log("RestartState:" + _curUpdateState, LogLevel.Dev_Core);
            // Each state maps back to the method that entered it, so a retry repeats only the step
            // that failed, not the whole check.
            if (_curUpdateState == UpdateState.CheckRemainUpdate)
            {
                CheckRemainUpdate(_updateCallBack);
            }
            else if (_curUpdateState == UpdateState.CheckGameVersion)
            {
                CheckHotUpdate();
            }
            else if (_curUpdateState == UpdateState.CheckMd5)
            {
                LoadMD5();
            }
            else if (_curUpdateState == UpdateState.OnUpdate)
            {
                // Zeroing the speed baseline lets Update's nowProgress >= _lastDownLoadSize test
                // pass again after the restart. _curUpdateIndex is kept, so the download resumes
                // at the asset that failed.
                _lastDownLoadSize = 0;
                _curUpdateFrame = 0;
                StartUpdate();
            }
            else if (_curUpdateState == UpdateState.OnWholeUpdate)
            {
                _lastDownLoadSize = 0;
                _curUpdateFrame = 0;
                // Re-enters the whole-package check, which installs at once if the APK for the
                // server main version is already on the device.
                CheckUpdateWholePack();
            }
            else if (_curUpdateState == UpdateState.HotUpdateEnd)
            {
                HotUpdateEnd();
            }
            else if (_curUpdateState == UpdateState.NoHotUpdate)
            {
                // Reuses the no-update callback stored by NoUpdateSetVersion, so this retry reruns
                // the offline path.
                NoUpdateSetVersion(_noUpdateCallBack);
            }
            else if (_curUpdateState == UpdateState.HotUpdateAllDone)
            {
                DebugUtil.Log("do nothing", LogLevel.Dev_Core);
            }
        }

        /// <summary>
        /// 检查有没有中断的热更新
        /// </summary>
        public void CheckRemainUpdate(HotUpdateCallBack callBack)
        {
            LoadingManager.Instance.SetLoadingText("正在和音乐星球通讯中...");

            // Stored for HotUpdateEnd, CancelHotUpdate and CancelNoHotUpdate, which call it to
            // enter the game; ReStartCurState passes it back when this step is retried.
            _updateCallBack = callBack;

            _curUpdateState = UpdateState.CheckRemainUpdate;

            // HotUpdateSize holds the megabytes still left from an interrupted hot update.
            // CheckUpdate writes it while downloading and zeroes it on completion, so a non-zero
            // value means a partial update is on disk.
            _hotUpdateSize = 0;
            if (PlayerPrefs.HasKey("HotUpdateSize"))
            {
                _hotUpdateSize = PlayerPrefs.GetFloat("HotUpdateSize");
            }

            //这里检查网络有没有断开
            if (NetManager.GetCurNetType() == NetManager.NetType.None)
            {
                DebugUtil.Log("当前无网络", LogLevel.Dev_Core);
                // With leftovers, the dialog wires only the network-settings action and the player
                // cannot skip. Without leftovers, CancelNoHotUpdate is also passed, so the player
                // can enter with what is installed.
                if (_hotUpdateSize != 0)
                {
                    DebugUtil.Log("上次热更有残留", LogLevel.Dev_Core);
                    GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceSingleBtn, "网络设置", "", "要去【设置】里打开\n移动网络或者WIFI哦~", GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null, null);
                }
                else
                {
                    DebugUtil.Log("上次热更无残留", LogLevel.Dev_Core);
                    GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.SingleBtn, "网络设置", "", "要去【设置】里打开\n移动网络或者WIFI哦~", GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null, CancelNoHotUpdate);
                }
                
                return;
            }

            // With a network present the version check starts at once; nothing above waits for the
            // player.
            CheckHotUpdate();
        }

        /// <summary>
        /// 检查版本号,各种版本的切换
        /// </summary>
        public void CheckHotUpdate()
        {
            LoadingManager.Instance.SetLoadingText("正在和音乐星球通讯中...");
            _curUpdateState = UpdateState.CheckGameVersion;

            // Resets the per-pass state so a repeated call starts from scratch: loader records,
            // download counters, the current loader and the in-memory persistent MD5 document.
            _versionLoaderData.Clear();

            // Stops Update from drawing progress until a download actually begins.
            _isStartHotUpdate = false;

            _curUpdateIndex = 0;
            _updateTotal = 0;
            _updateByte = 0;
            _currentUpdateLoader = null;

            AssetManager.Instance.tempRecordDic.Clear();

            _persistentXmlDoc = new XmlDocument();

            // Loading continues asynchronously through loader callbacks; this method returns
            // before any file is read.
            LoadLocalGameVersion();
        }

        //路径:Streamingpath/Config/GameVersion.txt
        //如果AppData的路径下有GameVersion文件
        //走线上，否则走本地  强更为最高级
        private void LoadLocalGameVersion()
        {
            //检查目录是否存在
            CheckDirectory(FilePath.persistentDataPath + "Config");
            DebugUtil.Log("检查本地更新版本信息 " + FilePath.persistentDataPath + FilePath.gameVersionPath, LogLevel.Dev_Core);
            // CheckPath strips URL prefixes because FileInfo needs a plain file-system path.
            FileInfo gameversionFile = new FileInfo(CheckPath(FilePath.persistentDataPath + FilePath.gameVersionPath));

            // A version file in persistent data is written only by HotUpdateEnd after an update.
            // When it exists it is read first and the bundled file second, and both routes end in
            // LoadLocalGameVersionFinish.
            if (gameversionFile.Exists)
            {
                DebugUtil.Log("加载本地更新版本信息", LogLevel.Dev_Core);
                AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.persistentDataPath + FilePath.gameVersionPath, _versionLoaderData, LoadUpdateGameVersionFinish, false, true, onLoadFail: LoadFail);
            }
            else
            {
                DebugUtil.Log("加载本地原始版本信息:" + _versionLoaderData.Count, LogLevel.Dev_Core);
                var path = FilePath.dataPath + FilePath.gameVersionPath;
                AssetManager.Instance.updateAssetBundle(String.Empty, path, _versionLoaderData, LoadLocalGameVersionFinish, false, true, onLoadFail: LoadFail);
            }
        }


        //加载本地原始包
        private void LoadLocalGameVersionFinish(BaseLoader loader)
        {
            WwwLoader wwwLoader = loader as WwwLoader;
            string version = wwwLoader.downloader.text;
           // The version text is expected as exactly three dot-separated parts, e.g. "3.0.0"; any
           // other count goes to LoadFail and its retry dialog.
           string[] numbers = version.Split('.');
            DebugUtil.Log("本地原始版本信息:" + version, LogLevel.Dev_Core);


            FileInfo gameversionFile = new FileInfo(CheckPath(FilePath.persistentDataPath + FilePath.gameVersionPath));
            // No persistent version file: the bundled parts become the local version outright.
            if (gameversionFile.Exists == false)
            {
                if (numbers != null && numbers.Length == 3)
                {
                    localMainVersion = numbers[0];
                    localCenterVersion = numbers[1];
                    localLastAssetVersion = numbers[2];
                    DebugUtil.Log("本地素材版本号为:" + localLastAssetVersion, LogLevel.Dev_Core);
                    LoadingManager.Instance.SetGameVersion(version);
                }
                else
                {
                    DebugUtil.Log("加载本地游戏版本信息出错", LogLevel.Dev_Core);
                    LoadFail(null);
                    return;
                }
            }
            else
            {
                // Here the statics already hold the persistent version read by
                // LoadUpdateGameVersionFinish. When the main parts match, the persistent values
                // stay in force, e.g. persistent 3.0.15 with bundled 3.0.0 keeps 3.0.15.
                if (numbers != null && numbers.Length == 3)
                {
                    //判断大版本
                    if (localMainVersion != numbers[0])
                    {
                        DebugUtil.Log("大版本不一致，删除本地的热更文件", LogLevel.Dev_Core);
                        localMainVersion = numbers[0];
                        localCenterVersion = numbers[1];
                        localLastAssetVersion = numbers[2];
                        DebugUtil.Log("本地素材版本号为:" + localLastAssetVersion, LogLevel.Dev_Core);

                        DebugUtil.Log("开始删除文件", LogLevel.Dev_Core);
                        LoadingManager.Instance.SetGameVersion(version);
                       string dirPath = CheckPath(FilePath.persistentDataPath);
                        List<FileInfo> fileList = new List<FileInfo>();
                        // Collects every file under persistent data recursively. The checks below
                        // keep paths containing any of the listed FilePath markers, plus the
                        // version file, and delete everything else.
                        FindAllFile(dirPath, ref fileList);
                        try
                        {
                            for (int i = 0; i < fileList.Count; i++)
                            {
                                if (fileList[i].FullName.Contains(FilePath.SongResourceMD5))
                                {
                                    continue;
                                }
                                //保留老的MD5文件夹
                                if (fileList[i].FullName.Contains("Songs/SongResource"))
                                {
                                    continue;
                                }

                                //保留SongResource的热更包
                                if (fileList[i].FullName.Contains(FilePath.SongResourceVersion))
                                {
                                    continue;
                                }
                                //保留钢琴学院资源的版本号文件夹
                                if (fileList[i].FullName.Contains(FilePath.PianoPartnerVersion))
                                {
                                    continue;
                                }
                                //保留钢琴学院资源的MD5文件夹
                                if (fileList[i].FullName.Contains(FilePath.PianoPartnerResourceMD5))
                                {
                                    continue;
                                }
                                //保留钢琴学院资源的Assets文件夹
                                if (fileList[i].FullName.Contains(FilePath.ServerPianoPartnerPath))
                                {
                                    continue;
                                }

                                //保留课外课背景音乐的版本号文件夹
                                if (fileList[i].FullName.Contains(FilePath.PianoSchollBGMVersion))
                                {
                                    continue;
                                }
                                //保留课外课背景音乐的MD5文件夹
                                if (fileList[i].FullName.Contains(FilePath.PianoSchoolBGMResourceMD5))
                                {
                                    continue;
                                }
                                //保留课外课背景音乐的Assets文件夹
                                if (fileList[i].FullName.Contains(FilePath.ServerPianoSchoolBGMPath))
                                {
                                    continue;
                                }
                                //保留某一个文件
                                if (fileList[i].FullName.Equals(gameversionFile.FullName))
                                {
                                    continue;
                                }

                                DebugUtil.Log("删除文件:" + fileList[i].FullName, LogLevel.Dev_Core);
                                fileList[i].Delete();
                            }
                            DebugUtil.Log("删除版本", LogLevel.Dev_Core);
                            // The version file was skipped inside the loop and is deleted only
                            // after every other file has been handled. If an exception stops the
                            // loop, the file stays and the next start repeats this cleanup.
                            gameversionFile.Delete();
                        }
                        catch (Exception ex)
                        {
                            // An exception stops the remaining deletions, but the flow still
                            // continues to the server check below.
                            DebugUtil.LogError(ex.StackTrace, LogLevel.Dev_Core);
                        }
                    }
                }
                else
                {
                    DebugUtil.Log("加载本地游戏版本信息出错", LogLevel.Dev_Core);
                    LoadFail(null);
                    return;
                }
            }
            // Arms a one-shot timeout before the server version request.
            // LoadServerGameVersionFinish cancels it on success; otherwise CheckLoadServerOverTime
            // aborts the loader kept in _onCheckOverTimeLoader.
            Invoke("CheckLoadServerOverTime", _loadOverTime);
            _onCheckOverTimeLoader = AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.serverPathRoot + FilePath.gameVersionPath, _versionLoaderData, LoadServerGameVersionFinish, false, true, onLoadFail: LoadFail);
        }


        //加载有可能存在的更新的包
        private void LoadUpdateGameVersionFinish(BaseLoader loader)
        {
            WwwLoader wwwLoader = loader as WwwLoader;
            string version = wwwLoader.downloader.text;
            string[] numbers = version.Split('.');
            DebugUtil.Log("本地更新版本信息:" + version, LogLevel.Dev_Core);
            // The persistent version goes into the statics before the bundled file is read, so
            // LoadLocalGameVersionFinish can compare the two main parts.
            if (numbers != null && numbers.Length == 3)
            {
                localMainVersion = numbers[0];
                localCenterVersion = numbers[1];
                localLastAssetVersion = numbers[2];
                DebugUtil.Log("本地素材版本号为:" + localLastAssetVersion, LogLevel.Dev_Core);
                LoadingManager.Instance.SetGameVersion(version);
            }
            else
            {
                DebugUtil.Log("加载本地游戏版本信息出错", LogLevel.Dev_Core);
                LoadFail(null);
                return;
            }

            DebugUtil.Log("加载本地原始版本信息", LogLevel.Dev_Core);
            var path = FilePath.dataPath + FilePath.gameVersionPath;
            // Always followed by the bundled version file, whose callback then requests the server
            // version.
            AssetManager.Instance.updateAssetBundle(String.Empty, path, _versionLoaderData, LoadLocalGameVersionFinish, false, true, onLoadFail: LoadFail);
        }

        //加载服务器大版本
        private void LoadServerGameVersionFinish(BaseLoader loader)
        {
            // Stops the pending timeout and drops the loader reference, so the timer has nothing
            // left to abort.
            CancelInvoke("CheckLoadServerOverTime");
            _onCheckOverTimeLoader = null;
            WwwLoader wwwLoader = loader as WwwLoader;
            //记录下来 方便写入本地
            _serverGameVersionByte = wwwLoader.downloader.bytes;

            string serverVersion = wwwLoader.downloader.text;
            string[] numbers = serverVersion.Split('.');
            DebugUtil.Log("服务器版本信息:" + serverVersion, LogLevel.Dev_Core);
            // A malformed server version fails this step; the retry dialog from LoadFail reruns
            // the version check.
            if (numbers != null && numbers.Length == 3)
            {
                _serverMainVersion = numbers[0];
                _serverCenterVersion = numbers[1];
                _serverLastAssetVersion = numbers[2];
                DebugUtil.Log("服务器素材版本号为:" + _serverLastAssetVersion, LogLevel.Dev_Core);
            }
            else
            {
                DebugUtil.Log("服务器版本信息有问题", LogLevel.Dev_Core);
                LoadFail(null);
                return;
            }
            //检查大版本是否更新
            if (_serverMainVersion != localMainVersion)
            {
                CheckUpdateWholePack();
                return;
            }

            //删除可能存在的APK
            DebugUtil.Log("大版本一致,删除可能存在的APK", LogLevel.Dev_Core);
            var apkName = "PianoStar";
            // Checks APK names made of the fixed prefix plus 1 up to the local main version and
            // deletes any the SDK reports present; for main version "3" that is 1, 2 and 3. A
            // non-numeric main part makes TryParse set i to 0, so nothing is checked.
            var j = 0;
            int i = 1;
            int.TryParse(localMainVersion,out i);
            DebugUtil.Log("mainVersion:" + i, LogLevel.Dev_Core);
            while (true)
            {
                j++;
                if (j > i)
                {
                    break;
                }
                apkName = "PianoStar" + j;
                if (GameGlobalSDKSingle.androidSDK.IsExistApk(apkName) == 1)
                {
                    DebugUtil.Log(apkName + "存在，进行删除", LogLevel.Dev_Core);
                    GameGlobalSDKSingle.androidSDK.DeleteApk(apkName);
                }
                else
                {
                    DebugUtil.Log(apkName + "不存在，无法删除", LogLevel.Dev_Core);
                }
            }

            //当前大版本一致，开始加载MD5,查看小版本是否更新
            LoadMD5();
        }


        //当前是下载整包的情况
        private void CheckUpdateWholePack()
        {
            // Set first so a retry, the stall timer and Update all treat the process as a
            // whole-package update.
            _curUpdateState = UpdateState.OnWholeUpdate;
            //检查桌面是否有该包
            DebugUtil.Log("开始大版本更新", LogLevel.Dev_Core);

            //先检测，这个包是否已经存在，存在就直接写下载包，不存在再下载包
            if (GameGlobalSDKSingle.androidSDK.IsExistApk("PianoStar" + _serverMainVersion) == 1)
            {
                DebugUtil.Log("包已经存在,直接安装", LogLevel.Dev_Core);
                GameGlobalSDKSingle.androidSDK.InstallApk("PianoStar" + _serverMainVersion);
            }
            else
            {
                //因为包比较大，因此在下载大版本包的时候，要先检测一下用户是否是当前的网络状况良好
                if (NetManager.GetCurNetType() == NetManager.NetType.None)
                {
                    DebugUtil.Log("当前无网络", LogLevel.Dev_Core);

                    GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceSingleBtn, "网络设置", "", "要去【设置】里打开\n移动网络或者WIFI哦~", GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null, null);
                    return;
                }
                string curNetName = NetManager.GetCurNetName();
                // A size of 0 means the size could not be fetched, and it is handled like a lost
                // network.
                float size = GameGlobalSDKSingle.androidSDK.GetApkSize(FilePath.serverPathRoot + "App/PianoStar.apk");
                if (size == 0)
                {
                    DebugUtil.Log("当前网络状态不佳，没拿到apk的大小", LogLevel.Dev_Core);
                    GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceSingleBtn, "网络设置", "", "要去【设置】里打开\n移动网络或者WIFI哦~", GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null, null);
                    return;
                }
                // Bytes to megabytes, shown to two decimals: 52,428,800 bytes gives 50 MB. Only
                // the mandatory single-button dialog is offered, wired to StartUpdateApk.
                size = size / 1024 / 1024;
                GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceSingleBtn, "马上更新", "",
                    String.Format("星球总部新鲜出炉的资料包\n很多有趣的新内容在等着你哦!\n更新大小:{0}MB\n当前网络:{1}\n是否更新?", Math.Round(size,2), curNetName), StartUpdateApk, null, null);
            }
        }

        //开始更新
        private void StartUpdateApk()
        {
            // Setting _isStartHotUpdate lets Update draw progress from the byte counts that
            // DownLoadGameProgressCallback fills in. The counters are zeroed so the stall check
            // compares against this download only.
            _isStartHotUpdate = true;
            _lastWholePackDownByte = 0;
            _curWholePackDownByte = 0;

            // The first stall check runs after 10 seconds, then every 10; DownLoadGameCallback
            // cancels it when an end code arrives.
            InvokeRepeating("CheckLoadAssetsOverTime", _assetLoadOverTime, _assetLoadOverTime);
            GameGlobalSDKSingle.androidSDK.DownLoadGame(FilePath.serverPathRoot + "App/PianoStar.apk", "PianoStar" + _serverMainVersion);
        }

        //判断是否需要更新
        private void SetFoundUpdate()
        {
            string curNetName = NetManager.GetCurNetName();
            // _updateTotal is the megabyte sum of the queued Size attributes. An unfinished
            // earlier update makes the dialog mandatory; otherwise CancelHotUpdate is wired in.
            // The dialog also appears when nothing was queued, and StartUpdate then finishes at
            // once.
            if (_hotUpdateSize != 0)
            {
                GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceSingleBtn, "马上更新", "",
                        String.Format("星球总部新鲜出炉的资料包\n很多有趣的新内容在等着你哦!\n更新大小:{0}MB\n当前网络:{1}\n是否更新?", Math.Round(_updateTotal,2), curNetName), StartUpdate, null, null);
            }
            else
            {
                GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.SingleBtn, "马上更新", "",
                        String.Format("星球总部新鲜出炉的资料包\n很多有趣的新内容在等着你哦!\n更新大小:{0}MB\n当前网络:{1}\n是否更新?", Math.Round(_updateTotal,2), curNetName), StartUpdate, null, CancelHotUpdate);
            }
        }

        //取消不热更进入游戏
        private void CancelNoHotUpdate()
        {
            DebugUtil.Log("玩家主动取消了热更新，直接进游戏", LogLevel.Dev_Core);
            // NoUpdateSetVersion switches the state to NoHotUpdate straight away, and the
            // game-entry callback given to CheckRemainUpdate becomes its no-update callback.
            _curUpdateState = UpdateState.HotUpdateEnd;
            NoUpdateSetVersion(_updateCallBack);
        }

        //取消更新
        private void CancelHotUpdate()
        {
            DebugUtil.Log("玩家主动取消了热更新，直接进游戏", LogLevel.Dev_Core);
            //已有的热更素材照旧从持久化目录加载
            _persistentDic = xmlToDictionary(_persistentXmlDoc);
            AssetManager.Instance.setVersionDic(_localDic, _persistentDic);

            //我不再去更新
            _curUpdateState = UpdateState.HotUpdateAllDone;
            if (_updateCallBack != null)
            {
                _updateCallBack();
            }
        }

        /// <summary>
        /// 加载MD5  开始检测MD5
        /// </summary>
        private void LoadMD5()
        {
            LoadingManager.Instance.SetLoadingText("钢琴正在调音中...");
            _curUpdateState = UpdateState.CheckMd5;

            //这里检查网络有没有断开
            if (NetManager.GetCurNetType() == NetManager.NetType.None)
            {
                //这里报一个网络断开的错误
                GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceDoubleBtn, "重试", "设置", "要去【设置】里打开\n移动网络或者WIFI哦~", ReStartCurState, GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null);
                return;
            }
            string persistentMd5Path = string.Empty;
            persistentMd5Path = CheckPath(FilePath.persistentDataPath + FilePath.assetsMD5XML);
            FileInfo persistentMd5File = new FileInfo(persistentMd5Path);
            // The persistent MD5 XML is read synchronously from disk, and _isPersistentXmlDoc
            // records whether it existed. Both branches then load the bundled MD5 list as an asset
            // bundle and continue in LoadLocalAssetsListFinish.
            if (persistentMd5File.Exists)
            {
                DebugUtil.Log("加载本地更新素材列表", LogLevel.Dev_Core);
                _persistentXmlDoc.Load(persistentMd5Path);
                _persistentDic = xmlToDictionary(_persistentXmlDoc);
                _isPersistentXmlDoc = true;
                AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.dataPath + FilePath.assetsMD5, _versionLoaderData, LoadLocalAssetsListFinish, false, true, onLoadFail: LoadFail);
            }
            else
            {
                _isPersistentXmlDoc = false;
                DebugUtil.Log("加载本地更新素材列表不存在，加载本地原始素材列表", LogLevel.Dev_Core);
                AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.dataPath + FilePath.assetsMD5, _versionLoaderData, LoadLocalAssetsListFinish, false, true, onLoadFail: LoadFail);
            }
        }


        
        /// <summary>
        /// 有热更素材的情况下   加载素材列表从持久化数据文件夹中  /Config/AssetUpdateMD5.xml
        /// 没有热更素材的情况下  加载素材列表从StreamingAssets文件夹中   /Config/AssetUpdateMD5.xml
        /// </summary>
        private void LoadLocalAssetsListFinish(BaseLoader loader)
        {
            DebugUtil.Log("加载本地更新素材列表完成", LogLevel.Dev_Core);
            WwwLoader wwwLoader = loader as WwwLoader;
            string xmlStr = string.Empty;
            // Takes the text of the first TextAsset in the bundle. If there is none, xmlStr stays
            // empty and LoadXml throws an XmlException.
            UnityEngine.Object[] objs = wwwLoader.LoadAllAssets();
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i] is TextAsset)
                {
                    TextAsset text = (objs[i] as TextAsset);
                    xmlStr = text.text;
                    break;
                }
            }
            _localXmlDoc.LoadXml(xmlStr);
            // Without a persistent list, an empty root document is built so UpdateOk can select
            // /root and downloaded entries have a parent to join.
            if (_isPersistentXmlDoc == false)
            {
                _persistentXmlDoc = new XmlDocument();
                XmlElement root = _persistentXmlDoc.CreateElement("root");
                _persistentXmlDoc.AppendChild(root);
            }

            _localDic = xmlToDictionary(_localXmlDoc);
            // The bundled dictionary is ready before the server list is requested, because
            // Updating falls back to it for URLs that are not in persistent data.
            LoadServerAssetsList();
        }

        /// <summary>
        /// 加载服务器素材包，对比素材MD5,开始热更
        /// </summary>
        private void LoadServerAssetsList()
        {
            // Asset versions are compared as integers, so server "12" beats local "9" where a text
            // comparison would not; int.Parse throws on a non-numeric part. Setting
            // _isSaveGameVersion makes HotUpdateEnd write the server version file afterwards.
            if (int.Parse(_serverLastAssetVersion) > int.Parse(localLastAssetVersion))
            {
                DebugUtil.Log("有更新的版本，加载服务器素材列表", LogLevel.Dev_Core);
                _isSaveGameVersion = true;
                Invoke("CheckLoadServerOverTime", _loadOverTime);
                _onCheckOverTimeLoader = AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.serverPathRoot + FilePath.assetsMD5, _versionLoaderData, LoadServerAssetsListFinish, false, true, onLoadFail: LoadFail);
            }
            else
            {
                DebugUtil.Log("版本相同，不更新", LogLevel.Dev_Core);
                // Nothing newer on the server: the server dictionary mirrors the local state and
                // the flow ends without downloading.
                if (_isPersistentXmlDoc)
                {
                    _serverDic = _persistentDic;
                }
                else
                {
                    _serverDic = _localDic;
                }
                HotUpdateEnd();

            }
        }


        /// <summary>
        /// 加载服务器素材列表成功    解析下载素材
        /// </summary>
        private void LoadServerAssetsListFinish(BaseLoader loader)
        {
            CancelInvoke("CheckLoadServerOverTime");
            DebugUtil.Log("加载服务器热更新列表成功", LogLevel.Dev_Core);
            WwwLoader tempWwwLoader = loader as WwwLoader;
            if (tempWwwLoader != null)
            {
                // Reads the first TextAsset inside the downloaded bundle. If the loader is not a
                // WwwLoader, the document keeps its earlier content.
                UnityEngine.Object[] objs = tempWwwLoader.assetBundle.LoadAllAssets();
                // With no resolver, LoadXml does not fetch external entities or DTDs that the
                // downloaded list may reference.
                _serverXmlDoc.XmlResolver = null;
                for (int i = 0; i < objs.Length; i++)
                {
                    if (objs[i] is TextAsset)
                    {
                        _serverXmlDoc.LoadXml((objs[i] as TextAsset).text);
                        DebugUtil.Log("服务器列表text" + (objs[i] as TextAsset).text,LogLevel.Dev_Core);
                        break;
                    }
                }
            }
            _serverDic = xmlToDictionary(_serverXmlDoc);
            Updating();
        }


        /// <summary>
        /// 热更素材逻辑，对比MD5,进行素材更新
        /// </summary>
        private void Updating()
        {
            DebugUtil.Log("热更新中", LogLevel.Dev_Core);
            // For each server entry, a persistent entry with the same URL takes precedence over
            // the bundled one. An asset is queued when the chosen MD5 differs, or when neither
            // list knows the URL. Example: server MD5 A, persistent B, bundled A queues the asset.
            foreach (VersionXmlNode node in _serverDic.Values)
            {
                bool isUpdate = false;
                if (_isPersistentXmlDoc && _persistentDic.ContainsKey(node.url))
                {
                    VersionXmlNode persistentNode = _persistentDic[node.url];
                    if (persistentNode.md5.Equals(node.md5))
                    {
                        isUpdate = false;
                    }
                    else
                    {
                        isUpdate = true;
                    }

                }
                else if (_localDic.ContainsKey(node.url))
                {
                    if (_localDic[node.url].md5.Equals(node.md5))
                    {
                        isUpdate = false;
                    }
                    else
                    {
                        isUpdate = true;
                    }
                }
                else
                {
                    isUpdate = true;
                }
                if (isUpdate)
                {
                    DebugUtil.Log("_updateDic增加key" + node.url, LogLevel.Dev_Core);
                    // Keyed by URL, so each URL is queued once; its Size is added to the megabyte
                    // total used by SetFoundUpdate and Update.
                    _updateDic[node.url] = node;
                    _updateTotal += node.size;

                    DebugUtil.Log("需要热跟的文件" + node.url + " Size:" + node.size, LogLevel.Dev_Core);
                }
            }
            _curUpdateIndex = 0;
            // Fixes the download order for this pass; _curUpdateIndex walks this array from 0.
            _xmlNoteArr = _updateDic.Values.ToArray();
            
            // Control now waits for the player's choice in the dialog: StartUpdate, or
            // CancelHotUpdate where it is offered.
            SetFoundUpdate();
        }

        /// <summary>
        /// 开始热更
        /// </summary>
        private void StartUpdate()
        {
            _curUpdateState = UpdateState.OnUpdate;

            //开始更新之前，也要进行网络判断！
            if (NetManager.GetCurNetType() == NetManager.NetType.None)
            {
                DebugUtil.Log("当前无网络", LogLevel.Dev_Core);
                GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceSingleBtn, "网络设置", "", "要去【设置】里打开\n移动网络或者WIFI哦~", GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null, null);
                return;
            }
            // With nothing queued, CheckUpdate takes its finish branch at once and still records
            // the server version.
            if (_updateDic.Count > 0)
            {
                UpdateOk();
            }
            else
            {
                CheckUpdate();
            }
        }

        /// <summary>
        /// 热更新开始按钮
        /// </summary>
        private void UpdateOk()
        {
            _isStartHotUpdate = true;
            // _rootVer is the persistent document's root, which LoadLocalAssetsListFinish makes
            // sure exists; finished downloads are recorded under it.
            _rootVer = _persistentXmlDoc.SelectNodes("/root")[0] as XmlElement;
            _isUpdate = true;
            // The first save of progress may happen 5 seconds from now.
            _nextSaveTime = Time.time + 5f;

            _checkOverTimeStartProgress = 0;
            InvokeRepeating("CheckLoadAssetsOverTime", _assetLoadOverTime, _assetLoadOverTime);
            _currentUpdateLoader = AssetManager.Instance.updateAssetBundle(String.Empty,
                    FilePath.serverPathRoot + _xmlNoteArr[_curUpdateIndex].url,
                    _hotUpdateData, UpdateServerAssetFinish, false, true, onLoadFail: LoadFail, isHotUpdate: true);

            // Size is in megabytes, so 1.5 becomes 1,572,864 bytes; Update multiplies the current
            // loader's fractional progress by this figure.
            _curUpdateSize = Mathf.CeilToInt((float)(_xmlNoteArr[_curUpdateIndex].size * 1024 * 1024));
            _onCheckOverTimeLoader = _currentUpdateLoader;
        }

        //热更一个素材下载完回调
        private void UpdateServerAssetFinish(BaseLoader loader)
        {
            WwwLoader wwwLoader = loader as WwwLoader;
            if (wwwLoader.downloader != null)
            {
                // Adds the finished file's bytes to the running total that Update and CheckUpdate
                // use.
                _updateByte += wwwLoader.size;
            }
            string url = _xmlNoteArr[_curUpdateIndex].url;
            // A file that downloaded but could not be stored goes to LoadFail without advancing
            // the index, so a retry fetches it again.
            if (loader.state == DownLoadState.StoreFailure)
            {
                DebugUtil.LogError("本地存储失败:" + url, LogLevel.Dev_Core);
                LoadFail(loader);
                return;
            }

            DebugUtil.Log("加载完成的url ===" + _xmlNoteArr[_curUpdateIndex].url, LogLevel.Dev_Core);
            if (_xmlNoteArr != null && _curUpdateIndex < _xmlNoteArr.Length)
            {
                // Updates the existing entry for this URL, or appends a new asset element with
                // URL, MD5 and Size. The persistent list therefore names only files already
                // stored; CheckUpdate writes it to disk later.
                XmlNodeList childNodeList = _rootVer.ChildNodes;
                bool isFind = false;
                foreach (XmlElement itemElment in childNodeList)
                {
                    if (itemElment.GetAttribute("URL") == url)
                    {
                        itemElment.SetAttribute("MD5", _xmlNoteArr[_curUpdateIndex].md5);
                        itemElment.SetAttribute("Size", _xmlNoteArr[_curUpdateIndex].size.ToString());
                        isFind = true;
                        break;
                    }
                }
                if (isFind == false)
                {
                    XmlElement tempElement = _persistentXmlDoc.CreateElement("asset");
                    XmlAttribute xmlAttributeUrl = _persistentXmlDoc.CreateAttribute("URL");
                    xmlAttributeUrl.Value = url;
                    tempElement.Attributes.Append(xmlAttributeUrl);
                    xmlAttributeUrl = _persistentXmlDoc.CreateAttribute("MD5");
                    xmlAttributeUrl.Value = _xmlNoteArr[_curUpdateIndex].md5;
                    tempElement.Attributes.Append(xmlAttributeUrl);
                    xmlAttributeUrl = _persistentXmlDoc.CreateAttribute("Size");
                    xmlAttributeUrl.Value = _xmlNoteArr[_curUpdateIndex].size.ToString();
                    tempElement.Attributes.Append(xmlAttributeUrl);
                    _rootVer.AppendChild(tempElement);
                }
                _needSave = true;
                // The index moves on only on this success path; the retry paths leave it in place.
                _curUpdateIndex++;
            }


            //继续下载
            CheckUpdate();
        }


        /// <summary>
        /// 检查更新
        /// </summary>
        private void CheckUpdate()
        {
            // Stops the previous download's stall timer; it is armed again below for the next
            // file.
            CancelInvoke("CheckLoadAssetsOverTime");

            bool isFinish = false;
            if (_xmlNoteArr == null || _xmlNoteArr.Length == 0)
            {
                isFinish = true;
                DebugUtil.Log("没有需要更新的内容", LogLevel.Dev_Core);
            }
            else if (_curUpdateIndex >= _xmlNoteArr.Length)
            {
                isFinish = true;
            }
            else
            {
                DebugUtil.Log("剩余热更新数量" + (_xmlNoteArr.Length - _curUpdateIndex), LogLevel.Dev_Core);
            }
            // Finish: the remaining size is zeroed, the server version becomes the local one, and
            // the XML is saved before HotUpdateEnd so the list on disk matches the stored files.
            if (isFinish)
            {
                isFinish = true;
                DebugUtil.Log("热更新完成", LogLevel.Dev_Core);
                _isUpdate = false;
                PlayerPrefs.SetFloat("HotUpdateSize", 0);
                DebugUtil.Log("设置HotUpdateSize：" + 0, LogLevel.Dev_Core);

                //设置最新的版本号
                LoadingManager.Instance.SetGameVersion(_serverMainVersion + "." + _serverCenterVersion + "." + _serverLastAssetVersion);

                localMainVersion = _serverMainVersion;
                localCenterVersion = _serverCenterVersion;
                localLastAssetVersion = _serverLastAssetVersion;
                SaveLocalXmlDoc();
                HotUpdateEnd();
            }
            else
            {
                // Downloaded megabytes, with the first division done in integers: 3,000,000 bytes
                // gives 2,929, then 2.86 MB.
                double tempLoadSize = _updateByte/ 1024 / 1024f;
                //计算热更占用了多少数据
                DebugUtil.Log("设置更新进度", LogLevel.Dev_Core);
                DebugUtil.Log("tempLoadSize: " + tempLoadSize, LogLevel.Dev_Core);
                DebugUtil.Log("_updateTotal:" + _updateTotal,LogLevel.Dev_Core);
                // Progress is saved at most every 5 seconds: the megabytes still left (20 total
                // minus 2.86 stores 17.14) and the XML. Files finished since the last save are
                // absent from the saved list, so after a crash they are compared with the bundled
                // list again.
                if (_needSave && Time.time > _nextSaveTime)
                {
                    PlayerPrefs.SetFloat("HotUpdateSize", (float)Math.Round(_updateTotal - tempLoadSize, 2));
                    DebugUtil.Log("设置HotUpdateSize：" + (float)Math.Round(_updateTotal - tempLoadSize, 2), LogLevel.Dev_Core);
                    SaveLocalXmlDoc();
                }
                DebugUtil.Log("开始下载下一个热更新 _curUpdateIndex:" + _curUpdateIndex, LogLevel.Dev_Core);
                // Rearms the stall check and resets its baseline to 0 for the new file, as
                // UpdateOk does for the first one.
                InvokeRepeating("CheckLoadAssetsOverTime", _assetLoadOverTime, _assetLoadOverTime);
                _checkOverTimeStartProgress = 0;
                _currentUpdateLoader = AssetManager.Instance.updateAssetBundle(String.Empty,
                        FilePath.serverPathRoot + _xmlNoteArr[_curUpdateIndex].url,
                        _hotUpdateData, UpdateServerAssetFinish, false, true, onLoadFail: LoadFail, isHotUpdate: true);
                _curUpdateSize = Mathf.CeilToInt((float)(_xmlNoteArr[_curUpdateIndex].size * 1024 * 1024));
                _onCheckOverTimeLoader = _currentUpdateLoader;
            }
        }

        //保存当前更新的数据
        private void SaveLocalXmlDoc()
        {
            DebugUtil.Log("保存AssetXmlMD5", LogLevel.Dev_Core);
            // The XML and PlayerPrefs are saved together, so the remaining size and the recorded
            // files describe the same moment.
            _persistentXmlDoc.Save(CheckPath(FilePath.persistentDataPath + FilePath.assetsMD5XML));
            DebugUtil.Log("保存PlayerPrefs", LogLevel.Dev_Core);
            PlayerPrefs.Save();
            _needSave = false;
            _nextSaveTime = Time.time + 5f;
        }

        void Update()
        {
            // Runs only while a download is under way. UpdateOk and StartUpdateApk set the flag;
            // HotUpdateEnd and the reset methods clear it.
            if (_isStartHotUpdate)
            {
                _curUpdateFrame++;
                int curSpeed = 0;
                float nowProgress = 0;
                double progressTotal = 0;
                if (_curUpdateState == UpdateState.OnUpdate)
                {
                    if (_currentUpdateLoader != null)
                    {
                        // Bytes so far: finished files plus the current loader's share of its
                        // expected size. The total stays in megabytes, as summed from Size
                        // attributes.
                        nowProgress = _updateByte + _currentUpdateLoader.getProgress() * _curUpdateSize;
                        progressTotal = _updateTotal;
                    }
                }
                else if (_curUpdateState == UpdateState.OnWholeUpdate)
                {
                    // Whole-package figures come from the SDK callback in bytes; only the total is
                    // converted to megabytes here.
                    nowProgress = _curWholePackDownByte;
                    progressTotal = _wholePackSizeByte;
                    progressTotal = (float)Math.Round(progressTotal / 1024 / 1024, 2);
                }
                // Samples every 30 frames, and only when progress has not gone backwards. Speed in
                // KB/s is bytes gained / 1000 × frames per second / 30; e.g. 300,000 bytes over 30
                // frames at 30 fps gives 300 KB/s.
                if (nowProgress >= _lastDownLoadSize && ((_curUpdateFrame - 1) % _refreshSpeedInterval == 0))
                {
                    curSpeed = Mathf.CeilToInt((float)((nowProgress - _lastDownLoadSize) / 1000) * (1 / Time.deltaTime) / _refreshSpeedInterval);
                    _lastDownLoadSize = nowProgress;
                    _lastDownLoadSpeed = curSpeed;
                }
                // Converts to megabytes with two decimals. Below 0.005 MB this rounds to 0, and
                // the method returns before any progress ratio is drawn.
                nowProgress = (float)Math.Round(nowProgress / 1024 / 1024f, 2);
                if (nowProgress <= 0)
                {
                    nowProgress = 0;
                }
                if (nowProgress == 0)
                {
                    LoadingManager.Instance.SetSpeedText("下载速度: 0KB/s");
                    return;
                }
                LoadingManager.Instance.SetProgress((float)(nowProgress / progressTotal));
                LoadingManager.Instance.SetSpeedText("下载速度: " + _lastDownLoadSpeed + "KB/s");
                LoadingManager.Instance.SetDownLoadText("当前进度: " + nowProgress + "MB / " + (float)Math.Round(progressTotal, 2) + "MB");
            }
        }

        //更新结束进入游戏
        private void HotUpdateEnd()
        {
            // Resets the loader dependency record to a single entry before the game starts loading
            // its own assets.
            WwwLoader.loadDependenciseDic.Clear();
            WwwLoader.loadDependenciseDic.Add("firstdependenciseui", true);
            _isStartHotUpdate = false;
            _currentUpdateLoader = null;
            LoadingManager.Instance.SetLoadingText(String.Empty);

            //如果GameVersion有更新，才保存一下
            if (_isSaveGameVersion)
            {
                DebugUtil.Log("保存GameVersion", LogLevel.Dev_Core);
                CreateFile(FilePath.persistentDataPath + FilePath.gameVersionPath, _serverGameVersionByte);
            }

            // With an existing persistent list, the saved file is read back from disk. Otherwise
            // the in-memory document is used: an empty root, or one filled by this update. Either
            // way, AssetManager receives the bundled and persistent dictionaries.
            if (_isPersistentXmlDoc)
            {
                DebugUtil.Log("热更新后设置最新的Xml", LogLevel.Dev_Core);
                _persistentXmlDoc.Load(CheckPath(FilePath.persistentDataPath + FilePath.assetsMD5XML));
                _persistentDic = xmlToDictionary(_persistentXmlDoc);
                AssetManager.Instance.setVersionDic(_localDic, _persistentDic);
            }
            else
            {
                _persistentDic = xmlToDictionary(_persistentXmlDoc);
                AssetManager.Instance.setVersionDic(_localDic, _persistentDic);
            }
            _curUpdateState = UpdateState.HotUpdateAllDone;
            //进入游戏
            if (_updateCallBack != null)
            {
                // The same callback ends CancelHotUpdate, so the game is entered whether or not
                // files were downloaded.
                _updateCallBack();
            }
        }

        /// <summary>
        /// xml映射键值对
        /// </summary>
        public static Dictionary<string, VersionXmlNode> xmlToDictionary(XmlDocument doc)
        {
            // Reads every asset element under the root, keyed by its URL attribute, so with
            // duplicate URLs the later element wins. GetAttribute yields an empty string for a
            // missing attribute, and TryParse then leaves Size at 0. An empty root gives an empty
            // dictionary.
            XmlNodeList tempNodeList = doc.SelectNodes("/root/asset");
            Dictionary<string, VersionXmlNode> tempDic = new Dictionary<string, VersionXmlNode>();
            foreach (XmlNode node in tempNodeList)
            {
                XmlElement element = (XmlElement)node;
                VersionXmlNode item = new VersionXmlNode();
                item.url = element.GetAttribute("URL");
                item.md5 = element.GetAttribute("MD5");
                if (element.GetAttribute("Size") != null)
                {
                    double tempSize = 0;
                    double.TryParse(element.GetAttribute("Size"), out tempSize);
                    item.size = tempSize;
                }
                // Each entry keeps its XmlElement, so it still refers to a node inside the
                // document it came from.
                item.element = element;
                tempDic[item.url] = item;
            }
            return tempDic;
        }


        private void LoadFail(BaseLoader loader)
        {
            // Acts only when there is no loader or its tryLoadNum is 0; otherwise it returns
            // without doing anything. The timeout handlers set tryLoadNum to 0 before calling the
            // failure callback, so they take this branch.
            if (loader == null || loader.tryLoadNum == 0)
            {
                if (loader != null)
                {
                    // The loader is unloaded from the cache that matches the step: hot-update
                    // files are held in _hotUpdateData, version and list files in
                    // _versionLoaderData.
                    if (_curUpdateState == UpdateState.OnUpdate)
                    {
                        AssetManager.Instance.UnloadAssetByUrl(loader.getUrl(false), _hotUpdateData, AssetType.ASSET_BUNDLE, true);
                    }
                    else
                    {
                        AssetManager.Instance.UnloadAssetByUrl(loader.getUrl(false), _versionLoaderData, AssetType.ASSET_BUNDLE, true);
                    }
                }
                // Both timers are stopped so no stale timeout fires while the dialog is shown. Its
                // retry button calls ReStartCurState.
                CancelInvoke("CheckLoadServerOverTime");
                CancelInvoke("CheckLoadAssetsOverTime");
                //在资源加载失败的情况下，将下载资源的速率赋值为0
                if ((_curUpdateState == UpdateState.OnUpdate) || (_curUpdateState == UpdateState.OnWholeUpdate))
                {
                    LoadingManager.Instance.SetSpeedText("下载速度: 0KB/s");
                }
                //弹框重试
                GameLoader.noNetWorkView.SetViewType(NoNetWorkView.ViewType.ForceDoubleBtn, "重试", "设置", "要去【设置】里打开\n移动网络或者WIFI哦~", ReStartCurState, GameGlobalSDKSingle.androidSDK.OpenNetWorkSetting, null);
            }
        }

        //检查服务器文件加载超时的计时器
        private void CheckLoadServerOverTime()
        {
            // Progress below 1 after 10 seconds counts as a timeout. The coroutine is stopped, the
            // request disposed and the cache entry removed, then the failure callback runs with
            // tryLoadNum 0.
            if (_onCheckOverTimeLoader != null && _onCheckOverTimeLoader.getProgress() != 1)
            {
                DebugUtil.Log("加载:" + _onCheckOverTimeLoader.getUrl(false) + "超时啦!", LogLevel.Dev_Core);
                AssetManager.Instance.StopCoroutine(_onCheckOverTimeLoader.loadRoutine);
                if (_onCheckOverTimeLoader.downloader != null)
                {
                    _onCheckOverTimeLoader.downloader.Dispose();
                }
                if (_versionLoaderData.ContainsKey(_onCheckOverTimeLoader.fileName))
                {
                    _versionLoaderData.Remove(_onCheckOverTimeLoader.fileName);
                }
                _onCheckOverTimeLoader.tryLoadNum = 0;
                _onCheckOverTimeLoader.assetFailCallback(_onCheckOverTimeLoader);
                _onCheckOverTimeLoader = null;
            }
            CancelInvoke("CheckLoadServerOverTime");
        }

        //热更新使用的计时器
        private void CheckLoadAssetsOverTime()
        {
            // Whole package: the byte count must grow between ticks. On a stall the SDK download
            // is stopped, and any end code it then reports goes to DownLoadGameCallback.
            if (_curUpdateState == UpdateState.OnWholeUpdate)
            {
                if (_curWholePackDownByte > _lastWholePackDownByte)
                {
                    DebugUtil.Log("整包更新未超时，继续检测", LogLevel.Dev_Core);
                    _lastWholePackDownByte = _curWholePackDownByte;
                }
                else
                {
                    DebugUtil.Log("整包更新超时啦，结束下载", LogLevel.Dev_Core);
                    CancelInvoke("CheckLoadAssetsOverTime");
                    GameGlobalSDKSingle.androidSDK.StopDownLoadGame();
                }
            }
            else
            {
                // Asset download: the loader's fraction must exceed the value recorded at the
                // previous tick, which starts at 0 for each file. For example, 0.4 and then 0.4
                // again ten seconds later is a timeout. A finished or missing loader just stops
                // the timer.
                if ((_onCheckOverTimeLoader != null) && (_onCheckOverTimeLoader.getProgress() != 1))
                {
                    float curProgress = _onCheckOverTimeLoader.getProgress();
                    if (curProgress > _checkOverTimeStartProgress)
                    {
                        DebugUtil.Log(_onCheckOverTimeLoader.getUrl(false) + "未超时，继续检测", LogLevel.Dev_Core);
                        _checkOverTimeStartProgress = curProgress;
                    }
                    else
                    {
                        DebugUtil.Log(_onCheckOverTimeLoader.getUrl(false) + "超时啦!", LogLevel.Dev_Core);
                        if (_onCheckOverTimeLoader.downloader != null)
                        {
                            _onCheckOverTimeLoader.downloader.Dispose();
                        }
                        AssetManager.Instance.StopCoroutine(_onCheckOverTimeLoader.loadRoutine);
                        if (_hotUpdateData.ContainsKey(_onCheckOverTimeLoader.fileName))
                        {
                            _hotUpdateData.Remove(_onCheckOverTimeLoader.fileName);
                        }
                        _onCheckOverTimeLoader.tryLoadNum = 0;
                        _onCheckOverTimeLoader.assetFailCallback(_onCheckOverTimeLoader);
                        _onCheckOverTimeLoader = null;
                        // Clearing _currentUpdateLoader stops Update from reading progress from
                        // the aborted loader.
                        _currentUpdateLoader = null;
                        CancelInvoke("CheckLoadAssetsOverTime");
                    }
                }
                else
                {
                    CancelInvoke("CheckLoadAssetsOverTime");
                }
            }
            // Written on every tick; Update replaces it with the last sampled speed on the next
            // frame with non-zero progress.
            LoadingManager.Instance.SetSpeedText("下载速度: 0KB/s");
        }

        #region 检验文件是否存在  如果不存在则创建
        /// <summary>
        /// 检验文件夹是否存在 / 
        /// </summary>
        /// <param name="path"></param>
        public static void CheckDirectory(string path)
        {
            // Strips URL prefixes first, because DirectoryInfo needs a plain path.
            // DirectoryInfo.Create also creates any missing parent directories.
            path = CheckPath(path);
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            if (dirInfo.Exists == false)
            {
                dirInfo.Create();
            }
        }
        #endregion

        #region 检验路径是否有前缀    有的话去掉
        public static string CheckPath(string path)
        {
            string result = path.Replace("jar:file:///", string.Empty).Replace("file:///", string.Empty);
            return result;
        }
        #endregion

        #region 获取时间戳
        //获取时间戳
        private string GetTimeStatmp()
        {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds to the nearest
            // second, with ties going to even.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
        #endregion

        #region 检验文件是否存在  如果不存在则创建
        /// <summary>
        /// 创建新文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static bool CreateFile(string path, byte[] bytes)
        {
            path = CheckPath(path);
            Stream fileStream = null;
            // The folder is everything before the last '/', so the path must contain one.
            // Otherwise LastIndexOf returns -1 and Substring throws before the try block.
            string folderPath = path.Substring(0, path.LastIndexOf("/"));

            bool success = false;

            try
            {
                //检验父类目录是否存在
                CheckDirectory(folderPath);

                FileInfo fileInfo = new FileInfo(path);
                // FileMode.Create replaces an existing file with the new bytes.
                fileStream = new FileStream(fileInfo.FullName, FileMode.Create, FileAccess.Write);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Flush();
                success = true;
            }
            catch (IOException ex)
            {
                // Only IOException becomes a false result; other exceptions propagate after the
                // finally block closes the stream.
                DebugUtil.LogError("写文件失败:" + ex.Message, LogLevel.Dev_Core);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }

            return success;
        }
        #endregion

        #region 整包更新

        //SDK提供下载进度的回调
        private void DownLoadGameProgressCallback(string percent)
        {
            // Expects "current/total" in bytes, e.g. "1048576/52428800". Unparsable parts become
            // 0, and any other shape leaves the previous values untouched.
            string[] temp = percent.Split('/');
            if (temp != null && temp.Length == 2)
            {
                float curWholePackSize = 0;
                float wholePackSize = 0;
                float.TryParse(temp[0], out curWholePackSize);
                float.TryParse(temp[1], out wholePackSize);

                _curWholePackDownByte = curWholePackSize;
                _wholePackSizeByte = wholePackSize;
            }
        }

        //SDK提供状态码的回调
        private void DownLoadGameCallback(string code)
        {
            // Stops the stall check first. Failure and cancellation call ReStartCurState, which
            // maps the OnWholeUpdate state back to CheckUpdateWholePack.
            CancelInvoke("CheckLoadAssetsOverTime");
            if (code == APK_DOWNLOAD_SUCCESS)
            {
                DebugUtil.Log("apk下载成功,现在开始安装", LogLevel.Dev_Core);
                Application.Quit();
            }
            else if (code == APK_DOWNLOAD_FAIL)
            {
                DebugUtil.Log("apk下载失败", LogLevel.Dev_Core);
                ReStartCurState();
            }
            else if (code == APK_CANCEL_DOWNLOAD_SUCCESS)
            {
                DebugUtil.Log("apk取消下载成功", LogLevel.Dev_Core);
                ReStartCurState();
            }
        }

        //搜寻某个文件
        private void FindAllFile(string dirPath, ref List<FileInfo> fileList)
        {
            // Depth-first: a directory's files are added before its subdirectories are walked. A
            // missing directory adds nothing.
            if (Directory.Exists(dirPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                fileList.AddRange(dirInfo.GetFiles());
                DirectoryInfo[] dirInfoArray = dirInfo.GetDirectories();
                if (dirInfoArray != null && dirInfoArray.Length > 0)
                {
                    for (int i = 0, len = dirInfoArray.Length; i < len; i++)
                    {
                        FindAllFile(dirInfoArray[i].FullName, ref fileList);
                    }
                }
            }
        }

        #endregion

        //监听游戏位置状态
        private void OnApplicationFocus(bool state)
        {
            // Forwards focus changes to the shared no-network dialog.
            GameLoader.noNetWorkView.OnApplicationFocus(state);
        }

        /// <summary>
        /// 不热更的状态下的setversion
        /// </summary>
        /// <param name="updateCallBack"></param>
        public void NoUpdateSetVersion(HotUpdateCallBack updateCallBack)
        {
            // Makes the same resets as CheckHotUpdate but contacts no server: it loads the local
            // MD5 lists and version file, then enters the game.
            _curUpdateState = UpdateState.NoHotUpdate;

            _versionLoaderData.Clear();

            _isStartHotUpdate = false;

            _curUpdateIndex = 0;
            _updateTotal = 0;
            _updateByte = 0;
            _currentUpdateLoader = null;

            AssetManager.Instance.tempRecordDic.Clear();

            _persistentXmlDoc = new XmlDocument();

            DebugUtil.Log("选择了不热更的流程", LogLevel.Dev_Core);
            // Stored so ReStartCurState can rerun this path from the NoHotUpdate state.
            _noUpdateCallBack = updateCallBack;

            //加载持久化数据下的资源序列

            string persistentMd5Path = string.Empty;
            persistentMd5Path = CheckPath(FilePath.persistentDataPath + FilePath.assetsMD5XML);

            FileInfo persistentMd5File = new FileInfo(persistentMd5Path);
            // The persistent list, if any, is read synchronously. In both branches the bundled MD5
            // bundle is loaded next and handled by LoadAssetsNoUpdate.
            if (persistentMd5File.Exists)
            {
                DebugUtil.Log("热更过", LogLevel.Dev_Core);
                _persistentXmlDoc.Load(persistentMd5Path);
                _persistentDic = xmlToDictionary(_persistentXmlDoc);
                AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.dataPath + FilePath.assetsMD5, _versionLoaderData, LoadAssetsNoUpdate, false, true, onLoadFail: LoadFail);
            }
            else
            {
                DebugUtil.Log("没热更过", LogLevel.Dev_Core);
                AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.dataPath + FilePath.assetsMD5, _versionLoaderData, LoadAssetsNoUpdate, false, true, onLoadFail: LoadFail);
            }
        }

        void LoadAssetsNoUpdate(BaseLoader loader)
        {
            WwwLoader tempWwwLoader = loader as WwwLoader;
            // As in LoadLocalAssetsListFinish, the first TextAsset holds the bundled list, and an
            // empty string makes LoadXml throw.
            UnityEngine.Object[] objs = tempWwwLoader.LoadAllAssets();
            string xmlStr = string.Empty;
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i] is TextAsset)
                {
                    TextAsset text = (objs[i] as TextAsset);
                    xmlStr = text.text;

                    break;
                }
            }
            _localXmlDoc.LoadXml(xmlStr);
         
            _localDic = xmlToDictionary(_localXmlDoc);

            // When no persistent list has been loaded, an empty root document is built, so
            // AssetManager receives an empty dictionary rather than null.
            if (_persistentDic == null)
            {
                XmlElement root = _persistentXmlDoc.CreateElement("root");
                _persistentXmlDoc.AppendChild(root);
                _persistentDic = xmlToDictionary(_persistentXmlDoc);
            }

            AssetManager.Instance.setVersionDic(_localDic, _persistentDic);

            //================那么现在是准备检查版本号

            //检查目录是否存在
            CheckDirectory(FilePath.persistentDataPath + "Config");
            DebugUtil.Log("检查本地更新版本信息 " + FilePath.persistentDataPath + FilePath.gameVersionPath, LogLevel.Dev_Core);
            // The persistent version file is preferred when present, otherwise the bundled one;
            // both go to NoUpdateLoadGameVersion.
            var gameversionFile = new FileInfo(CheckPath(FilePath.persistentDataPath + FilePath.gameVersionPath));
            {
                if (gameversionFile.Exists)
                {
                    DebugUtil.Log("加载本地更新版本信息", LogLevel.Dev_Core);
                    AssetManager.Instance.updateAssetBundle(String.Empty, FilePath.persistentDataPath + FilePath.gameVersionPath, _versionLoaderData, NoUpdateLoadGameVersion, false, true, onLoadFail: LoadFail);
                }
                else
                {
                    DebugUtil.Log("加载本地原始版本信息", LogLevel.Dev_Core);
                    var path = FilePath.dataPath + FilePath.gameVersionPath;
                    AssetManager.Instance.updateAssetBundle(String.Empty, path, _versionLoaderData, NoUpdateLoadGameVersion, false, true, onLoadFail: LoadFail);
                }
            }

        }

        //读取游戏内版本号
        private void NoUpdateLoadGameVersion(BaseLoader loader)
        {
            WwwLoader wwwLoader = loader as WwwLoader;
            string version = wwwLoader.downloader.text;
            string[] numbers = version.Split('.');
            DebugUtil.Log("本地更新版本信息:" + version, LogLevel.Dev_Core);
            // With three parts the statics are set and the game is entered through
            // _noUpdateCallBack. A malformed version reruns this whole no-update path, because the
            // state is still NoHotUpdate.
            if (numbers != null && numbers.Length == 3)
            {
                localMainVersion = numbers[0];
                localCenterVersion = numbers[1];
                localLastAssetVersion = numbers[2];
                DebugUtil.Log("本地素材版本号为:" + localLastAssetVersion, LogLevel.Dev_Core);
                LoadingManager.Instance.SetGameVersion(version);

                _curUpdateState = UpdateState.HotUpdateAllDone;
                if (_noUpdateCallBack != null)
                {
                    _noUpdateCallBack();
                }
            }
            else
            {
                //有问题则直接重新开始
                ReStartCurState();
            }
        }
    }
}
