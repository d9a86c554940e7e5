/*
 * Drives AssetManager through real zip bundles written under the streaming and persistent folders,
 * running engine frames until callbacks arrive. The tests cover: the load queue and its cache;
 * retries of a missing file; unloading from a caller's dictionary; choosing a folder from the
 * version tables; Resources and effect loads; URL encoding; manifest dependencies; and load
 * timeouts. Bundle and Text are the helpers that write bundles and read them back. Loaders are
 * keyed by path plus name, e.g. "t5/a", both in tempRecordDic and in the dictionaries the caller
 * passes.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Assets.Plugins;
using com.loader;
using UnityEngine;
using Xunit;

public class AssetManagerTests
{
    public AssetManagerTests()
    {
        GameScene.Reset();
        new GameObject("UI Root");
    }

    // A bundle (zip) at root/rel holding one text asset per entry.
    internal static void Bundle(string root, string rel, params string[] nameThenText)
    {
        string file = Path.Combine(root, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // ZipArchiveMode.Create opens the file with FileMode.CreateNew, which throws if the file
        // exists, so a bundle left by an earlier test is deleted first.
        File.Delete(file);
        // Arguments come in name and text pairs; an odd count makes the last i + 1 run past the
        // end of the array.
        using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            for (int i = 0; i < nameThenText.Length; i += 2)
                using (Stream s = zip.CreateEntry(nameThenText[i]).Open())
                    s.Write(Encoding.UTF8.GetBytes(nameThenText[i + 1]));
    }

    static string Text(BaseLoader loader)
    {
        // Reads the text of the first asset in the loader's bundle; this works only for a
        // WwwLoader whose first asset is a TextAsset.
        return ((TextAsset)((WwwLoader)loader).assetBundle.LoadAllAssets()[0]).text;
    }

    static AssetManager Assets { get { return AssetManager.Instance; } }

    [Fact]
    public void QueuedLoadsRunOneAtATimeInOrderAndCachedNamesCallBackAtOnce()
    {
        Bundle(EngineHost.StreamingAssetsPath, "t5/a", "a.txt", "A");
        Bundle(EngineHost.StreamingAssetsPath, "t5/b", "b.txt", "B");
        List<string> done = new List<string>();
        WwwLoader b = null;
        // a's callback checks that b is still Init at that moment, so b waits in the queue until a
        // has finished and does not load alongside it.
        WwwLoader a = Assets.loadAssetBundle("t5/", "a", null, l => { done.Add(Text(l)); Assert.Equal(DownLoadState.Init, b.state); });
        b = Assets.loadAssetBundle("t5/", "b", null, l => done.Add(Text(l)));
        Assert.Equal(DownLoadState.Loading, a.state);

        Assert.True(EngineHost.RunUntil(() => done.Count == 2, 10));
        Assert.Equal(new[] { "A", "B" }, done);

        BaseLoader again = null;
        // A name that is already loaded returns the same loader and calls back at once, before any
        // frame runs.
        Assert.Same(a, Assets.loadAssetBundle("t5/", "a", null, l => again = l));
        Assert.Same(a, again);
    }

    [Fact]
    public void MissingFileIsRetriedThenTheQueueGoesOn()
    {
        Bundle(EngineHost.StreamingAssetsPath, "t5/after", "x.txt", "X");
        List<int> failedWithTriesLeft = new List<int>();
        bool next = false;
        Assets.loadAssetBundle("t5/", "missing", null, l => Assert.Fail("loaded"), failCallBack: l => failedWithTriesLeft.Add(l.tryLoadNum));
        Assets.loadAssetBundle("t5/", "after", null, l => next = true);

        Assert.True(EngineHost.RunUntil(() => next, 20));
        // The extra frames show that no fifth attempt follows once the queue has moved on.
        EngineHost.RunFrames(5);
        // Four attempts; the caller sees each and acts on the last (tryLoadNum 0), as HotUpdate.LoadFail does.
        Assert.Equal(new[] { 3, 2, 1, 0 }, failedWithTriesLeft);
        // The failed loader stays in tempRecordDic under "t5/missing" and is marked LoadFailure.
        Assert.Equal(DownLoadState.LoadFailure, Assets.tempRecordDic["t5/missing"].state);
    }

    [Fact]
    public void UnloadsDropTheirEntries()
    {
        Dictionary<string, BaseLoader> dic = new Dictionary<string, BaseLoader>();
        foreach (string n in new[] { "u1", "u2", "u3", "u4" })
        {
            Bundle(EngineHost.StreamingAssetsPath, "t5/" + n, n + ".txt", n);
            Assets.loadAssetBundle("t5/", n, dic, null, true);
        }
        EngineHost.RunFrames(2);
        WwwLoader u1 = (WwwLoader)dic["t5/u1"];
        Assert.NotNull(u1.assetBundle);

        // unloadAsset clears u1's bundle and drops its entry; UnloadAssetByUrl takes the joined
        // key "t5/u2" directly.
        Assets.unloadAsset("t5/", "u1", dic);
        Assert.True(u1.assetBundle == null);
        Assets.UnloadAssetByUrl("t5/u2", dic);
        Assert.Equal(new[] { "t5/u3", "t5/u4" }, dic.Keys.OrderBy(k => k));
        // Every entry under the path is unloaded except those listed, so only t5/u4 is left;
        // UnloadAssetByDic then empties the dictionary.
        Assets.unloadUnUseByPath("t5/", new List<string> { "t5/u4" }, dic);
        Assert.Equal(new[] { "t5/u4" }, dic.Keys);
        Assets.UnloadAssetByDic(dic);
        Assert.Empty(dic);
    }

    [Fact]
    public void VersionTablesPickPersistentForNewOrUpdatedUrls()
    {
        Bundle(EngineHost.StreamingAssetsPath, "t5/v", "v.txt", "shipped");
        Bundle(EngineHost.PersistentDataPath, "t5/v", "v.txt", "updated");
        Bundle(EngineHost.StreamingAssetsPath, "t5/w", "w.txt", "shipped");
        Dictionary<string, VersionXmlNode> old = new Dictionary<string, VersionXmlNode> { { "t5/v", new VersionXmlNode() }, { "t5/w", new VersionXmlNode() } };
        // v is in both tables, w is only in the first and "unlisted" is in neither. The loads
        // below resolve v and unlisted to persistentDataPath and w to dataPath, so v reads the
        // "updated" copy.
        Assets.setVersionDic(old, new Dictionary<string, VersionXmlNode> { { "t5/v", new VersionXmlNode() } });

        string text = null;
        WwwLoader v = Assets.loadAssetBundle("t5/", "v", null, l => text = Text(l));
        Assert.True(EngineHost.RunUntil(() => text != null, 10));
        Assert.Equal("updated", text);
        Assert.Equal(FilePath.persistentDataPath, v.path);
        // A load with no callback already has its path set when loadAssetBundle returns.
        Assert.Equal(FilePath.dataPath, Assets.loadAssetBundle("t5/", "w").path);
        Assert.Equal(FilePath.persistentDataPath, Assets.loadAssetBundle("t5/", "unlisted").path);
    }

    [Fact]
    public void ResourcesAndEffectsLoadFromTheResourcesFolder()
    {
        Directory.CreateDirectory(Path.Combine(EngineHost.ResourcesPath, "t5"));
        File.WriteAllText(Path.Combine(EngineHost.ResourcesPath, "t5", "r.bytes"), "bytes");
        File.WriteAllText(Path.Combine(EngineHost.ResourcesPath, "t5", "r.txt"), "text");
        File.WriteAllText(Path.Combine(EngineHost.ResourcesPath, "t5", "fx.prefab"), "fx");

        ResourcesLoader r = null;
        // With extension "txt", r.txt is read and r.bytes is not; the loader exposes both the
        // TextAsset and its raw bytes as data.
        Assets.loadResources("t5/", "r", null, l => r = (ResourcesLoader)l, extension: "txt");
        Assert.Equal("text", ((TextAsset)r.content).text);
        Assert.Equal("text", Encoding.UTF8.GetString(r.data));

        EffectLoader fx = null;
        // An EFFECT load goes through an EffectLoader whose content is a GameObject.
        Assets.loadAsset("t5/", "fx", null, l => fx = (EffectLoader)l, AssetType.EFFECT);
        Assert.Equal("fx", ((GameObject)fx.content).name);
    }

    [Fact]
    public void UrlEncodeWritesReservedCharactersAsLowercaseHex()
    {
        // Each of + space ? % # & = becomes % followed by two lowercase hex digits, e.g. "+" gives
        // %2b and " " gives %20, while / and . are left as they are.
        Assert.Equal("a%2bb%20c%3fd%25e%23f%26g%3dh/i.j", BaseLoader.UrlEncode("a+b c?d%e#f&g=h/i.j"));
    }

    [Fact]
    public void ManifestDependencyLoadsBeforeTheBundle()
    {
        bool manifest = false;
        // Loading the manifest also fills WwwLoader.allDependencises, here with
        // firstdependenciseui first and dependenciseui second.
        Assets.LoadAssetBundleMainFest(l => manifest = true);
        Assert.True(EngineHost.RunUntil(() => manifest, 10));
        Assert.Equal(new[] { "firstdependenciseui", "dependenciseui" }, WwwLoader.allDependencises);

        BaseLoader view = null;
        // The callback checks that the dependency was already Loaded when the bundle itself
        // finished.
        Assets.loadAssetBundle("Asset/", "nonetworkui", null, l =>
        {
            view = l;
            Assert.Equal(DownLoadState.Loaded, Assets.tempRecordDic["Asset/firstdependenciseui"].state);
        });
        Assert.True(EngineHost.RunUntil(() => view != null, 20));
        // Once a dependency has loaded, loadDependenciseDic marks it true, and no loader is left
        // waiting in waitLoaderDic.
        Assert.True(WwwLoader.loadDependenciseDic["firstdependenciseui"]);
        Assert.Empty(WwwLoader.waitLoaderDic);
        Assert.IsType<GameObject>(((WwwLoader)view).assetBundle.mainAsset);
    }

    [Fact]
    public void BundleWaitsForEachUnfinishedDependencyAndFailsWithAFailedOne()
    {
        // Each manifest line reads "bundle: dependencies": t5x needs t5d1 and t5d2, t5y needs
        // t5d1, and t5z needs t5gone, which has no bundle file.
        Bundle(EngineHost.StreamingAssetsPath, "t5/m", "m.manifest", "t5x: t5d1 t5d2\nt5y: t5d1\nt5z: t5gone");
        foreach (string n in new[] { "t5x", "t5y", "t5z", "t5d1", "t5d2" })
            Bundle(EngineHost.StreamingAssetsPath, "Asset/" + n, n + ".txt", n);
        WwwLoader m = Assets.loadAssetBundle("t5/", "m", null, null, true);
        EngineHost.RunUntil(() => m.state == DownLoadState.Loaded, 10);
        // Installed as the global manifest, so the Asset/ loads below look up their dependencies
        // in it.
        AssetManager.assetManiFest = (AssetBundleManifest)m.LoadAllAssets()[0];
        // Asked for by another loader and not yet loaded.
        WwwLoader.loadDependenciseDic["t5d1"] = false;

        List<string> done = new List<string>();
        WwwLoader x = Assets.loadAssetBundle("Asset/", "t5x", null, l => done.Add("x"), true);
        WwwLoader y = Assets.loadAssetBundle("Asset/", "t5y", null, l => done.Add("y"), true);
        // x waits on both of its dependencies, listed in manifest order.
        Assert.Equal(new[] { "t5d1", "t5d2" }, WwwLoader.waitLoaderDic[x]);
        EngineHost.RunFrames(5);
        // Nothing finishes while t5d1 is only marked as requested; loading it below lets both x
        // and y finish.
        Assert.Empty(done);
        Assets.loadAssetBundle("Asset/", "t5d1", null, null, true);
        Assert.True(EngineHost.RunUntil(() => done.Count == 2, 10));
        Assert.Equal(DownLoadState.Init, y.state);

        BaseLoader failed = null;
        Assets.loadAssetBundle("Asset/", "t5z", null, l => Assert.Fail("loaded"), true, failCallBack: l => failed = l);
        Assert.True(EngineHost.RunUntil(() => failed != null, 10));
        // A failed dependency leaves no entry in loadDependenciseDic and no waiting loader behind.
        Assert.False(WwwLoader.loadDependenciseDic.ContainsKey("t5gone"));
        Assert.Empty(WwwLoader.waitLoaderDic);
    }

    [Fact]
    public void TimedOutLoadIsReportedAsFailed()
    {
        Bundle(EngineHost.StreamingAssetsPath, "t5/slow", "s.txt", "S");
        Assets.StartLoaderTimeUpdate();
        BaseLoader failed = null;
        bool finished = false;
        // With outOfTimeLength at 0.01 seconds, one frame is enough for the loader to be passed to
        // failCallBack and removed from timeUpdateLoader.
        BaseLoader loader = Assets.loadAsset(FilePath.dataPath, "t5/slow", null, l => finished = true, AssetType.ASSET_BUNDLE, true, failCallBack: l => failed = l, outOfTimeLength: 0.01f);
        EngineHost.Frame();
        Assert.Same(loader, failed);
        Assert.DoesNotContain(loader, Assets.timeUpdateLoader);
        // The timed-out load is stopped: it does not finish later.
        EngineHost.RunFrames(5);
        Assert.False(finished);
    }
}
