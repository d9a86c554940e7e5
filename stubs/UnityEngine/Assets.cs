// Stand-in for the Unity engine: WWW, asset bundles (zip archives), Resources and the asset types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); this.text = text; }
        internal TextAsset(string name, byte[] data) { this.name = name; bytes = data; text = AssetFormat.Utf8(data); }
        public string text { get; private set; }
        public byte[] bytes { get; private set; }
    }

    public class ScriptableObject : Object { }

    public class Shader : Object
    {
        internal static Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            // Only shaders read from .shader assets are found, by their asset path without the
            // ending; Unity's Shader.Find looks up the name declared in the shader source and also
            // finds built-in shaders.
            return loaded.TryGetValue(name, out s) && s ? s : null;
        }
    }

    public class AssetBundleManifest : Object
    {
        internal List<KeyValuePair<string, string[]>> bundles = new List<KeyValuePair<string, string[]>>();

        public string[] GetAllAssetBundles() { return bundles.Select(b => b.Key).ToArray(); }

        public string[] GetDirectDependencies(string assetBundleName)
        {
            foreach (var b in bundles)
                if (b.Key == assetBundleName) return (string[])b.Value.Clone();
            return new string[0];
        }
    }

    public class AssetBundleRequest : YieldInstruction
    {
        public Object[] allAssets { get; internal set; }
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        List<Object> assets = new List<Object>();

        public Object mainAsset { get { return assets.Count > 0 ? assets[0] : null; } }

        public Object[] LoadAllAssets() { return assets.ToArray(); }

        /// <summary>
        /// Completes at once with every asset already loaded, while in Unity the request is
        /// asynchronous and is waited on until it is done.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { allAssets = LoadAllAssets(), asset = mainAsset }; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in assets)
                    if (o is GameObject) EngineHost.DestroyGameObject((GameObject)o);
                    else o.destroyed = true;
            assets.Clear();
            destroyed = true;
        }

        // A bundle is a zip archive: each entry becomes one asset (see AssetFormat).
        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            // Only zip data starting with "PK" is accepted, so a file in Unity's own bundle format
            // gives null here.
            if (data == null || data.Length < 4 || data[0] != 'P' || data[1] != 'K') return null;
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            List<string> order = new List<string>();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (Stream s = e.Open())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            entries[e.FullName] = ms.ToArray();
                        }
                        order.Add(e.FullName);
                    }
            }
            catch (InvalidDataException) { return null; }
            AssetFormat set = new AssetFormat(p => { byte[] b; return entries.TryGetValue(p, out b) ? b : null; });
            AssetBundle bundle = new AssetBundle { name = name };
            foreach (string entry in order)
            {
                Object o = set.Get(entry);
                if ((object)o != null) bundle.assets.Add(o);
            }
            return bundle;
        }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>
        /// Reads loose files under EngineHost.ResourcesPath and takes a path with or without its
        /// ending; without one, the first known ending in ordinal file order wins. Unity's
        /// Resources.Load takes the path without an ending and loads from the built Resources
        /// folders.
        /// </summary>
        public static Object Load(string path)
        {
            string root = EngineHost.ResourcesPath;
            string file = Path.Combine(root, path);
            if (!File.Exists(file) || !AssetFormat.Known(file))
            {
                file = null;
                string dir = Path.GetDirectoryName(Path.Combine(root, path));
                string stem = Path.GetFileName(path);
                if (Directory.Exists(dir))
                    foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                        if (Path.GetFileNameWithoutExtension(f) == stem && AssetFormat.Known(f)) { file = f; break; }
                if (file == null) return null;
            }
            string full = Path.GetFullPath(file);
            Object cached;
            if (cache.TryGetValue(full, out cached) && cached) return cached;
            AssetFormat set = new AssetFormat(p => { string f = Path.Combine(root, p); return File.Exists(f) ? File.ReadAllBytes(f) : null; });
            Object o = set.Get(Path.GetFullPath(file).Substring(Path.GetFullPath(root).TrimEnd('/').Length + 1));
            cache[full] = o;
            return o;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    // Reads assets by file ending: .txt/.xml/.bytes TextAsset, .shader Shader, .manifest AssetBundleManifest,
    // .prefab GameObject template, .asset ScriptableObject. Other endings are only data for `@entry` references.
    internal class AssetFormat
    {
        readonly Func<string, byte[]> read;
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>();

        public AssetFormat(Func<string, byte[]> read) { this.read = read; }

        static readonly string[] Endings = { ".txt", ".xml", ".bytes", ".shader", ".manifest", ".prefab", ".asset" };

        public static bool Known(string path) { return Endings.Contains(Path.GetExtension(path).ToLowerInvariant()); }

        public static string Utf8(byte[] data) { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); }

        public Object Get(string entry)
        {
            Object o;
            if (made.TryGetValue(entry, out o)) return o;
            byte[] data = read(entry);
            if (data == null || !Known(entry)) return null;
            string ext = Path.GetExtension(entry).ToLowerInvariant();
            string stem = Path.GetFileNameWithoutExtension(entry);
            made[entry] = null;
            switch (ext)
            {
                case ".shader":
                    Shader s = new Shader { name = entry.Substring(0, entry.Length - ext.Length) };
                    Shader.loaded[s.name] = s;
                    o = s;
                    break;
                case ".manifest": o = Manifest(Utf8(data)); break;
                case ".prefab": o = Prefab(Utf8(data)); break;
                case ".asset": o = Scriptable(Utf8(data), stem); break;
                default: o = new TextAsset(stem, data); break;
            }
            made[entry] = o;
            return o;
        }

        static IEnumerable<string> Lines(string text)
        {
            return text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));
        }

        static AssetBundleManifest Manifest(string text)
        {
            AssetBundleManifest m = new AssetBundleManifest { name = "AssetBundleManifest" };
            foreach (string line in Lines(text))
            {
                int c = line.IndexOf(':');
                string bundle = (c < 0 ? line : line.Substring(0, c)).Trim();
                string[] deps = c < 0 ? new string[0] : line.Substring(c + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                m.bundles.Add(new KeyValuePair<string, string[]>(bundle, deps));
            }
            return m;
        }

        // Whitespace-separated tokens; double quotes keep spaces inside one token.
        static List<string> Tokens(string line)
        {
            List<string> list = new List<string>();
            StringBuilder cur = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char ch in line)
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (!quoted && char.IsWhiteSpace(ch)) { if (any) list.Add(cur.ToString()); cur.Clear(); any = false; }
                else { cur.Append(ch); any = true; }
            }
            if (any) list.Add(cur.ToString());
            return list;
        }

        static GameObject Prefab(string text)
        {
            GameObject root = null;
            foreach (string line in Lines(text))
            {
                List<string> t = Tokens(line);
                string path = t[0];
                bool inactive = path.StartsWith("!");
                if (inactive) path = path.Substring(1);
                GameObject go;
                if (root == null) go = root = new GameObject(path, false);
                else
                {
                    Transform cur = root.transform;
                    foreach (string part in path.Split('/'))
                    {
                        Transform next = cur.Find(part);
                        if (next == null)
                        {
                            next = new GameObject(part, false).transform;
                            next.parent = cur;
                        }
                        cur = next;
                    }
                    go = cur.gameObject;
                }
                for (int i = 1; i < t.Count; i++)
                {
                    Type type = FindType(t[i], typeof(Component));
                    if (type == null) throw new InvalidDataException("Unknown component type in prefab: " + t[i]);
                    go.AddComponent(type);
                }
                if (inactive) go.SetActive(false);
            }
            return root;
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        internal static Type FindType(string name, Type baseType)
        {
            Type found;
            if (typeCache.TryGetValue(baseType.Name + ":" + name, out found)) return found;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (Type t in types)
                    if ((t.Name == name || t.FullName == name) && baseType.IsAssignableFrom(t) && !t.IsAbstract)
                        return typeCache[baseType.Name + ":" + name] = t;
            }
            return null;
        }

        Object Scriptable(string text, string stem)
        {
            List<string> lines = Lines(text).ToList();
            if (lines.Count == 0) return null;
            Type type = FindType(lines[0], typeof(ScriptableObject));
            if (type == null) throw new InvalidDataException("Unknown ScriptableObject type: " + lines[0]);
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = stem;
            Dictionary<FieldInfo, List<object>> arrays = new Dictionary<FieldInfo, List<object>>();
            foreach (string line in lines.Skip(1))
            {
                int c = line.IndexOf(':');
                if (c < 0) continue;
                string key = line.Substring(0, c).Trim(), value = line.Substring(c + 1).Trim();
                FieldInfo f = type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
                if (f == null) throw new InvalidDataException("No field " + key + " on " + type.Name);
                if (f.FieldType.IsArray && !(f.FieldType == typeof(byte[]) && value.StartsWith("@")))
                {
                    if (!arrays.ContainsKey(f)) arrays[f] = new List<object>();
                    arrays[f].Add(Element(value, f.FieldType.GetElementType()));
                }
                else f.SetValue(so, Value(value, f.FieldType));
            }
            foreach (var kv in arrays)
            {
                Array arr = Array.CreateInstance(kv.Key.FieldType.GetElementType(), kv.Value.Count);
                for (int i = 0; i < kv.Value.Count; i++) arr.SetValue(kv.Value[i], i);
                kv.Key.SetValue(so, arr);
            }
            return so;
        }

        object Element(string value, Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return Value(value, type);
            object item = Activator.CreateInstance(type, true);
            foreach (string pair in Tokens(value))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                FieldInfo f = type.GetField(pair.Substring(0, eq), BindingFlags.Public | BindingFlags.Instance);
                if (f == null) throw new InvalidDataException("No field " + pair.Substring(0, eq) + " on " + type.Name);
                f.SetValue(item, Value(pair.Substring(eq + 1), f.FieldType));
            }
            return item;
        }

        object Value(string value, Type type)
        {
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"') value = value.Substring(1, value.Length - 2);
            else if (value.StartsWith("@"))
            {
                string entry = value.Substring(1);
                byte[] data = read(entry);
                if (data == null) throw new InvalidDataException("Missing entry " + entry);
                if (type == typeof(byte[])) return data;
                if (type == typeof(string)) return Utf8(data);
                Object asset = Get(entry) ?? new TextAsset(Path.GetFileNameWithoutExtension(entry), data);
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(bool)) return bool.Parse(value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        AssetBundle _bundle;
        bool bundleRead;

        /// <summary>
        /// Downloads or reads the whole file inside the constructor, blocking the caller, and
        /// isDone is already true on return; Unity's WWW runs asynchronously and is waited on until
        /// isDone.
        /// </summary>
        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    using (HttpResponseMessage r = http.GetAsync(url).GetAwaiter().GetResult())
                    {
                        if (r.IsSuccessStatusCode) bytes = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        else error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                else
                {
                    string path = LocalPath(url);
                    if (!File.Exists(path) && path.Contains("%")) path = LocalPath(Uri.UnescapeDataString(url));
                    if (File.Exists(path)) bytes = File.ReadAllBytes(path);
                    else error = "Couldn't open file " + path;
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                error = inner.Message;
            }
            if (bytes == null) bytes = new byte[0];
            isDone = true;
        }

        // file:///rel or file:///abs, file:////abs meaning /abs, or a plain path.
        static string LocalPath(string url)
        {
            if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return url;
            string p = url.Substring(7);
            if (p.StartsWith("//")) return p.Substring(1);
            if (p.StartsWith("/"))
            {
                string rel = p.Substring(1);
                return File.Exists(p) || !File.Exists(rel) ? p : rel;
            }
            return p;
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        /// <summary>
        /// As isDone is set in the constructor, progress here is always 1, while Unity reports the
        /// download's progress as it runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return AssetFormat.Utf8(bytes); } }
        public int bytesDownloaded { get { return bytes.Length; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (!bundleRead)
                {
                    bundleRead = true;
                    string n = url.Split('?')[0];
                    _bundle = error == null ? AssetBundle.FromBytes(bytes, n.Substring(n.LastIndexOf('/') + 1)) : null;
                }
                return _bundle;
            }
        }

        public void Dispose() { }
    }
}
