/*
 * Loads Unity assets through cached loader objects and releases them again. AssetManager, a
 * component attached to the scene object named "UI Root", keeps each loader in a dictionary keyed
 * by file name. A repeat request reuses that loader and only attaches callbacks or reports its
 * outcome. Bundle loads wait in a queue that starts one coroutine at a time, and the loader's own
 * finish and fail callbacks retry it or free the slot; Resources and effect loads run
 * synchronously at once. A half-second timer polls loaders for time-outs and routes them into the
 * fail path, and LoadAssetBundleMainFest reads the main manifest and gathers every bundle's direct
 * dependencies into WwwLoader.allDependencises.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins;
using com.loader;


namespace com.loader
{
    /// <summary>
    /// Signature shared by finish, fail and timeout callbacks; each receives the loader that raised
    /// it, except the manifest completion, which passes null.
    /// </summary>
    public delegate void LoadAssetFinish(BaseLoader loader);

    /// <summary>
    /// Loader lifecycle; when a cached loader is requested again, loadAsset treats Stored like
    /// Loaded and StoreFailure like LoadFailure.
    /// </summary>
    public enum DownLoadState
    {
        Init,
        Loading,
        Loaded,
        LoadFailure,
        Stored,
        StoreFailure
    }

    /// <summary>
    /// Chooses which loader class loadAsset builds: WwwLoader, ResourcesLoader or EffectLoader.
    /// </summary>
    public enum AssetType
    {
        ASSET_BUNDLE,
        RESOURCES,
        EFFECT
    }

    /// <summary>
    /// Value type of the old and new version dictionaries; loadAssetBundle consults only their
    /// keys, not these fields.
    /// </summary>
    public class VersionXmlNode
    {
        public string url;
        public string md5;
        public double size;
        public System.Xml.XmlElement element;
    }

    public class AssetManager : MonoBehaviour
    {
        private static volatile AssetManager _instance;
        /// <summary>
        /// Number of queued bundle loads allowed to run at once; with 1, loadNextAsset starts the
        /// next queued loader only after the running one finishes or gives up.
        /// </summary>
        private int _maxLoaderCount = 1;
        /// <summary>
        /// Slots in use: raised when loadNextAsset starts a queued loader, lowered when a finish or
        /// final failure passes that loader back in.
        /// </summary>
        private int _currentLoaderCount = 0;
        public static AssetBundleManifest assetManiFest;
        public static AssetBundleManifest effectManiFest;
        /// <summary>
        /// Attaches the manager to the "UI Root" object, so its coroutines and repeating timer run
        /// only while that object is active.
        /// </summary>
        private static AssetManager createInstance() 
        {
            GameObject gameObject =GameObject.Find("UI Root");
            _instance = gameObject.AddComponent<AssetManager>();
            return _instance;
        }

        /// <summary>
        /// 新旧版本定义字典
        /// </summary>
        public void setVersionDic(Dictionary<string, VersionXmlNode> oldVersionDic, Dictionary<string, VersionXmlNode> newVersionDic) 
        {
            // Both dictionaries must be given; a call with either one null leaves the previous
            // pair in place.
            if (oldVersionDic != null && newVersionDic != null)
            {
                DebugUtil.Log("设置VersionDic", DebugUtil.FILTER_MODULE);
                this.oldVersionDic = oldVersionDic;
                this.newVersionDic = newVersionDic;
            }
        }

        public static AssetManager Instance 
        { 
            get
            {
                // Created lazily on first access, including the access CheckOutTime makes.
                if (_instance == null)
                {
                    _instance = createInstance();
                }
                return _instance;
            }
        }
        public static string apkVersion = "1.0.0.0";//安装包的版本号
        public static string assetsVersion = "1.0.0.0";//资源版本号
        public static string noticeVersion = "1.0.0.0";//公告版本号
        public Dictionary<string,VersionXmlNode> oldVersionDic { get; private set; }
        public Dictionary<string, VersionXmlNode> newVersionDic { get; private set; }
        private LoadAssetFinish loadManiFestCompelteCallBack;
        public BaseLoader currentLoader { get; private set; }
		/// <summary>
		/// Polled by ForLoaderTimeUpdate; entries leave it only when they time out.
		/// </summary>
		public List<BaseLoader> timeUpdateLoader = new List<BaseLoader>();//用于计时更新 
        /// <summary>
        /// Shared cache used whenever a caller passes a null dictionary.
        /// </summary>
        public Dictionary<string,BaseLoader> tempRecordDic = new Dictionary<string, BaseLoader>();

        //音乐扩展名
        public static readonly string KEY_EXTENSION = "wav";
        //新手音乐扩展名
        public static readonly string MIDI_EXTENSION = "mid";
        public static readonly string OGG_EXTENSION = "ogg";
        //宠物控制扩展名
        public static readonly string PET_CONTROL_EXTENSION = "controller";

        /// <summary>
        /// 加载的状态，表示是否存在
        /// </summary>
        public static int loadingState = 1;


        public void LoadAssetBundleMainFest(LoadAssetFinish loadFinish)
        {
            loadManiFestCompelteCallBack = loadFinish;
            // Queued rather than immediate, with unload true; the cache key becomes
            // FilePath.AssetPath + "Asset".
            loadAssetBundle(FilePath.AssetPath, "Asset", null, LoadMainFestCallBack, false, true, null, null);
        }
        private void LoadMainFestCallBack(BaseLoader loader)
        {
            AssetBundle bundle = (loader as WwwLoader).assetBundle;
            var allAsset = bundle.LoadAllAssets();
            // The first asset of the manifest bundle is taken as the manifest; the cast gives null
            // if it is something else.
            assetManiFest = allAsset[0] as AssetBundleManifest;
            string[] names = assetManiFest.GetAllAssetBundles();
            for (int i = 0, length = names.Length; i < length; i++)
            {
                string[] allDependencise = assetManiFest.GetDirectDependencies(names[i]);
                for (int index = 0, count = allDependencise.Length; index < count; index++)
                {
                    // Many bundles share dependencies, so each name is added only once.
                    if (!WwwLoader.allDependencises.Contains(allDependencise[index]))
                    {
                        WwwLoader.allDependencises.Add(allDependencise[index]);
                    }
                }
            }
            if (assetManiFest != null)
            {
                // Passes null instead of the loader, so callers read the result from the manifest
                // statics.
                loadManiFestCompelteCallBack(null);
            }
        }

        /// <summary>
        /// Returns the cached loader for fileName or builds, registers and starts a new one,
        /// choosing synchronous, immediate or queued start by type and flags.
        /// </summary>
        public BaseLoader loadAsset(string path, string fileName, Dictionary<string, BaseLoader> assetsDic, LoadAssetFinish callBack = null, AssetType type = AssetType.ASSET_BUNDLE, bool immediately = false, bool unload = false, LoadAssetFinish failCallBack = null, bool storeLocal = false, LoadAssetFinish otherCallBack = null, float outOfTimeLength = float.MaxValue, string extension = "")
        {
            if (assetsDic == null)
            {
                assetsDic = tempRecordDic;
            }
            if (assetsDic.ContainsKey(fileName))
            {
                BaseLoader loader = assetsDic[fileName];
                // With no callback, a cached loader is returned as is: its state is not checked
                // and a failed entry stays in the dictionary.
                if (callBack != null)
                {
                    if (loader.state == DownLoadState.Loaded || loader.state == DownLoadState.Stored)
                    {
                        callBack(loader);
                        if (otherCallBack != null)
                        {
                            otherCallBack(loader);
                        }
                    }
                    else if (loader.state == DownLoadState.LoadFailure || loader.state == DownLoadState.StoreFailure)
                    {
                        // Dropping the failed entry lets the next request for this name build a
                        // fresh loader.
                        assetsDic.Remove(fileName);
                        if (failCallBack != null)
                        {
                            failCallBack(loader);
                        }
                    }
                    else
                    {
                        // Still loading: these callbacks join the multicast delegate and fire
                        // after the original requester's.
                        loader.assetFinishCallback += callBack;
                        if (otherCallBack != null)
                        {
                            loader.assetFinishCallback += otherCallBack;
                        }
                    }
                }
                return loader;
            }
            if (type == AssetType.ASSET_BUNDLE)
            {
                // Only the bundle loader receives storeLocal, unload, the dictionary and the
                // timeout length; the other two loaders take just the path and name, plus the
                // extension for Resources.
                assetsDic.Add(fileName, new WwwLoader(path, fileName, storeLocal,unload,assetsDic,outOfTimeLength));
            }
            else if (type == AssetType.RESOURCES)
            {
                assetsDic.Add(fileName, new ResourcesLoader(path, fileName,extension));
            }
            else if (type == AssetType.EFFECT)
            {
                assetsDic.Add(fileName, new EffectLoader(path, fileName));
            }
            // Kept apart from currentLoader, which a dependency load started below replaces.
            BaseLoader newLoader = currentLoader = assetsDic[fileName];
            if (callBack != null)
            {
                currentLoader.assetFinishCallback += callBack;
            }

            if (otherCallBack != null)
            {
                currentLoader.assetFinishCallback += otherCallBack;
            }

            if (failCallBack != null)
            {
                currentLoader.assetFailCallback += failCallBack;
            }

            // The Resources and effect overrides are plain methods, so calling them loads at once
            // and fires the finish callback before loadAsset returns; their null result is never
            // given to StartCoroutine.
            if (type == AssetType.RESOURCES)
            {
                currentLoader.loadAsset();
            }
            else if (type == AssetType.EFFECT)
            {
                currentLoader.loadAsset();
            }
            else if (immediately)
            {
                // Bypasses the queue and its slot count; the routine is stored so CheckOutTime can
                // stop it.
                StartCoroutine(currentLoader.loadRoutine = currentLoader.loadAsset());
            }
            else
            {
                // Added after the caller's callbacks, so the caller hears the result before the
                // queue advances or retries.
                currentLoader.assetFinishCallback += loadNextAsset;
                currentLoader.assetFailCallback += loadFailAsset;
                _waitList.Add(currentLoader);
                // Called with null because nothing has finished; it only starts work if a slot is
                // free.
                loadNextAsset(null);
            }
            return newLoader;
        }

        /// <summary>
        /// First-in, first-out list of bundle loaders not yet started.
        /// </summary>
        private List<BaseLoader> _waitList = new List<BaseLoader>();

        /// <summary>
        /// Picks the storage root for a bundle from the version dictionaries, then caches it under
        /// the root-less name path + fileName.
        /// </summary>
        public WwwLoader loadAssetBundle(string path,string fileName,Dictionary<string,BaseLoader> assetDic = null,LoadAssetFinish callBack = null,bool immediately = false,bool unload = false,LoadAssetFinish failCallBack = null,LoadAssetFinish otherCallBack = null)
        {
            string url = path + fileName;
            if (oldVersionDic != null && newVersionDic != null)
            {
                // A name missing from the old list (new file) or present in the new list (changed
                // file) is read from the persistent data path; e.g. "ui/main" listed in
                // newVersionDic loads from persistentDataPath, and without version dictionaries it
                // loads from dataPath.
                if (!oldVersionDic.ContainsKey(url) || newVersionDic.ContainsKey(url))
                {
                    DebugUtil.Log("加载新的位置" + url , DebugUtil.FILTER_MODULE);
                    return loadAsset(FilePath.persistentDataPath, url, assetDic, callBack, AssetType.ASSET_BUNDLE, immediately, unload, failCallBack, false, otherCallBack) as WwwLoader;
                }
            }
            return loadAsset(FilePath.dataPath,url,assetDic,callBack,AssetType.ASSET_BUNDLE,immediately,unload,failCallBack,false,otherCallBack) as WwwLoader;
        }

        /// <summary>
        /// Loads from the given path with no version lookup; isHotUpdate becomes the loader's
        /// storeLocal flag.
        /// </summary>
        public WwwLoader updateAssetBundle(string path, string fileName, Dictionary<string, BaseLoader> assetDic = null, LoadAssetFinish callBack = null, bool immediately = false, bool unload = false, LoadAssetFinish onLoadFail = null, bool isHotUpdate = false)
        {
            return loadAsset(path, fileName, assetDic, callBack, AssetType.ASSET_BUNDLE, immediately, unload, onLoadFail, isHotUpdate) as WwwLoader;
        }

        /// <summary>
        /// Synchronous Resources load; unLoad is handed on but the Resources loader never reads it.
        /// </summary>
        public ResourcesLoader loadResources(string path, string fileName, Dictionary<string, BaseLoader> assetDic, LoadAssetFinish callBack = null, bool unLoad = false, string extension = "")
        {
            return loadAsset(path,fileName,assetDic,callBack,AssetType.RESOURCES,false, unLoad,null,false,null,float.MaxValue,extension) as ResourcesLoader;
        }

        /// <summary>
        /// Fail handler on queued loaders: restarts the load while retries remain, otherwise gives
        /// up and frees the queue slot.
        /// </summary>
        private void loadFailAsset(BaseLoader loader) 
        {
            if (loader.tryLoadNum > 0)
            {
                loader.tryLoadNum--;
                // The restarted attempt keeps the slot, so the pump below passes null and the
                // count is not lowered.
                StartCoroutine(loader.loadRoutine = loader.loadAsset());
                loadNextAsset(null);
            }
            else
            {
                // Clears every fail handler, including the caller's, so a later timeout on this
                // loader calls nothing.
                loader.assetFailCallback = null;
                loadNextAsset(loader);
            }
        }

        /// <summary>
        /// Queue pump: a non-null loader means one running load ended and its slot is released, and
        /// queued loaders are then started while slots remain.
        /// </summary>
        private void loadNextAsset(BaseLoader loader)
        {
            if (loader != null)
                _currentLoaderCount--;

            if (_waitList.Count > 0 && _currentLoaderCount < _maxLoaderCount)
            {
                BaseLoader nextLoader = _waitList[0];
                StartCoroutine(nextLoader.loadRoutine = nextLoader.loadAsset());
                _waitList.RemoveAt(0);
                _currentLoaderCount++;
                // Recursion stops once the slots are full or the queue is empty; with one slot
                // this is at most one extra check.
                loadNextAsset(null);
            }
        }

        /// <summary>
        /// Strips both root paths so a full location matches the root-less keys loadAssetBundle
        /// creates; e.g. dataPath + "ui/main" becomes "ui/main".
        /// </summary>
        public void UnloadAssetWithoutLocation(string path, string fileName, Dictionary<string, BaseLoader> assetDic , AssetType type = AssetType.ASSET_BUNDLE , bool unload = false )
        {
            if (assetDic == null)
            {
                assetDic = tempRecordDic;
            }
            string url = path + fileName;
            url = url.Replace(FilePath.dataPath,string.Empty).Replace(FilePath.persistentDataPath,string.Empty);
            UnloadAssetByUrl(url,assetDic,type,unload);
            UnloadAssetByUrl(url,assetDic,type,unload);
        }

        /// <summary>
        /// Unlike UnloadAssetWithoutLocation, the key is path + fileName as given, and a null
        /// dictionary is resolved inside UnloadAssetByUrl.
        /// </summary>
        public void unloadAsset(string path, string fileName, Dictionary<string, BaseLoader> assetDic, AssetType type = AssetType.ASSET_BUNDLE, bool unload = false)
        {
            string url = path + fileName;
            UnloadAssetByUrl(url, assetDic, type, unload);
        } 

        public void UnloadAssetByDic(Dictionary<string,BaseLoader> assetDic,AssetType type = AssetType.ASSET_BUNDLE,bool unload = false)
        {
            if(assetDic != null && assetDic.Count > 0)
            {
                // Keys are copied first because UnloadAssetByUrl removes entries, and changing a
                // Dictionary while enumerating it throws.
                List<string>keyList = new List<string>(assetDic.Keys);
                foreach(string key in keyList)
                {
                    UnloadAssetByUrl(key,assetDic,type,unload);
                }
            }
        }

     
        /// <summary>
        /// Unloads each listed key from one dictionary; a null or empty list does nothing.
        /// </summary>
        public void UnloadAssetByList(Dictionary<string,BaseLoader> assetDic,List<string>assetList,AssetType type = AssetType.ASSET_BUNDLE,bool unload = false)
        {
            if(assetList != null && assetList.Count > 0)
            {
                foreach(string url in assetList)
                {
                    UnloadAssetByUrl(url,assetDic,type,unload);
                }
            }
        }

        /// <summary>
        /// Removes one cache entry and, for a bundle loader whose bundle has loaded, unloads that
        /// bundle.
        /// </summary>
        public void UnloadAssetByUrl(string url,Dictionary<string,BaseLoader> assetDic,AssetType type = AssetType.ASSET_BUNDLE,bool unload = false)
        {
            DebugUtil.Log("释放：" + url, DebugUtil.FILTER_WWW);
            if (assetDic == null)
            {
                assetDic = tempRecordDic;
            }
            if (assetDic.ContainsKey(url))
            {
                WwwLoader wwwLoader = assetDic[url] as WwwLoader;
                // The entry is removed even when it is not a bundle loader or its bundle has not
                // loaded yet, so a later request starts over.
                assetDic.Remove(url);
                DebugUtil.Log("素材彻底释放前奏：" + url, DebugUtil.FILTER_MODULE);
                if (wwwLoader != null && wwwLoader.assetBundle != null)
                {
                    // In Unity, Unload(true) also destroys objects loaded from the bundle, while
                    // false frees only the bundle itself.
                    wwwLoader.assetBundle.Unload(unload);
                    DebugUtil.Log("素材彻底释放完毕：" + url, DebugUtil.FILTER_MODULE);
                }
            }
            else
            {
                DebugUtil.Log("素材彻底释放有问题：" + url, DebugUtil.FILTER_MODULE);
            }
        }

        /// <summary>
        /// Drops queued loaders without starting them; they keep their dictionary entries in their
        /// current state, and running loads keep their slot.
        /// </summary>
        public void ClearWaitList()
        {
            _waitList.Clear();
        }

        /// <summary>
        /// Unloads every cached entry whose key contains path, except names in the keep list; a
        /// null or empty list keeps nothing.
        /// </summary>
        public void unloadUnUseByPath(string path,List<string>list = null,Dictionary<string,BaseLoader> assetDic = null)
        {
            if (assetDic == null)
            {
                assetDic = tempRecordDic;
            }
            List<string> keys = new List<string>();
            foreach (string key in assetDic.Keys)
            {
                keys.Add(key);
            }
            for (int i = 0,count = keys.Count;i < count ; i++)
            {
                // Substring match, so "ui" also matches "build/ui_x".
                if (keys[i].Contains(path))
                {
                    if (list != null && list.Count != 0)
                    {
                        // The keep list holds root-less names, so each key is stripped of both
                        // roots before the lookup.
                        if (!list.Contains(keys[i].Replace(FilePath.dataPath, string.Empty).Replace(FilePath.persistentDataPath, string.Empty)))
                        {
                            UnloadAssetWithoutLocation(keys[i], string.Empty, assetDic);
                        }
                    }
                    else
                    {
                        UnloadAssetWithoutLocation(keys[i], string.Empty, assetDic);
                    }
                }
            }
        }

        /// <summary>
        /// CHARACTER and UI assets use the main manifest; every other type gets null, and
        /// effectManiFest is not returned here.
        /// </summary>
        public static AssetBundleManifest GetCorrelationManiFest(WwwLoader.AssetType assetType)
        {
            if (assetType == WwwLoader.AssetType.CHARACTER || assetType == WwwLoader.AssetType.UI)
            {
                return assetManiFest;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Polls every half second starting now; each further call adds another repeating poll.
        /// </summary>
        public void StartLoaderTimeUpdate()
        {
            InvokeRepeating("ForLoaderTimeUpdate", 0, 0.5F);
        }

        /// <summary>
        /// Checks each timed loader, then takes the timed-out ones off the list, resets their flags
        /// and fires their fail callbacks.
        /// </summary>
        public void ForLoaderTimeUpdate()
        {
            // Timed-out loaders are gathered first because removing from timeUpdateLoader while
            // enumerating it would throw.
            List<BaseLoader> outOfTimeList = null;
            foreach (BaseLoader loader in timeUpdateLoader)
            {
                loader.CheckOutTime();
                if (loader.outOfTime)
                {
                    if(outOfTimeList == null)
                    {
                        outOfTimeList = new List<BaseLoader>();
                    } 
                    outOfTimeList.Add(loader);
                }
            }
            if (outOfTimeList != null && outOfTimeList.Count != 0)
            {
                foreach (BaseLoader loader in outOfTimeList)
                {
                    timeUpdateLoader.Remove(loader);
                    loader.startCheckTime = false;
                    loader.outOfTime = false;
                    if (loader.assetFailCallback != null)
                    {
                        // For queued loaders this includes loadFailAsset, which retries the load
                        // or frees the queue slot.
                        loader.assetFailCallback(loader);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared state for one load: its location, its callbacks, its state, and the timeout and retry
    /// bookkeeping that AssetManager drives.
    /// </summary>
    public class BaseLoader
    {
        public bool startCheckTime = false;
        public float startLoadTime = 0;
        public bool outOfTime = false;
        /// <summary>
        /// Seconds after startLoadTime before CheckOutTime gives up; the default can never be
        /// exceeded.
        /// </summary>
        public float outOfTimeLength = float.MaxValue;
        /// <summary>
        /// Retries left: loadFailAsset restarts the load while this is above zero, and CheckOutTime
        /// treats zero as the final attempt.
        /// </summary>
        public int tryLoadNum = 3;
        public IEnumerator loadRoutine;//正在运行的加载协程，超时时停止它
        public BaseLoader(string path, string fileName)
        {
            this.path = path;
            this.fileName = fileName;
            state = DownLoadState.Init;
        }
        /// <summary>
        /// Only subclasses can set it; CheckOutTime removes this loader from it after the final
        /// timed-out attempt.
        /// </summary>
        public Dictionary<string, BaseLoader> assetsDic { get; protected set; }
        public LoadAssetFinish assetFinishCallback
        {
            get;
            set;
        }
        public LoadAssetFinish assetFailCallback
        {
            get;
            set;
        }
        public string path { get; protected set; }
        public string fileName { get; protected set; }
        public DownLoadState state
        {
            get;
            protected set;
        }

        /// <summary>
        /// The base loader reports itself as complete.
        /// </summary>
        public virtual float getProgress()
        {
            return 1;
        }
        public string extension { get; protected set; }
        /// <summary>
        /// The base returns null; the Resources and effect loaders do their work inside the call
        /// and return null too.
        /// </summary>
        public virtual IEnumerator loadAsset()
        {
            return null;
        }

        /// <summary>
        /// Joins path and name and turns every '|' into '.', then optionally escapes the characters
        /// listed in UrlEncode.
        /// </summary>
        public string getUrl(bool needChange = false)
        {
            string url = path + fileName;
            url = url.Replace("|",".");
            if (needChange)
            {
                url = UrlEncode(url);
            }
            return url;
        }

        /// <summary>
        /// Escapes only +, space, ?, %, #, &amp; and =; every other character, '/' and non-ASCII
        /// included, is copied unchanged.
        /// </summary>
        public static string UrlEncode(string str)
        {
            char[] chars = str.ToCharArray();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < chars.Length; i++)
            {
                var needEncode = false;
                if (chars[i].Equals('+'))
                {
                    needEncode = true;
                }
                else if (chars[i].Equals(' '))
                {
                    needEncode = true;
                }
                else if (chars[i].Equals('?'))
                {
                    needEncode = true;
                }
                else if (chars[i].Equals('%'))
                {
                    needEncode = true;
                }
                else if (chars[i].Equals('#'))
                {
                    needEncode = true;
                }
                else if (chars[i].Equals('&'))
                {
                    needEncode = true;
                }
                else if (chars[i].Equals('='))
                {
                    needEncode = true;
                }
                if (needEncode)
                {
                    // The hex is lowercase and not padded, but all seven characters give two
                    // digits, e.g. ' ' (32) gives %20 and '=' (61) gives %3d.
                    sb.Append("%" + System.Convert.ToString((int)chars[i], 16));
                }
                else
                {
                    sb.Append(chars[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Marks the loader timed out once more than outOfTimeLength seconds have passed since
        /// startLoadTime, and stops its coroutine.
        /// </summary>
        public void CheckOutTime()
        {
            if (!startCheckTime)
            {
                return;
            }
            if (Time.time - startLoadTime > outOfTimeLength)
            {
                outOfTime = true;
                // Needs the exact enumerator passed to StartCoroutine, which is why loadRoutine is
                // stored at every start.
                AssetManager.Instance.StopCoroutine(loadRoutine);
                DebugUtil.Log(getUrl(false) + "超时啦", DebugUtil.FILTER_MODULE);

                //如果是最后一次加载，把地址清空
                if (tryLoadNum == 0 && assetsDic != null && assetsDic.ContainsKey(fileName))
                {
                    assetsDic.Remove(fileName);
                }
            }
        }
    }


    /// <summary>
    /// Loads an effect object from Resources synchronously when loadAsset is called.
    /// </summary>
    public class EffectLoader : BaseLoader
    {
        public EffectLoader(string path, string fileName) : base(path, fileName)
        {
        }

        public Object content
        {
            get;
            private set;
        }

        public override IEnumerator loadAsset()
        {
            content = Resources.Load<Object>(getUrl(false));
            DebugUtil.Log("加载素材：" + getUrl(false) + ":::::::::::::" + content, DebugUtil.FILTER_WWW);
            // Marked Loaded even when Resources.Load found nothing and content is null.
            state = DownLoadState.Loaded;
            if (assetFinishCallback != null)
            {
                assetFinishCallback(this);
            }
            // Cleared so that a second call loads again without firing the old handlers.
            assetFinishCallback = null;
            return null;
        }
    }
    /// <summary>
    /// Loads a Resources asset synchronously, appending the extension when one is given, and
    /// exposes raw bytes for text assets.
    /// </summary>
    public class ResourcesLoader : BaseLoader
    {
        public ResourcesLoader(string path, string fileName, string extension) : base(path, fileName)
        {
            this.extension = extension;
        }

        public Object content
        {
            get;
            private set;
        }

        public byte[] data
        {
            get;
            private set;
        }
        public override IEnumerator loadAsset()
        {
            string url = getUrl(false);
            if (!string.IsNullOrEmpty(extension))
            {
                url += "." + extension;
            }
            content = Resources.Load<Object>(url);
            // Only a TextAsset fills data; for any other asset, data keeps its previous value.
            TextAsset textAsset = content as TextAsset;
            if (textAsset != null)
            {
                data = textAsset.bytes;
            }
            state = DownLoadState.Loaded;
            if (assetFinishCallback != null)
            {
                assetFinishCallback(this);
            }
            assetFinishCallback = null;
            return null;
        }
    }



}
