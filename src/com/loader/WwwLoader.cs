/*
 * Downloads one asset bundle, or raw bytes, with WWW inside a coroutine, tracks its state and
 * progress, and can write the bytes under persistentDataPath. Before downloading, it reads the
 * file's direct dependencies from an AssetManager manifest and coordinates through three static
 * collections shared by every loader. loadDependenciseDic tracks each dependency by name, and
 * waitLoaderDic lists the names each loader still waits for. A loader with unfinished dependencies
 * stops without downloading. When a dependency finishes, ActiveWaitLoader removes its name and
 * asks AssetManager to reload each loader whose list has become empty.
 */
using Assets.Plugins;
using com.loader;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.loader
{
	public class WwwLoader : BaseLoader
	{
		/// <summary>
		/// GetTypeByURL yields only UI or NONE, and the type picks the manifest that dependencies
		/// are read from.
		/// </summary>
		public enum AssetType
		{
			ATLAS,
			UI,
			EFFECT,
			ANIMATION,
			CHARACTER,
			NONE
		}

		/// <summary>
		/// Created when the download starts. It is disposed and cleared on failure, kept after
		/// success, and read by getProgress.
		/// </summary>
		public WWW downloader
		{
			get;
			protected set;
		}

		public AssetBundle assetBundle
		{
			get;
			protected set;
		}

		public AudioClip audioClip
		{
			get;
			set;
		}

		public byte[] byteArr
		{
			get;
			protected set;
		}

		public int size
		{
			get;
			protected set;
		}

		/// <summary>
		/// When true, a loaded bundle is unloaded through AssetManager right after the finish
		/// callback has run.
		/// </summary>
		public bool unload
		{
			get;
			protected set;
		}

		/// <summary>
		/// When true, the downloaded bytes of a bundle, or of a ".mid" URL without one, are written
		/// to local storage.
		/// </summary>
		public bool storeLocal
		{
			get;
			private set;
		}

		/// <summary>
		/// Cache filled by LoadAllAssets or LoadAllAssetsAsync and cleared by UnloadAssetBundle.
		/// </summary>
		protected UnityEngine.Object[] allAsset;

		/// <summary>
		/// A finished file whose name is here is marked loaded in loadDependenciseDic even if it
		/// was not started as a dependency.
		/// </summary>
		public static List<string> allDependencises = new List<string>();

		/// <summary>
		/// Keyed by bare file name: false means requested but unfinished, true means loaded.
		/// Entries are removed when their download fails.
		/// </summary>
		public static Dictionary<string, bool> loadDependenciseDic = new Dictionary<string, bool>();

		/// <summary>
		/// For each waiting loader, the dependency names it still needs; ActiveWaitLoader removes
		/// an entry once its list is empty.
		/// </summary>
		public static Dictionary<WwwLoader, List<string>> waitLoaderDic = new Dictionary<WwwLoader, List<string>>();

		/// <summary>
		/// dic becomes assetsDic, which is handed on to AssetManager when this bundle is unloaded
		/// or reloaded.
		/// </summary>
		public WwwLoader(string path, string fileName, bool storeLocal, bool unload = false, Dictionary<string, BaseLoader> dic = null, float outOfTimeLength = float.MaxValue)
			: base(path, fileName)
		{
			this.storeLocal = storeLocal;
			this.unload = unload;
			assetsDic = dic;
			this.outOfTimeLength = outOfTimeLength;
		}

		/// <summary>
		/// Wraps a bundle that is already loaded; assetsDic and outOfTimeLength are not set here.
		/// </summary>
		public WwwLoader(string path, string fileName, bool storeLocal, AssetBundle assetBundle, bool unload = false)
			: base(path, fileName)
		{
			this.storeLocal = storeLocal;
			this.unload = unload;
			this.assetBundle = assetBundle;
		}

		/// <summary>
		/// Copies the settings and the bundle reference only; state, callbacks, bytes and
		/// downloader start fresh.
		/// </summary>
		public WwwLoader Copy()
		{
			WwwLoader wwwLoader = new WwwLoader(path, fileName, storeLocal, unload, assetsDic, outOfTimeLength);
			wwwLoader.assetBundle = assetBundle;
			return wwwLoader;
		}

		/// <summary>
		/// Returns 1 when loaded or stored, -1 on any failure, downloader.progress while loading (1
		/// if there is no downloader), and 0 otherwise.
		/// </summary>
		public override float getProgress()
		{
			float progress = 0f;
			if (state == DownLoadState.Loaded || state == DownLoadState.Stored)
			{
				progress = 1f;
			}
			else if (state == DownLoadState.Init)
			{
				progress = 0f;
			}
			else if (state == DownLoadState.LoadFailure || state == DownLoadState.StoreFailure)
			{
				progress = -1f;
			}
			else if (state == DownLoadState.Loading)
			{
				progress = ((downloader != null) ? downloader.progress : 1f);
			}
			return progress;
		}

		public override IEnumerator loadAsset()
		{
			DebugUtil.Log("加载素材" + getUrl(false), DebugUtil.FILTER_MODULE);
			state = DownLoadState.Init;
			AssetType type = GetTypeByURL(fileName);
			bool needActiveWaitLoader = false;
			// Dependency names are compared without directories: "Asset/ui/a.ab" becomes "a.ab".
			string targetFileName = fileName;
			if (targetFileName.LastIndexOf("/") != -1)
			{
				targetFileName = targetFileName.Substring(targetFileName.LastIndexOf("/") + 1);
			}
			// A registered name means this load was started for another loader, so its own
			// dependency check is skipped and it wakes waiters on completion.
			if (loadDependenciseDic.Count != 0 && loadDependenciseDic.ContainsKey(targetFileName))
			{
				needActiveWaitLoader = true;
			}
			else
			{
				AssetBundleManifest manifest = AssetManager.GetCorrelationManiFest(type);
				if (manifest != null)
				{
					string[] dps = manifest.GetDirectDependencies(targetFileName);
					List<string> pathList = new List<string>();
					List<string> nameList = new List<string>();
					if (dps != null && dps.Length > 0)
					{
						for (int i = 0; i < dps.Length; i++)
						{
							// Text up to and including the first '/', e.g. "Asset/ui/a.ab" gives
							// "Asset/"; with no '/', IndexOf gives -1 and the result is empty.
							string targetPath = fileName.Substring(0, fileName.IndexOf("/") + 1);
							string targetName = dps[i];
							// A dependency already requested but unfinished is only waited for;
							// one already loaded is ignored; an unregistered one is started below.
							if (loadDependenciseDic.ContainsKey(targetName))
							{
								if (!loadDependenciseDic[targetName])
								{
									if (waitLoaderDic.ContainsKey(this))
									{
										waitLoaderDic[this].Add(targetName);
									}
									else
									{
										List<string> tmpList = new List<string>
										{
											targetName
										};
										waitLoaderDic.Add(this, tmpList);
									}
								}
							}
							else
							{
								pathList.Add(targetPath);
								nameList.Add(targetName);
							}
						}
						if (pathList.Count > 0)
						{
							List<string> waitList = new List<string>();
							for (int i = 0, count = pathList.Count; i < count; i++)
							{
								// Marked false before loading starts so later loaders wait on it
								// instead of starting it again.
								loadDependenciseDic.Add(nameList[i], false);
								waitList.Add(nameList[i]);
							}
							if (waitLoaderDic.ContainsKey(this))
							{
								waitLoaderDic[this].AddRange(waitList);
							}
							else
							{
								waitLoaderDic.Add(this, waitList);
							}
							for (int j = 0, count = pathList.Count; j < count; j++)
							{
								// Started at once, so a queued loader that waits here does not hold the
								// only slot while its dependency waits in the queue behind it.
								AssetManager.Instance.loadAssetBundle(pathList[j], nameList[j], null, null, true);
							}
						}
						// No download happens on this pass while any dependency is unfinished.
						// ActiveWaitLoader requests this file again through AssetManager once every
						// name it waits for has loaded.
						if (waitLoaderDic.ContainsKey(this))
						{
							yield break;
						}
					}
				}
			}
			downloader = new WWW(getUrl(true));
			DebugUtil.Log("加载素材：" + downloader.url, DebugUtil.FILTER_WWW);
			state = DownLoadState.Loading;
			startLoadTime = Time.time;
			startCheckTime = true;
			// The loader is in timeUpdateLoader only for the length of the download, with its
			// start time recorded just before.
			AssetManager.Instance.timeUpdateLoader.Add(this);
			yield return downloader;
			AssetManager.Instance.timeUpdateLoader.Remove(this);
			// If downloader was cleared while waiting, only the fail callback runs and state is
			// left as Loading.
			if (downloader == null)
			{
				if (assetFailCallback != null)
				{
					assetFailCallback(this);
				}
			}
			else if (downloader.error != null || !downloader.isDone)
			{
				DebugUtil.LogError("加载失败" + downloader.error, DebugUtil.FILTER_MODULE);
				// Errors containing "bust" are not logged a second time with their URL.
				if (downloader.error != null && !downloader.error.Contains("bust"))
				{
					DebugUtil.Log(downloader.error + "  ::::::::::  " + downloader.url, DebugUtil.FILTER_WWW);
				}
				state = DownLoadState.LoadFailure;
				downloader.Dispose();
				downloader = null;
				// A failed dependency is registered no more, and every loader waiting on it fails.
				if (needActiveWaitLoader)
				{
					loadDependenciseDic.Remove(targetFileName);
					// Iterates over a copy of the keys because matching entries are removed inside
					// the loop.
					foreach (WwwLoader item in new List<WwwLoader>(waitLoaderDic.Keys))
					{
						if (waitLoaderDic[item].Contains(targetFileName))
						{
							waitLoaderDic.Remove(item);
							item.state = DownLoadState.LoadFailure;
							if (item.assetFailCallback != null)
							{
								item.assetFailCallback(item);
							}
						}
					}
				}
				if (assetFailCallback != null)
				{
					assetFailCallback(this);
				}
			}
			else
			{
				size = downloader.bytesDownloaded;
				assetBundle = downloader.assetBundle;
				byteArr = downloader.bytes;
				DebugUtil.Log("加载完成" + downloader.url, DebugUtil.FILTER_MODULE);
				if (needActiveWaitLoader)
				{
					// Marked loaded before waking waiters so that any loader they start sees this
					// dependency as finished.
					loadDependenciseDic[targetFileName] = true;
					ActiveWaitLoader(targetFileName);
				}
				else if (allDependencises.Contains(targetFileName))
				{
					loadDependenciseDic[targetFileName] = true;
				}
				if (assetBundle != null)
				{
					state = DownLoadState.Loaded;
					if (storeLocal)
					{
						if (CreateAssetBundleFile(downloader.bytes))
						{
							DebugUtil.Log("本读存储成功", DebugUtil.FILTER_MODULE);
							state = DownLoadState.Stored;
						}
						else
						{
							DebugUtil.Log("本读存储失败", DebugUtil.FILTER_MODULE);
							state = DownLoadState.StoreFailure;
						}
					}
				}
				else
				{
					DebugUtil.Log("加载" + getUrl(false) + "异常，可能是脚本版本或者资源路径存在问题,如果是未打包的请忽略此提示", DebugUtil.FILTER_WWW);
					// Without a bundle, ".xml" URLs count as loaded and others fail, though a
					// ".mid" URL with storeLocal then ends Stored or StoreFailure.
					if (getUrl(false).Contains(".xml"))
					{
						state = DownLoadState.Loaded;
					}
					else
					{
						state = DownLoadState.LoadFailure;
					}
					if (getUrl(false).Contains(".mid") && storeLocal)
					{
						if (CreateAssetBundleFile(downloader.bytes))
						{
							DebugUtil.Log("本读存储成功", DebugUtil.FILTER_MODULE);
							state = DownLoadState.Stored;
						}
						else
						{
							DebugUtil.Log("本读存储失败", DebugUtil.FILTER_MODULE);
							state = DownLoadState.StoreFailure;
						}
					}
				}
				if (assetFinishCallback != null)
				{
					assetFinishCallback(this);
				}
				// Cleared so the callback cannot fire again for this loader.
				assetFinishCallback = null;
				if (assetBundle != null && unload)
				{
					// Runs after the callback, so the callback still sees the bundle.
					AssetManager.Instance.unloadAsset(string.Empty, fileName, assetsDic);
					assetBundle = null;
				}
			}
		}

		/// <summary>
		/// Waiters are collected first and changed afterwards, because changing waitLoaderDic
		/// inside its own foreach would throw. A waiter's stale entry is removed from its assetsDic
		/// before a fresh load is requested with its callbacks and unload flag.
		/// </summary>
		private void ActiveWaitLoader(string dependencyName)
		{
			if (waitLoaderDic.Count > 0)
			{
				List<WwwLoader> list = new List<WwwLoader>();
				foreach (KeyValuePair<WwwLoader, List<string>> item in waitLoaderDic)
				{
					if (item.Value.Contains(dependencyName))
					{
						list.Add(item.Key);
					}
				}
				if (list.Count > 0)
				{
					foreach (WwwLoader waitingLoader in list)
					{
						waitLoaderDic[waitingLoader].Remove(dependencyName);
						if (waitLoaderDic[waitingLoader].Count == 0)
						{
							waitLoaderDic.Remove(waitingLoader);
							if (waitingLoader.assetsDic.ContainsKey(waitingLoader.fileName))
							{
								waitingLoader.assetsDic.Remove(waitingLoader.fileName);
							}
							AssetManager.Instance.loadAssetBundle(string.Empty, waitingLoader.fileName, waitingLoader.assetsDic, waitingLoader.assetFinishCallback, true, waitingLoader.unload, waitingLoader.assetFailCallback);
						}
					}
				}
			}
		}

		/// <summary>
		/// Any URL starting with "Asset", including "Assets/...", maps to UI.
		/// </summary>
		private AssetType GetTypeByURL(string URL)
		{
			AssetType result = AssetType.UI;
			if (URL.StartsWith("Asset"))
			{
				result = AssetType.UI;
			}
			else
			{
				result = AssetType.NONE;
			}
			return result;
		}

		/// <summary>
		/// Path: persistentDataPath plus fileName with '|' turned into '.', with URL prefixes and
		/// serverPathRoot removed and anything from '?' on cut off. Only IOException is caught, and
		/// it makes the result false.
		/// </summary>
		private bool CreateAssetBundleFile(byte[] bytes)
		{
			Stream stream = null;
			string filePath = checkPath(FilePath.persistentDataPath + fileName.Replace("|", "."));
			int queryIndex = filePath.IndexOf("?");
			if (queryIndex >= 0)
			{
				filePath = filePath.Substring(0, queryIndex);
			}
			string path = filePath.Substring(0, filePath.LastIndexOf("/"));
			bool result = false;
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
				}
				// Deleted first, because OpenOrCreate would otherwise leave old bytes past the end
				// of a shorter new file.
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				DebugUtil.Log("写入文件:" + filePath, DebugUtil.FILTER_MODULE);
				FileInfo fileInfo = new FileInfo(filePath);
				stream = new FileStream(fileInfo.FullName, FileMode.OpenOrCreate, FileAccess.Write);
				stream.Write(bytes, 0, bytes.Length);
				result = true;
			}
			catch (IOException ex)
			{
				DebugUtil.Log(ex.Message, DebugUtil.FILTER_MODULE);
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
					stream.Dispose();
				}
			}
			DebugUtil.Log("+++++++++   ++++   储存文件成功" + filePath, DebugUtil.FILTER_MODULE);
			return result;
		}

		private string checkPath(string path)
		{
			return path.Replace("jar:file:///", string.Empty).Replace("file:///", string.Empty).Replace(FilePath.serverPathRoot, string.Empty);
		}

		/// <summary>
		/// Returns null when there is no bundle, no main asset, or the main asset is not a
		/// GameObject.
		/// </summary>
		public T GetComponent<T>() where T : MonoBehaviour
		{
			if (assetBundle != null && assetBundle.mainAsset != null)
			{
				GameObject gameObject = assetBundle.mainAsset as GameObject;
				if (gameObject != null)
				{
					return gameObject.GetComponent<T>();
				}
			}
			return null;
		}

		/// <summary>
		/// Loads once and then returns the cache; with no bundle it returns the cache as it stands,
		/// possibly null.
		/// </summary>
		public UnityEngine.Object[] LoadAllAssets()
		{
			if (assetBundle != null && allAsset == null)
			{
				allAsset = assetBundle.LoadAllAssets();
			}
			return allAsset;
		}

		public UnityEngine.Object[] LoadAllAssetsAsync()
		{
			if (assetBundle != null && allAsset == null)
			{
				// allAssets is read at once without yielding, so the array comes back within this
				// call.
				AssetBundleRequest assetBundleRequest = assetBundle.LoadAllAssetsAsync();
				allAsset = assetBundleRequest.allAssets;
			}
			return allAsset;
		}

		public void UnloadAssetBundle(bool isAll = false)
		{
			if (assetBundle != null)
			{
				// isAll is passed to AssetBundle.Unload, where true also unloads objects already
				// loaded from the bundle.
				assetBundle.Unload(isAll);
			}
			// The cache is cleared even when there is no bundle.
			allAsset = null;
		}
	}
}
