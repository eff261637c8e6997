// Stand-in for the engine's asset bundles and scenes (UnityEngine.AssetBundle, SceneManagement): a bundle is a placeholder JSON file in the stand-in's own format (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A bundle file is JSON: "assets" (name -> asset), "scenes" (name -> root objects) and, in the
    /// main bundle, "manifest" (bundle -> its dependencies). An asset has a "type": GameObject (a
    /// prefab: name, active, tag, layer, position, euler, scale, components, children), Material
    /// (shader, props), Mesh (blendShapes, bones), Texture2D/Sprite (width, height),
    /// RuntimeAnimatorController (parameters, states with clip/length/loop/next/exits, transitions, default), AnimationClip (length,
    /// loop), TextAsset (text), or any other stand-in type whose fields it sets. In a component or
    /// asset, "@name" names another asset of the bundle (or of a loaded bundle) and "~a/b" an object
    /// below the prefab's root.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
        private JsonElement root;
        private readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal string path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Load(File.ReadAllBytes(path), Path.GetFullPath(path));
        }

        /// <summary>
        /// A bundle read from memory has no path, so it is never registered.
        /// GetAllLoadedAssetBundles leaves it out, so its scenes cannot be loaded and other bundles
        /// cannot refer to its assets. Unity lists memory-loaded bundles with the rest.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary) => Load(binary, null);

        private static AssetBundle Load(byte[] data, string path)
        {
            string key = Key(path);
            if (key != null && loaded.ContainsKey(key))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            JsonElement json;
            try { json = JsonDocument.Parse(data).RootElement; }
            catch (Exception) { Debug.LogError("Failed to decompress data for the AssetBundle '" + path + "'."); return null; }
            var bundle = new AssetBundle { root = json, path = path, name = key ?? "" };
            if (key != null) loaded[key] = bundle;
            return bundle;
        }

        /// <summary>A bundle's name: its path below the "assetbundles" folder (e.g. mesh/p_chair), else its full path.</summary>
        private static string Key(string path)
        {
            if (path == null) return null;
            string p = path.Replace('\\', '/');
            int i = p.LastIndexOf("/assetbundles/", StringComparison.Ordinal);
            return i >= 0 ? p.Substring(i + "/assetbundles/".Length) : p;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.Values.ToList();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (path != null && loaded.TryGetValue(Key(path), out var b) && b == this) loaded.Remove(Key(path));
            if (unloadAllLoadedObjects) foreach (var o in cache.Values) o.destroyed = true;
            cache.Clear();
            destroyed = true;
        }

        private JsonElement Section(string n) => root.ValueKind == JsonValueKind.Object && root.TryGetProperty(n, out var s) ? s : default(JsonElement);

        public string[] GetAllAssetNames()
        {
            var assets = Section("assets");
            // Names come back as bare asset names in lower case, where Unity returns each asset's
            // full lower-case project path with its extension.
            return assets.ValueKind == JsonValueKind.Object ? assets.EnumerateObject().Select(p => p.Name.ToLowerInvariant()).ToArray() : new string[0];
        }
        public string[] GetAllScenePaths()
        {
            var scenes = Section("scenes");
            // These are the bare scene names from the JSON, where Unity gives full project paths
            // ending in .unity.
            return scenes.ValueKind == JsonValueKind.Object ? scenes.EnumerateObject().Select(p => p.Name).ToArray() : new string[0];
        }
        internal bool HasScene(string n) => GetAllScenePaths().Contains(n);
        internal JsonElement Scene(string n) => Section("scenes").GetProperty(n);

        public Object[] LoadAllAssets() => GetAllAssetNames().Select(n => LoadAsset(n)).Where(o => o != null).ToArray();
        public T[] LoadAllAssets<T>() where T : Object => GetAllAssetNames().Select(n => LoadAsset(n, typeof(T)) as T).Where(o => o != null).ToArray();
        public Object LoadAsset(string n) => LoadAsset(n, typeof(Object));
        public T LoadAsset<T>(string n) where T : Object => LoadAsset(n, typeof(T)) as T;

        public Object LoadAsset(string n, Type type)
        {
            if (type == typeof(AssetBundleManifest) && n == "AssetBundleManifest")
            {
                var m = Section("manifest");
                return m.ValueKind == JsonValueKind.Object ? new AssetBundleManifest(m) : null;
            }
            string key = Path.GetFileNameWithoutExtension(n ?? "");
            if (!cache.TryGetValue(key, out var obj))
            {
                var assets = Section("assets");
                if (assets.ValueKind != JsonValueKind.Object) return null;
                var prop = assets.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
                if (prop.Value.ValueKind != JsonValueKind.Object) return null;
                obj = Placeholder.Asset(prop.Name, prop.Value, this);
                cache[key] = obj;
            }
            if (obj is GameObject go && type != typeof(Object) && type != typeof(GameObject))
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
            return type.IsInstanceOfType(obj) ? obj : null;
        }

        /// <summary>Finds an asset by name in this bundle, then in the other loaded ones.</summary>
        internal Object Resolve(string n)
        {
            var o = LoadAsset(n);
            if (o != null) return o;
            foreach (var b in loaded.Values.ToList()) if (b != this && (o = b.LoadAsset(n)) != null) return o;
            return null;
        }

        /// <summary>Stand-in driver: forget every loaded bundle (between runs).</summary>
        public static void ResetLoaded() { loaded.Clear(); }
    }

    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> deps = new Dictionary<string, string[]>();
        internal AssetBundleManifest(JsonElement json)
        {
            foreach (var p in json.EnumerateObject()) deps[p.Name] = p.Value.EnumerateArray().Select(e => e.GetString()).ToArray();
        }
        public string[] GetAllAssetBundles() => deps.Keys.ToArray();
        public string[] GetDirectDependencies(string bundle) => deps.TryGetValue(bundle, out var d) ? d : new string[0];
        public string[] GetAllDependencies(string bundle)
        {
            var all = new List<string>();
            var todo = new Queue<string>(GetDirectDependencies(bundle));
            while (todo.Count > 0)
            {
                string d = todo.Dequeue();
                if (all.Contains(d) || d == bundle) continue;
                all.Add(d);
                foreach (var x in GetDirectDependencies(d)) todo.Enqueue(x);
            }
            return all.ToArray();
        }
    }

    /// <summary>Builds objects from the placeholder JSON.</summary>
    internal static class Placeholder
    {
        private static readonly Dictionary<string, Type> types = typeof(Placeholder).Assembly.GetTypes()
            .Where(t => typeof(Object).IsAssignableFrom(t) && !t.IsAbstract).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        internal static Object Asset(string name, JsonElement spec, AssetBundle bundle)
        {
            string type = Str(spec, "type") ?? "GameObject";
            Object o;
            switch (type)
            {
                case "GameObject":
                    var go = Tree(spec, null, bundle, new List<Action<GameObject>>(), null);
                    go.asset = true;
                    SceneRoots.Remove(go);
                    go.name = name;
                    return go;
                case "Material":
                    var mat = new Material(Shader.Find(Str(spec, "shader") ?? "Standard"));
                    if (spec.TryGetProperty("props", out var props))
                        foreach (var p in props.EnumerateObject())
                        {
                            if (p.Value.ValueKind == JsonValueKind.Number) mat.SetFloat(p.Name, p.Value.GetSingle());
                            else if (p.Value.ValueKind == JsonValueKind.String && p.Value.GetString().StartsWith("#")) mat.SetColor(p.Name, HexColor(p.Value.GetString()));
                            else if (p.Value.ValueKind == JsonValueKind.String && p.Value.GetString().StartsWith("@")) mat.SetTexture(p.Name, bundle.Resolve(p.Value.GetString().Substring(1)) as Texture);
                            else if (p.Value.ValueKind == JsonValueKind.Array) { var f = Floats(p.Value); mat.SetVector(p.Name, new Vector4(f[0], f[1], f[2], f.Length > 3 ? f[3] : 0)); }
                            else mat.props[p.Name] = null;
                        }
                    o = mat;
                    break;
                case "Mesh":
                    var mesh = new Mesh();
                    if (spec.TryGetProperty("blendShapes", out var bs)) mesh.blendShapes = bs.EnumerateArray().Select(e => e.GetString()).ToList();
                    if (spec.TryGetProperty("bones", out var bones)) mesh.boneNames = bones.EnumerateArray().Select(e => e.GetString()).ToArray();
                    o = mesh;
                    break;
                case "Texture2D":
                    o = new Texture2D(Int(spec, "width", 1), Int(spec, "height", 1));
                    break;
                case "Sprite":
                    var tex = new Texture2D(Int(spec, "width", 1), Int(spec, "height", 1)) { name = name };
                    o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    break;
                case "TextAsset":
                    o = new TextAsset { text = Str(spec, "text") ?? "" };
                    break;
                case "AnimationClip":
                    o = new AnimationClip { length = spec.TryGetProperty("length", out var l) ? l.GetSingle() : 1f, isLooping = spec.TryGetProperty("loop", out var lp) && lp.GetBoolean() };
                    break;
                case "RuntimeAnimatorController":
                    o = Controller(spec);
                    break;
                default:
                    if (!types.TryGetValue(type, out var t)) throw new InvalidDataException("Unknown placeholder type " + type);
                    o = (Object)Activator.CreateInstance(t, true);
                    Fields(o, spec, bundle, null, null);
                    break;
            }
            o.name = name;
            return o;
        }

        private static RuntimeAnimatorController Controller(JsonElement spec)
        {
            var c = new RuntimeAnimatorController();
            if (spec.TryGetProperty("parameters", out var ps))
                foreach (var p in ps.EnumerateObject())
                    c.parameters.Add(new AnimatorControllerParameter { name = p.Name, type = (AnimatorControllerParameterType)Enum.Parse(typeof(AnimatorControllerParameterType), p.Value.GetString()) });
            if (spec.TryGetProperty("states", out var ss))
                foreach (var s in ss.EnumerateObject())
                {
                    var st = new AnimatorState { name = s.Name, next = Str(s.Value, "next") };
                    if (s.Value.TryGetProperty("exits", out var ex)) st.exits = ex.EnumerateObject().ToDictionary(x => x.Name, x => x.Value.GetString());
                    string clip = Str(s.Value, "clip") ?? s.Name;
                    st.clip = c.states.Select(x => x.clip).FirstOrDefault(x => x != null && x.name == clip)
                        ?? new AnimationClip { name = clip, length = s.Value.TryGetProperty("length", out var l) ? l.GetSingle() : 1f, isLooping = s.Value.TryGetProperty("loop", out var lp) && lp.GetBoolean() };
                    c.states.Add(st);
                }
            if (spec.TryGetProperty("transitions", out var ts))
                foreach (var t in ts.EnumerateObject()) c.transitions[t.Name] = t.Value.GetString();
            c.defaultState = Str(spec, "default") ?? c.states.FirstOrDefault()?.name;
            return c;
        }

        /// <summary>Builds an object tree; references to paths are set once the whole tree exists.</summary>
        internal static GameObject Tree(JsonElement spec, Transform parent, AssetBundle bundle, List<Action<GameObject>> late, GameObject top)
        {
            var go = new GameObject(Str(spec, "name") ?? "GameObject");
            if (parent != null) go.transform.SetParent(parent, false);
            top = top ?? go;
            if (spec.TryGetProperty("active", out var a) && !a.GetBoolean()) go.SetActiveSilently(false);
            go.tag = Str(spec, "tag") ?? go.tag;
            go.layer = Int(spec, "layer", 0);
            if (spec.TryGetProperty("position", out var pos)) go.transform.localPosition = V3(pos);
            if (spec.TryGetProperty("euler", out var eu)) go.transform.localEulerAngles = V3(eu);
            if (spec.TryGetProperty("scale", out var sc)) go.transform.localScale = V3(sc);
            if (spec.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    string tn = Str(c, "type");
                    Component comp;
                    if (tn == "RectTransform") comp = go.UseRectTransform();
                    else
                    {
                        if (!types.TryGetValue(tn, out var t)) throw new InvalidDataException("Unknown placeholder component " + tn);
                        comp = (Component)Activator.CreateInstance(t, true);
                        go.AttachComponent(comp);
                    }
                    var captured = comp;
                    late.Add(root => Fields(captured, c, bundle, root, null));
                }
            if (spec.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) Tree(ch, go.transform, bundle, late, top);
            if (parent == null) foreach (var act in late) act(go);
            return go;
        }

        /// <summary>Sets public fields and properties named in the spec.</summary>
        internal static void Fields(object target, JsonElement spec, AssetBundle bundle, GameObject root, Type forced)
        {
            foreach (var p in spec.EnumerateObject())
            {
                if (p.Name == "type") continue;
                var t = target.GetType();
                var f = t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var pr = f == null ? t.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                Type ft = f?.FieldType ?? pr?.PropertyType;
                if (ft == null) throw new InvalidDataException("No member " + p.Name + " on " + t.Name);
                object v = Value(p.Value, ft, bundle, root);
                if (f != null) f.SetValue(target, v); else pr.SetValue(target, v);
            }
        }

        private static object Value(JsonElement e, Type ft, AssetBundle bundle, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (ft == typeof(string)) return e.GetString();
            if (ft == typeof(float)) return e.GetSingle();
            if (ft == typeof(double)) return e.GetDouble();
            if (ft == typeof(int)) return e.GetInt32();
            if (ft == typeof(bool)) return e.GetBoolean();
            if (ft.IsEnum) return Enum.Parse(ft, e.GetString());
            if (ft == typeof(Vector3)) return V3(e);
            if (ft == typeof(Vector2)) { var f = Floats(e); return new Vector2(f[0], f[1]); }
            if (ft == typeof(Color)) return HexColor(e.GetString());
            if (ft.IsArray)
            {
                var et = ft.GetElementType();
                var items = e.EnumerateArray().Select(x => Value(x, et, bundle, root)).ToArray();
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = ft.GetGenericArguments()[0];
                var list = (System.Collections.IList)Activator.CreateInstance(ft);
                foreach (var x in e.EnumerateArray()) list.Add(Value(x, et, bundle, root));
                return list;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var vt = ft.GetGenericArguments()[1];
                var dict = (System.Collections.IDictionary)Activator.CreateInstance(ft);
                foreach (var x in e.EnumerateObject()) dict[x.Name] = Value(x.Value, vt, bundle, root);
                return dict;
            }
            if (typeof(Object).IsAssignableFrom(ft) && e.ValueKind == JsonValueKind.String)
            {
                string s = e.GetString();
                if (s.StartsWith("~"))
                {
                    Transform t = s.Length == 1 ? root.transform : root.transform.Find(s.Substring(1));
                    if (t == null) throw new InvalidDataException("No object " + s + " below " + root.name);
                    return ft == typeof(GameObject) ? (object)t.gameObject : ft == typeof(Transform) ? t : t.GetComponent(ft);
                }
                if (s.StartsWith("@"))
                {
                    var o = bundle?.Resolve(s.Substring(1));
                    if (o is GameObject g && typeof(Component).IsAssignableFrom(ft)) return g.GetComponent(ft);
                    return o;
                }
            }
            if (e.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(ft))
            {
                object v = Activator.CreateInstance(ft, true);
                Fields(v, e, bundle, null, null);
                return v;
            }
            throw new InvalidDataException("Cannot read " + e + " as " + ft.Name);
        }

        internal static string Str(JsonElement e, string n) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        private static int Int(JsonElement e, string n, int d) => e.TryGetProperty(n, out var v) ? v.GetInt32() : d;
        private static float[] Floats(JsonElement e) => e.EnumerateArray().Select(x => x.GetSingle()).ToArray();
        private static Vector3 V3(JsonElement e) { var f = Floats(e); return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0); }

        internal static Color HexColor(string s)
        {
            s = s.TrimStart('#');
            float C(int i) => i + 2 <= s.Length ? int.Parse(s.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(C(0), C(2), C(4), C(6));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum LocalPhysicsMode { None = 0 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => name != null;
        /// <summary>
        /// An invalid or unloaded scene yields an empty array here, while Unity throws an
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() { string n = name; return SceneRoots.All.Where(g => g.sceneName == n && n != null).ToArray(); }
    }

    /// <summary>A scene is found in a loaded bundle's "scenes"; loading builds its objects 0.1 s of engine time later (a few frames, as on a device).</summary>
    public static class SceneManager
    {
        internal static readonly List<string> loadedScenes = new List<string>();

        public static Scene GetSceneByName(string n) => loadedScenes.Contains(n) ? new Scene { name = n } : new Scene();

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var bundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.HasScene(sceneName));
            if (bundle == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            JsonElement roots = bundle.Scene(sceneName);
            EngineLoop.Later(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    // Single mode destroys only objects in SceneRoots.All whose sceneName is set,
                    // so any root without one survives. Unity destroys all objects of the unloaded
                    // scenes except those marked DontDestroyOnLoad.
                    foreach (var g in SceneRoots.All.Where(g => g.sceneName != null).ToList()) g.DestroyNow();
                    loadedScenes.Clear();
                }
                foreach (var r in roots.EnumerateArray())
                {
                    var go = Placeholder.Tree(r, null, bundle, new List<Action<GameObject>>(), null);
                    foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.sceneName = sceneName;
                    go.AwakeTree();
                }
                loadedScenes.Add(sceneName);
                op.Complete();
            }, 0.1);
            return op;
        }

        /// <summary>Stand-in driver: forget the loaded scenes (between runs).</summary>
        public static void ResetLoaded() { loadedScenes.Clear(); }
    }
}
