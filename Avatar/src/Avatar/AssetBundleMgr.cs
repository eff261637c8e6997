/*
 * Loads assets from the hot-update asset bundles under <updatePath>/assetbundles. Init reads the
 * main manifest bundle "assetbundles"; a bundle is loaded after all the bundles the manifest says
 * it depends on, and every loaded bundle stays cached by its name (for example "parts/n_top_1_00")
 * until it is unloaded. The Load methods are asynchronous: the callback runs on a later frame, and
 * gets null when the bundle or the asset is missing. DownloadMgr replaces bundles and the manifest
 * through the cache methods after a download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Framework;
using Object = UnityEngine.Object;

namespace Avatar
{
    /// <summary>
    /// 资源包管理类
    /// </summary>
    public class AssetBundleMgr : Singleton<AssetBundleMgr>
    {
        private const string MANIFEST_BUNDLE = "assetbundles";
        private const string MANIFEST_ASSET = "AssetBundleManifest";
        // 各类资源所在的子目录
        private const string AVATAR_PATH = "avatar/";
        private const string PARTS_PATH = "parts/";
        private const string MESH_PATH = "mesh/";
        private const string PROP_PATH = "prop/";
        private const string DECAL_PATH = "decal/";

        private AssetBundleManifest _manifest = null;
        private Dictionary<string, AssetBundle> _assetBundleCache = new Dictionary<string, AssetBundle>();

        public void Init()
        {
            Singleton<DebugMgr>.Instance.Log("AssetBundleMgr Init", "AVATAR");
            LoadManifest();
        }

        /// <summary>
        /// 读取主清单. Without it bundles still load, but their dependencies are not loaded first.
        /// </summary>
        private void LoadManifest()
        {
            string manifestPath = Singleton<FileUtils>.Instance.GetFileUpdateAssetsPath(MANIFEST_BUNDLE);
            if (!File.Exists(manifestPath))
            {
                Singleton<DebugMgr>.Instance.LogError("AssetBundleMgr manifest not found:" + manifestPath, "SCRIPT ERROR");
                return;
            }
            AssetBundle bundle = AssetBundle.LoadFromFile(manifestPath);
            if (bundle == null)
            {
                return;
            }
            _manifest = bundle.LoadAsset<AssetBundleManifest>(MANIFEST_ASSET);
            // Unload(false) keeps the manifest object alive after the bundle is released.
            bundle.Unload(false);
        }

        #region 缓存

        public void SetNewManifest(AssetBundleManifest manifest)
        {
            _manifest = manifest;
        }

        public string[] GetAssetBundleAllDependencies(string abName)
        {
            if (_manifest == null)
            {
                return new string[0];
            }
            return _manifest.GetAllDependencies(abName);
        }

        /// <summary>
        /// The cached bundle, or null when it is not loaded.
        /// </summary>
        public AssetBundle GetAssetBundleCache(string abName)
        {
            AssetBundle bundle;
            _assetBundleCache.TryGetValue(abName, out bundle);
            return bundle;
        }

        public void UpdateAssetBundleCache(string abName, AssetBundle bundle)
        {
            _assetBundleCache[abName] = bundle;
        }

        /// <summary>
        /// Forgets the bundle without unloading it; the caller has unloaded it already.
        /// </summary>
        public void RemoveCache(string abName)
        {
            _assetBundleCache.Remove(abName);
        }

        /// <summary>
        /// 释放资源包. Unload(false) keeps the objects already made from it, so avatars that use
        /// them stay intact, and the next load reads the file again.
        /// </summary>
        public void UnLoad(string abName)
        {
            AssetBundle bundle = GetAssetBundleCache(abName);
            if (bundle != null)
            {
                bundle.Unload(false);
            }
            _assetBundleCache.Remove(abName);
        }

        /// <summary>
        /// Loads the bundle and its dependencies again from the update path, after a download
        /// has replaced the files.
        /// </summary>
        public void ReloadAssetBundle(string abName)
        {
            UnLoad(abName);
            LoadAssetBundle(abName);
        }

        /// <summary>
        /// Returns the cached bundle, or loads it from the update path after its dependencies.
        /// Null when the file is missing.
        /// </summary>
        private AssetBundle LoadAssetBundle(string abName)
        {
            AssetBundle bundle = GetAssetBundleCache(abName);
            if (bundle != null)
            {
                return bundle;
            }

            string[] dependencies = GetAssetBundleAllDependencies(abName);
            for (int i = 0; i < dependencies.Length; i++)
            {
                string dependency = dependencies[i];
                if (GetAssetBundleCache(dependency) == null)
                {
                    AssetBundle dependencyBundle = LoadFromUpdatePath(dependency);
                    if (dependencyBundle != null)
                    {
                        _assetBundleCache[dependency] = dependencyBundle;
                    }
                }
            }

            bundle = LoadFromUpdatePath(abName);
            if (bundle != null)
            {
                _assetBundleCache[abName] = bundle;
            }
            return bundle;
        }

        private AssetBundle LoadFromUpdatePath(string abName)
        {
            string path = Singleton<FileUtils>.Instance.GetFileUpdateAssetsPath(abName);
            if (!File.Exists(path))
            {
                Singleton<DebugMgr>.Instance.Log("AssetBundle not exist:" + path, "AVATAR");
                return null;
            }
            return AssetBundle.LoadFromFile(path);
        }

        #endregion

        #region 加载资源

        /// <summary>
        /// 加载资源包中名为 assetName 的资源
        /// </summary>
        public void LoadResAsync<T>(string abName, string assetName, Action<T> callback) where T : Object
        {
            CoroutineHelper.instance.DoFunc("LoadResAsync", IELoadRes(abName, assetName, false, callback), false);
        }

        /// <summary>
        /// Finds the asset among all assets of type T in the bundle, sub-assets included, such as
        /// the sprites of an atlas.
        /// </summary>
        public void LoadAllResAsync<T>(string abName, string assetName, Action<T> callback) where T : Object
        {
            CoroutineHelper.instance.DoFunc("LoadAllResAsync", IELoadRes(abName, assetName, true, callback), false);
        }

        // 身体模型 avatar/<abName>
        public void LoadBodyAsync(string abName, string assetName, Action<GameObject> callback)
        {
            LoadResAsync(AVATAR_PATH + abName, assetName, callback);
        }

        // 部件材质 parts/<abName>
        public void LoadPartsAsync(string abName, string assetName, Action<Material> callback)
        {
            LoadResAsync(PARTS_PATH + abName, assetName, callback);
        }

        // 模型 mesh/<abName>
        public void LoadMeshAsync(string abName, string assetName, Action<GameObject> callback)
        {
            LoadResAsync(MESH_PATH + abName, assetName, callback);
        }

        // 道具材质 prop/<abName>
        public void LoadPropAsync(string abName, string assetName, Action<Material> callback)
        {
            LoadResAsync(PROP_PATH + abName, assetName, callback);
        }

        // 贴花贴图 decal/<abName>
        public void LoadDecalAsync(string abName, string assetName, Action<Texture> callback)
        {
            LoadResAsync(DECAL_PATH + abName, assetName, callback);
        }

        private IEnumerator IELoadRes<T>(string abName, string assetName, bool fromAll, Action<T> callback) where T : Object
        {
            // The callback always comes on a later frame, never inside the Load call.
            yield return null;

            T asset = null;
            AssetBundle bundle = LoadAssetBundle(abName);
            if (bundle != null)
            {
                if (fromAll)
                {
                    T[] assets = bundle.LoadAllAssets<T>();
                    for (int i = 0; i < assets.Length; i++)
                    {
                        if (assets[i].name.Equals(assetName))
                        {
                            asset = assets[i];
                            break;
                        }
                    }
                }
                else
                {
                    asset = bundle.LoadAsset<T>(assetName);
                }
            }

            if (asset == null)
            {
                Singleton<DebugMgr>.Instance.Log("LoadRes missing " + abName + ":" + assetName, "AVATAR");
            }
            callback?.Invoke(asset);
        }

        #endregion

        public void Dispose()
        {
            // Unload(false), as in UnLoad, so objects still in the scene keep their assets.
            foreach (var item in _assetBundleCache)
            {
                if (item.Value != null)
                {
                    item.Value.Unload(false);
                }
            }
            _assetBundleCache.Clear();
            _manifest = null;
            Singleton<DebugMgr>.Instance.Log("AssetBundleMgr Dispose", "AVATAR");
        }
    }
}
