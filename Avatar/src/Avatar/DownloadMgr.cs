/*
 * Keeps the avatar asset bundles on disk in step with a resource server through three flows that
 * share PlayerPrefs hash records and the downlist.cfg line format name#md5#size#bareName. Init
 * copies every bundle in the shipped StreamingAssets manifest into the update path when the app
 * version changes, writes a local downlist once all copies finish, and then starts the game.
 * DownloadSinglePart fetches one bundle plus its mesh, its dependencies and the main manifest when
 * they differ from the local downlist, stages them in a temp folder, copies them into place and
 * reports progress to native code. StartDownload runs a repeating room update: it resolves the
 * server version, downlist and manifest, downloads changed dependencies and meshes, then every
 * part that RecordUserPartsInfo stored for each user, refreshes those avatars and schedules the
 * next pass. Per-file MD5 hashes kept in PlayerPrefs decide what counts as changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;
using Framework;
using LitJson;
using UnityEngine.Networking;
using Object = System.Object;

namespace Avatar
{
    /// <summary>
    /// Used as a singleton; the counters, downlistData and userPartInfoDic below are instance state
    /// shared by every coroutine this class starts through CoroutineHelper.
    /// </summary>
    public class DownloadMgr : Singleton<DownloadMgr>
    {
        #region Member Variable
        /// <summary>
        /// PlayerPrefs key for the app version whose shipped assets were last copied into the
        /// update path; IsNeedCopyAppAssets compares it with GameMgr's AppVersion.
        /// </summary>
        private string APP_RES_VERSION = "APP_RES_VERSION";
        /// <summary>
        /// PlayerPrefs key for the server resource version used by the room update; seeded with
        /// _defaultServerResVersion and overwritten by GetServerResVersion when the server reports
        /// another value.
        /// </summary>
        private string SERVER_RES_VERSION = "SERVER_RES_VERSION";
        /// <summary>
        /// Appended to Application.streamingAssetsPath in GetAllAssetsInfo; with
        /// mainAssetBundleName it locates the manifest bundle shipped inside the app.
        /// </summary>
        private string assetBundlePath = "/assetbundles/";
        private string mainAssetBundleName = "assetbundles";
        /// <summary>
        /// Downlist lines collected by SaveFileMD5 during the first-launch copy; CreateDownlistFile
        /// joins them into downlist.cfg after every copy has finished.
        /// </summary>
        private List<string> downlistData = new List<string>();
        /// <summary>
        /// Seconds to wait before retrying a failed request in the room-update coroutines.
        /// </summary>
        private int _retryIntervalTime = 5;
        /// <summary>
        /// Counts successful CopyFileToUpdatePath writes; when it reaches the asset count it is
        /// reset to zero and CopyOver runs.
        /// </summary>
        private int needCopyFilesCount = 0;
        /// <summary>
        /// Counts DownloadUserParts coroutines that have finished in the current pass; reaching the
        /// user count resets it and schedules ReStartDownload.
        /// </summary>
        private int updateUserCount = 0;
        /// <summary>
        /// Seconds ReStartDownload waits before starting the next room update pass.
        /// </summary>
        private int _updateReStartTime = 30;
        /// <summary>
        /// User id to the part names stored by RecordUserPartsInfo; GetAllNeedDownloadDependencies
        /// snapshots it at the start of each pass.
        /// </summary>
        private Dictionary<string, List<string>> userPartInfoDic = new Dictionary<string, List<string>>();
        #endregion
        
        #region Const Variable
        private const string ASSETBUNDLES = "assetbundles";
        /// <summary>
        /// Manifest file listing each bundle as name#md5#size#bareName; a local copy lives in the
        /// update assets path and server copies are fetched per version.
        /// </summary>
        private const string DOWNLIST = "downlist.cfg";
        /// <summary>
        /// Folder under FileUtils' write path where DownloadSinglePart stages files, in a subfolder
        /// named after the requested bundle's file name.
        /// </summary>
        private const string UNITY_DOWNLOAD = "unity_download";
        /// <summary>
        /// Written into SERVER_RES_VERSION by SetDefaultServerResVersion only when no version is
        /// stored yet.
        /// </summary>
        private const string _defaultServerResVersion = "100";
        /// <summary>
        /// Bundle names from GetAllAssetsInfo for the current copy pass, with the manifest bundle
        /// name as the last entry.
        /// </summary>
        string[] allLocalAssets;
        #endregion

        #region PlayerPrefs MD5
        /// <summary>
        /// 获取文件MD5
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetFileMD5Record(string fileName)
        {
            // The update code keys these records by the name it passes, mostly bare file names
            // from Path.GetFileName, so the key carries no folder part.
            return PlayerPrefs.GetString(fileName);
        }

        /// <summary>
        /// 设置文件MD5
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileMD5"></param>
        public void SetFileMD5Record(string fileName, string fileMD5)
        {
            // A later write to the same key replaces the earlier hash, so the record holds the
            // last hash stored for that name.
            PlayerPrefs.SetString(fileName,fileMD5);
        }
        #endregion

        #region Avatar Util Method
        /// <summary>
        /// 判断是否已经下载
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public bool IsFileExists(string fileUrl)
        {
            // Takes everything after the first assetbundles/ in the URL: for a URL ending in
            // assetbundles/parts/hair_01 the start index skips the folder name and its slash,
            // which leaves parts/hair_01.
            int startIndex = fileUrl.IndexOf(ASSETBUNDLES) + ASSETBUNDLES.Length + 1;
            string abPath = fileUrl.Substring(startIndex);
            return IsFileExistsInUpdatePath(abPath);
        }

        /// <summary>
        /// 在更新路径下是否存在
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool IsFileExistsInUpdatePath(string fileName)
        {
            // Builds the path from FileUtils' update path, the assetbundles folder and the
            // relative bundle name, then checks only whether that file exists.
            string filePath = Path.Combine(Singleton<FileUtils>.GetInstance().GetFileUpdatePath(""), ASSETBUNDLES,fileName);
            return File.Exists(filePath);
        }

        /// <summary>
        /// 在StreamingAssetsPath路径下是否存在
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        private IEnumerator IsFileExistsInAssetsPath(string fileName, Action<bool, byte[]> callback)
        {
            // Reads through UnityWebRequest rather than File.Exists; the callback receives true
            // with the bytes on success, or false with null on a connection or protocol error.
            string filePath = Path.Combine(Application.streamingAssetsPath, ASSETBUNDLES, fileName);
            using (UnityWebRequest request = UnityWebRequest.Get(filePath))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    callback?.Invoke(false, null);
                }
                else
                {
                    callback?.Invoke(true, request.downloadHandler.data);
                }
            }
        }

        /// <summary>
        /// AssetBundles文件写到update路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileData"></param>
        public void CreateFileToUpdatePath(string fileName, byte[] fileData)
        {
            // Creates the parent folder when needed and then overwrites any existing file at the
            // resolved path.
            string filePath = Singleton<FileUtils>.Instance.GetFileUpdateAssetsPath(fileName);
            string rootPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(rootPath)) Directory.CreateDirectory(rootPath);
            File.WriteAllBytes(filePath, fileData);
        }

        /// <summary>
        /// 用户模型单部位下载
        /// </summary>
        /// <param name="abUrl"></param>
        /// <param name="partName"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public IEnumerator DownloadSinglePart(string abUrl, string partName, JsonData resp)
        {
            // Set by any failing callback and checked after each awaited step, so the coroutine
            // ends right after progress -1 has been sent.
            bool isNeedInterrupt = false;
            // Server entries that are missing from the local downlist or carry a different MD5;
            // only names found here are downloaded in the end.
            Dictionary<string, HotfixMgr.DLCInfo> diffResList = new Dictionary<string, HotfixMgr.DLCInfo>();
            List<string> downloadList = new List<string>();
            // ChannelMgr derives the version from abUrl, and every URL below uses that version, so
            // all files come from the same release as the requested bundle.
            string version = Singleton<ChannelMgr>.Instance.GetServerAssetsVersion(abUrl);
            string downlistUrl = Singleton<ChannelMgr>.Instance.GetUpdateConfigUrl(version, DOWNLIST);
            // The steps after this yield read diffResList and isNeedInterrupt, which are set
            // inside this callback.
            yield return CoroutineHelper.instance.DoFunc("DownloadFile",DownloadFile(downlistUrl, (fileData) =>
            {
                if (fileData != null)
                {
                    Singleton<DebugMgr>.Instance.Log($"DownloadSinglePart 清单文件下载完成", "AVATAR");
                    // Parses the server list, with entries keyed by relative bundle path, and the
                    // local downlist, then keeps the server entries that are new or whose MD5
                    // differs.
                    Dictionary<string, HotfixMgr.DLCInfo> serverResDic =  ParseResFile(fileData, downlistUrl);
                    Dictionary<string, HotfixMgr.DLCInfo> localResDic = ParseLocalResDic();
                    diffResList = GetFullDownloadResList(serverResDic, localResDic);
                    Singleton<DebugMgr>.Instance.Log($"差异数量:{diffResList.Count}","AVATAR");
                }
                else
                {
                    Singleton<DebugMgr>.Instance.LogError(downlistUrl + " download fail", "SCRIPT ERROR");
                    // Progress -1 tells the native side the download failed; the same message with
                    // 100 marks success at the end.
                    resp["progress"] = -1;
                    Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_download_progress", resp);
                    isNeedInterrupt = true;
                }
            }));
            if (isNeedInterrupt)
            {
                yield break;
            }
            // The last path segment of abUrl names the staging folder and is passed to
            // AvatarUtil.GetMeshNameInfo, whose two results serve as the mesh bundle name and the
            // mesh asset name searched for below.
            string fileName = Path.GetFileName(abUrl);
            Singleton<DebugMgr>.Instance.Log("DownloadSinglePart fileName:" + fileName, "AVATAR");
            string[] meshNameInfo = AvatarUtil.GetMeshNameInfo(fileName);
            string meshAssetBundleName = meshNameInfo[0];
            string meshName = meshNameInfo[1];
            Singleton<DebugMgr>.Instance.Log("DownloadSinglePart meshAssetBundleName:" + meshAssetBundleName, "AVATAR");
            Singleton<DebugMgr>.Instance.Log("DownloadSinglePart meshName:" + meshName, "AVATAR");
            // Mesh bundles sit under mesh/, so mesh/<meshAssetBundleName> is both the cache key
            // and the downlist key.
            string meshAssetBundleCacheName = Path.Combine("mesh", meshAssetBundleName);
            AssetBundle meshBundle = Singleton<AssetBundleMgr>.Instance.GetAssetBundleCache(meshAssetBundleCacheName);
            string[] assetNames = null;
            // A mesh bundle that is not cached but exists on disk is loaded only to list its asset
            // names and then unloaded with true. If it is neither cached nor on disk, assetNames
            // stays null and the mesh counts as missing.
            if (meshBundle == null)
            {
                Singleton<DebugMgr>.Instance.Log(meshAssetBundleCacheName + " is not in cache", "AVATAR");
                if (File.Exists(Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(meshAssetBundleCacheName)))
                {
                    AssetBundle unCacheMeshBundle = AssetBundle.LoadFromFile(Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(meshAssetBundleCacheName));
                    assetNames = unCacheMeshBundle.GetAllAssetNames();
                    unCacheMeshBundle.Unload(true);
                }
            }
            else
            {
                assetNames = meshBundle.GetAllAssetNames();
            }

            // The mesh is skipped only when three checks pass: it is in the diff, its PlayerPrefs
            // hash equals the server hash, and one of its asset names contains meshName. A mesh
            // absent from the diff is still added here, but the diff filter further down drops it.
            bool needDownload = true;
            if (diffResList.ContainsKey(meshAssetBundleCacheName))
            {
                HotfixMgr.DLCInfo partInfo = diffResList[meshAssetBundleCacheName];
                if (GetFileMD5Record(meshAssetBundleName).Equals(partInfo.md5))
                {
                    if (assetNames != null)
                    {
                        for (int i = 0; i < assetNames.Length; i++)
                        {
                            Singleton<DebugMgr>.Instance.Log($"assetName:{i},{assetNames[i]}", "AVATAR");
                            if (assetNames[i].Contains(meshName))
                            {
                                Singleton<DebugMgr>.Instance.Log("本地有模型资源," + assetNames[i], "AVATAR");
                                needDownload = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (needDownload)
            {
                Singleton<DebugMgr>.Instance.Log("本地没有模型资源," + meshAssetBundleCacheName, "AVATAR");
                downloadList.Add(meshAssetBundleCacheName);
            }

            // Same substring rule as IsFileExists; the relative bundle path is used as the
            // manifest key, the downlist key and the bundle name to reload at the end.
            int startIndex = abUrl.IndexOf(ASSETBUNDLES) + ASSETBUNDLES.Length + 1;
            string needDownloadAssetBundleName = abUrl.Substring(startIndex);
            downloadList.Add(needDownloadAssetBundleName);
            // Fetches the server manifest bundle. DownloadMainAssetBundle installs it on
            // AssetBundleMgr and passes back every dependency of the requested bundle, and each
            // one is appended to the download list.
            string mainABUrl = Singleton<ChannelMgr>.Instance.GetUpdateUrl(version, ASSETBUNDLES);
            yield return CoroutineHelper.instance.DoFunc("DownloadMainAssetBundle",DownloadMainAssetBundle(mainABUrl, needDownloadAssetBundleName, (dependencies, fileData) =>
            {
                if (fileData != null)
                {
                    Singleton<DebugMgr>.Instance.Log($"依赖表长度:{dependencies.Length}","AVATAR");
                    for (int i = 0; i < dependencies.Length; i++)
                    {
                        downloadList.Add(dependencies[i]);
                    }
                    
                }
                else
                {
                    Singleton<DebugMgr>.Instance.LogError("Read mainABUrl:" + mainABUrl + " fail !!!", "SCRIPT ERROR");
                    resp["progress"] = -1;
                    Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_download_progress", resp);
                    isNeedInterrupt = true;
                }
            }));
            
            if (isNeedInterrupt)
            {
                yield break;
            }
            
            // The manifest bundle is added last, so its file on disk is replaced only if the diff
            // also lists it.
            downloadList.Add(ASSETBUNDLES);

            // Removes any leftover staging folder for this bundle name. This also removes the
            // manifest copy DownloadMainAssetBundle just wrote there; the loop below downloads the
            // main bundle again when the diff lists it.
            string downloadTempPathName = fileName;
            string downloadTempPath = Singleton<FileUtils>.GetInstance().GetWritePath(Path.Combine(UNITY_DOWNLOAD, downloadTempPathName));
            if (Directory.Exists(downloadTempPath))
            {
                Directory.Delete(downloadTempPath,true);
                Singleton<DebugMgr>.Instance.Log("删除原有文件夹:" + downloadTempPath, "AVATAR");
            }

            // Keeps only the entries present in diffResList, in their original order. Example:
            // [mesh/m1, parts/hair_01, dep/a, assetbundles] with a diff of {parts/hair_01, dep/a}
            // becomes [parts/hair_01, dep/a].
            List<string> tempDownloadList = new List<string>();
            for (int i = 0; i < downloadList.Count; i++)
            {
                Singleton<DebugMgr>.Instance.Log("预计需要下载:" + downloadList[i], "AVATAR");
                Singleton<DebugMgr>.Instance.Log($"查询:{diffResList.ContainsKey(downloadList[i])}", "AVATAR");
                if (diffResList.ContainsKey(downloadList[i]))
                {
                    tempDownloadList.Add(downloadList[i]);
                }
            }
            downloadList = tempDownloadList;

            // MD5 of each downloaded file's bytes, keyed by relative bundle path; later written to
            // PlayerPrefs and to the local downlist.
            Dictionary<string, string> downloadFileMD5Dic = new Dictionary<string, string>();
            for (int i = 0; i < downloadList.Count; i++)
            {
                string _downloadFileName = downloadList[i];
                Singleton<DebugMgr>.Instance.Log($"真正需要下载:{i},{_downloadFileName}", "AVATAR");
                string fileUrl = Singleton<ChannelMgr>.Instance.GetUpdateUrl(version, _downloadFileName);
                Singleton<DebugMgr>.Instance.Log("fileUrl:" + fileUrl, "AVATAR");
                // Files download one at a time into the staging folder under their bare file name.
                // The first failure sends progress -1 and ends the coroutine before the install
                // step, so no file in the update path has been replaced yet.
                yield return CoroutineHelper.instance.DoFunc("DownloadFile",DownloadFile(fileUrl,(fileData) =>
                {
                    if (fileData != null)
                    {
                        string _md5 = Singleton<FileUtils>.GetInstance().GetFileMD5(fileData);
                        downloadFileMD5Dic.Add(_downloadFileName, _md5);
                        string _fileName = Path.GetFileName(fileUrl);
                        Singleton<DebugMgr>.Instance.Log("downloadFileName:" + _fileName + " success !!!", "AVATAR");
                        CreateDownloadTempFile(downloadTempPathName, _fileName, fileData);
                        
                    }
                    else
                    {
                        Singleton<DebugMgr>.Instance.LogError(fileUrl + " download fail", "SCRIPT ERROR");
                        resp["progress"] = -1;
                        Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_download_progress", resp);
                        isNeedInterrupt = true;
                    }
                }));
                if (isNeedInterrupt)
                {
                    yield break;
                }
            }

            // Install step: each staged file replaces the file at its update path, with folders
            // created for new files. Its hash is then stored under its bare name, and a downlist
            // line is built for it.
            Dictionary<string, string> downloadLocalResDic = new Dictionary<string, string>();
            for (int i = 0; i < downloadList.Count; i++)
            {
                string _filePath = downloadList[i];
                string _fullFilePath = Singleton<FileUtils>.Instance.GetFileUpdateAssetsPath(_filePath);
                string _fileName = Path.GetFileName(_filePath);
                string _sourceFilePath = Path.Combine(downloadTempPath, _fileName);
                // File.Copy without the overwrite flag throws when the target exists, which is why
                // an existing file is deleted first.
                if (File.Exists(_fullFilePath))
                {
                    Singleton<DebugMgr>.Instance.Log("删除文件:" + _fullFilePath, "AVATAR");
                    File.Delete(_fullFilePath);
                }
                else
                {
                    string _fileFullDirectory = Path.GetDirectoryName(_fullFilePath);
                    if (!Directory.Exists(_fileFullDirectory))
                    {
                        Directory.CreateDirectory(_fileFullDirectory);
                    }
                }
                File.Copy(_sourceFilePath, _fullFilePath);
                if (downloadFileMD5Dic.ContainsKey(_filePath))
                {
                    string _fileInfo = SaveDownloadFileMD5(_filePath, downloadFileMD5Dic[_filePath]);
                    Singleton<DebugMgr>.Instance.Log("拼接MD5信息:" + _fileInfo, "AVATAR");
                    downloadLocalResDic.Add(_filePath, _fileInfo);
                }
            }
            
            // Merges the new lines into downlist.cfg, so the next diff treats these files as
            // current.
            if (downloadLocalResDic.Count > 0)
            {
                UpdateLocalResList(downloadLocalResDic);
            }

            // The staging folder is removed only after every staged file has been copied into
            // place.
            if (Directory.Exists(downloadTempPath))
            {
                Directory.Delete(downloadTempPath, true);
                Singleton<DebugMgr>.Instance.Log("删除文件夹:" + downloadTempPath, "AVATAR");
            }

            // Cached bundles of replaced files are unloaded so that later loads read the new
            // files; the requested bundle is then reloaded through AssetBundleMgr.
            for (int i = 0; i < downloadList.Count; i++)
            {
                string _abName = downloadList[i];
                AssetBundle _assetBundleCache = Singleton<AssetBundleMgr>.Instance.GetAssetBundleCache(_abName);
                if (_assetBundleCache != null)
                {
                    Singleton<DebugMgr>.Instance.Log(_abName + "在缓存内需要替换清除", "AVATAR");
                    Singleton<AssetBundleMgr>.Instance.UnLoad(_abName);  // 清掉缓存, 下次直接加载新下载的ab
                    Singleton<DebugMgr>.Instance.Log(_abName + "在缓存内需要替换清除1", "AVATAR");
                }
            }

            Singleton<AssetBundleMgr>.Instance.ReloadAssetBundle(needDownloadAssetBundleName);
            
            Singleton<DebugMgr>.Instance.Log("-------全部下载完成!!!", "AVATAR");
            // Sent once the install finishes, even when the diff listed none of the candidate
            // files.
            resp["progress"] = 100;
            Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_download_progress", resp);
        }
        #endregion

        #region StartGame Copy Update Assets To Path
        /// <summary>
        /// 启动游戏查询
        /// </summary>
        public void Init()
        {
            // The default server version is seeded first, so GetResVersion has a value before the
            // first room update runs.
            SetDefaultServerResVersion();
            // When the stored app version differs, or none is stored, the full copy runs and
            // starts the game itself through CopyOver; otherwise the game starts at once.
            if (IsNeedCopyAppAssets(Singleton<GameMgr>.Instance.AppVersion))
            {
                Singleton<DebugMgr>.Instance.Log("---拷贝本地的资源---", "AVATAR");
                CopyLocalAssetsToUpdatePath();
            }
            else
            {
                StartGame();
            }
        }
        
        private void StartGame()
        {
            Singleton<GameMgr>.Instance.InitGameMgr();
        }

        /// <summary>
        /// 记录当前App的应用资源版本
        /// </summary>
        /// <param name="curAppVersion"></param>
        public void SetAppAssetsVersion(string curAppVersion)
        {
            // Within this class it is called only from CopyOver after every file has been copied,
            // so a copy that never completes starts again on the next launch.
            PlayerPrefs.SetString(APP_RES_VERSION, curAppVersion);
        }

        /// <summary>
        /// 需要拷贝本地的资源
        /// </summary>
        /// <param name="localAssetsVersion"></param>
        /// <returns></returns>
        public bool IsNeedCopyAppAssets(string localAssetsVersion)
        {
            // Plain string equality, so any difference, including an older app version, triggers a
            // copy.
            string localAssetsVersionTemp = PlayerPrefs.GetString(APP_RES_VERSION);
            if (localAssetsVersionTemp.Equals(localAssetsVersion))
            {
                return false;
            }
            return true;
        }

        private void SetDefaultServerResVersion()
        {
            // Seeds the default only when no version is stored, so a version saved by an earlier
            // room update survives restarts.
            if (PlayerPrefs.GetString(SERVER_RES_VERSION).Equals(string.Empty))
            {
                PlayerPrefs.SetString(SERVER_RES_VERSION, _defaultServerResVersion);
            }
        }

        private void SetResVersion(string version)
        {
            PlayerPrefs.SetString(SERVER_RES_VERSION, version);
        }

        private string GetResVersion()
        {
            return PlayerPrefs.GetString(SERVER_RES_VERSION);
        }

        /// <summary>
        /// 启动游戏主动拷贝
        /// </summary>
        /// <returns></returns>
        public string[] GetAllAssetsInfo()
        {
            // Loads the shipped manifest bundle from StreamingAssets/assetbundles/assetbundles and
            // lists its bundles, plus one extra slot for the manifest bundle itself. Example: a
            // manifest with 3 bundles gives a 4-entry array ending with assetbundles.
            StringBuilder stringBuilder = new StringBuilder();
            string assetBundleFullPath = stringBuilder.Append(Application.streamingAssetsPath).Append(assetBundlePath).ToString();

            AssetBundle assetBundle = AssetBundle.LoadFromFile(assetBundleFullPath + mainAssetBundleName);
            
            AssetBundleManifest assetBundleManifests = assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            string[] allFileNames = assetBundleManifests.GetAllAssetBundles();
            string[] assetNameArr = new string[allFileNames.Length+1];
            for (var i = 0; i < allFileNames.Length; i++)
            {
                assetNameArr[i] = allFileNames[i];
            }
            assetNameArr[allFileNames.Length] = ASSETBUNDLES;
            Singleton<DebugMgr>.Instance.Log("DownloadMgr:GetAllAssetsInfo abName1:" + assetBundleFullPath + mainAssetBundleName, "AVATAR");
            // Unload(true) also frees the manifest object; only the copied name strings are
            // returned.
            assetBundle.Unload(true);
            Singleton<DebugMgr>.Instance.Log("DownloadMgr:GetAllAssetsInfo abName2:" + assetBundleFullPath + mainAssetBundleName, "AVATAR");
            return assetNameArr;
        }

        /// <summary>
        /// 拷贝到UpdatePath路径
        /// </summary>
        public void CopyLocalAssetsToUpdatePath()
        {
            // Deletes the whole update path before copying, so files downloaded earlier are
            // discarded and replaced with the app's shipped copies.
            try
            { 
                allLocalAssets = GetAllAssetsInfo();
                string updateFullPath = Singleton<FileUtils>.GetInstance().GetUpdatePath();
                Singleton<DebugMgr>.Instance.Log("updatePath:" + updateFullPath, "AVATAR");
                string updateAssetsFullPath = Path.Combine(updateFullPath, ASSETBUNDLES);
                Singleton<DebugMgr>.Instance.Log("updateAssetsPath:" + updateAssetsFullPath, "AVATAR");
                if (Directory.Exists(updateFullPath))
                {
                    Directory.Delete(updateFullPath,true);
                }
                
                Directory.CreateDirectory(updateFullPath);
                Directory.CreateDirectory(updateAssetsFullPath);
                Debug.Log(string.Format("Copy All Files:{0}",allLocalAssets.Length));
                int allFilesCount = allLocalAssets.Length;
                // Starts one coroutine per file without waiting on it; they may finish in any
                // order, and CopyFileToUpdatePath detects the last one through needCopyFilesCount.
                for (int i = 0; i < allLocalAssets.Length; i++)
                {
                    string _fileName = allLocalAssets[i];
                    CoroutineHelper.instance.DoFunc("CopyFileToUpdatePath", CopyFileToUpdatePath(updateAssetsFullPath, _fileName, allFilesCount));
                }
            }
            catch (Exception ex)
            {
                // Only failures in this synchronous part land here, such as loading the manifest,
                // folder work or starting coroutines; in that case the game is not started from
                // this path.
                Singleton<DebugMgr>.Instance.Log("CopyAllFilesToUpdatePath Catch:" + ex.Message, "AVATAR");
            }
        }

        private void CopyOver()
        {
            // Order matters: the downlist is written from the collected lines, then the app
            // version is recorded so the copy is not repeated, and only then does the game start.
            Singleton<DebugMgr>.Instance.Log("AssetBundles Files All Completed !!!", "AVATAR");
            CreateDownlistFile();
            SetAppAssetsVersion(Singleton<GameMgr>.Instance.AppVersion);
            StartGame();
        }

        /// <summary>
        /// The callback receives the requested path plus either the bytes or null on a connection
        /// or protocol error.
        /// </summary>
        private IEnumerator CheckFileExists(string fileName, Action<string, byte[]> callback)
        {
            string _fileName = fileName;
            using (UnityWebRequest request = UnityWebRequest.Get(_fileName))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    callback?.Invoke(_fileName, null);
                }
                else
                {
                    callback?.Invoke(_fileName, request.downloadHandler.data);
                }
            }
        }

        /// <summary>
        /// 拷贝单个文件到update路径
        /// </summary>
        /// <param name="updateRootPath"></param>
        /// <param name="fileName"></param>
        /// <param name="allFilesCount"></param>
        /// <returns></returns>
        public IEnumerator CopyFileToUpdatePath(string updateRootPath, string fileName,int allFilesCount)
        {
            // FileUtils.GetFilePathViaAssetBundlesPath supplies the source path inside the shipped
            // bundles for this relative name.
            string _fileName = fileName;
            string _updateRootPath = updateRootPath;
            string _filePath = Singleton<FileUtils>.GetInstance().GetFilePathViaAssetBundlesPath(_fileName);
            // Only successful reads are written and counted, so CopyOver needs every listed file
            // to be read. A failed read is logged with its path.
            yield return CoroutineHelper.instance.DoFunc("CheckFileExists", CheckFileExists(_filePath,(_fileNamePath,fileData) =>
            {
                if (fileData != null)
                {
                    CreateFileViaPath(_fileName, _updateRootPath, fileData);
                    needCopyFilesCount++;
                    if (needCopyFilesCount == allFilesCount)
                    {
                        needCopyFilesCount = 0;
                        CopyOver();
                    }
                }
                else
                {
                    Singleton<DebugMgr>.Instance.LogError("CopyFileToUpdatePath Not find file " + _fileNamePath + " from assetbundles!!!", "SCRIPT ERROR");
                }
            }));
        }

        /// <summary>
        /// Writes under fileRootPath and keeps the relative folders of fileName, then records the
        /// file's hash and downlist line through SaveFileMD5.
        /// </summary>
        public void CreateFileViaPath(string fileName, string fileRootPath, byte[] fileData)
        {
            string filePath = Path.Combine(fileRootPath, fileName);
            string rootPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(rootPath)) Directory.CreateDirectory(rootPath);
            FileStream fileStream = File.Create(filePath);
            fileStream.Write(fileData, 0, fileData.Length);
            fileStream.Flush();
            fileStream.Close();
            SaveFileMD5(fileName, filePath, fileData);
        }

        /// <summary>
        /// The staging path is unity_download/&lt;tempPathName&gt;/&lt;fileName&gt; under
        /// FileUtils' write path; File.Create overwrites an existing file of that name.
        /// </summary>
        public void CreateDownloadTempFile(string tempPathName, string fileName, byte[] fileData)
        {
            string filePath = Singleton<FileUtils>.GetInstance().GetWritePath(Path.Combine(UNITY_DOWNLOAD, tempPathName, fileName));
            Singleton<DebugMgr>.Instance.Log("CreateDownloadTempFile:" + filePath + "," + tempPathName + "," + fileName, "AVATAR");
            string rootPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(rootPath)) Directory.CreateDirectory(rootPath);
            FileStream fileStream = File.Create(filePath);
            fileStream.Write(fileData, 0, fileData.Length);
            fileStream.Flush();
            fileStream.Close();
            Singleton<DebugMgr>.Instance.Log("CreateDownloadTempFile:" + filePath + "," + tempPathName + "," + fileName + " create over", "AVATAR");
        }
        
        /// <summary>
        /// The hash comes from the bytes in memory, while the size comes from re-reading the
        /// written file. Example: fileName mesh/hair01 stores its hash under key hair01 and adds
        /// mesh/hair01#&lt;md5&gt;#&lt;size&gt;#hair01 to downlistData.
        /// </summary>
        public void SaveFileMD5(string fileName, string filePath, byte[] fileData)
        {
            string _md5 = Singleton<FileUtils>.GetInstance().GetFileMD5(fileData);
            long fileLength = File.ReadAllBytes(filePath).Length;
            string _updateFileName = Path.GetFileName(fileName);
            PlayerPrefs.SetString(_updateFileName, _md5);
            // 例如：AssetBundles#16be382404a00ddb9ed1cc9394f890a2#21018#main
            string _fileInfo = string.Format("{0}#{1}#{2}#{3}\n", fileName, _md5, fileLength,_updateFileName);
            downlistData.Add(_fileInfo);
        }
        
        /// <summary>
        /// Same line format as SaveFileMD5, but for a file already installed in the update assets
        /// path with a hash computed by the caller. It returns the line instead of collecting it,
        /// and stores the hash under the bare file name.
        /// </summary>
        public string SaveDownloadFileMD5(string fileName,string md5)
        {
            string filePath = Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(fileName);
            long fileLength = File.ReadAllBytes(filePath).Length;
            string _updateFileName = Path.GetFileName(Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(fileName));
            PlayerPrefs.SetString(_updateFileName, md5);
            // 例如：AssetBundles#16be382404a00ddb9ed1cc9394f890a2#21018#main
            return string.Format("{0}#{1}#{2}#{3}\n", fileName, md5, fileLength,_updateFileName);
        }

        private void CreateDownlistFile()
        {
            // Replaces any existing downlist.cfg with exactly the collected lines; each line
            // already ends in a newline, so they are joined with no separator.
            StringBuilder downlistStringBuilder = new StringBuilder();
            for (int i = 0; i < downlistData.Count; i++)
            {
                downlistStringBuilder.Append(downlistData[i]);
            }
            string downlistLocalPath = Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(DOWNLIST);
            if (!Directory.Exists(Path.GetDirectoryName(downlistLocalPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(downlistLocalPath));
            }
            File.WriteAllText(downlistLocalPath, downlistStringBuilder.ToString(), Encoding.UTF8);
        }

        #endregion

        #region Hotfix Download Method
        /// <summary>
        /// Single attempt with no retry: the callback receives the body bytes, or null on a
        /// connection or protocol error.
        /// </summary>
        private IEnumerator DownloadFile(string fileUrl, Action<byte[]> callback)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(fileUrl))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    callback?.Invoke(null);
                }
                else
                {
                    callback?.Invoke(request.downloadHandler.data);
                }
            }
        }

        /// <summary>
        /// On success it writes the manifest bundle to unity_download/&lt;bare
        /// abName&gt;/assetbundles, drops any cached copy of abName and installs the new manifest.
        /// It then reports all dependencies of abName together with the raw bytes. A failure calls
        /// back with two nulls.
        /// </summary>
        private IEnumerator DownloadMainAssetBundle(string fileUrl, string abName, Action<string[], byte[]> callback)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(fileUrl))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    callback?.Invoke(null, null);
                }
                else
                {
                    string fileName = Path.GetFileName(abName);
                    // 写入到unity_download/fileName/assetbundles文件
                    string filePath = Singleton<FileUtils>.GetInstance().GetWritePath(Path.Combine(UNITY_DOWNLOAD,fileName,ASSETBUNDLES));
                    Singleton<DebugMgr>.Instance.Log("DownloadMainAssetBundle:" + filePath, "AVATAR");
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    File.WriteAllBytes(filePath, request.downloadHandler.data);

                    AssetBundle abCache = Singleton<AssetBundleMgr>.Instance.GetAssetBundleCache(abName);
                    if (abCache != null)
                    {
                        Singleton<DebugMgr>.Instance.Log("DownloadMainAssetBundlexxxx1:" + abName, "AVATAR");
                        // Unload(false) leaves objects already loaded from the old bundle in
                        // place; RemoveCache drops the entry so that a later load opens the file
                        // again.
                        abCache.Unload(false);
                        Singleton<DebugMgr>.Instance.Log("DownloadMainAssetBundlexxxx2:" + abName, "AVATAR");
                        Singleton<AssetBundleMgr>.Instance.RemoveCache(abName);
                    }

                    AssetBundle bundle = AssetBundle.LoadFromFile(filePath);
                    AssetBundleManifest manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                    Singleton<AssetBundleMgr>.Instance.SetNewManifest(manifest);

                    string[] dependencies = manifest.GetAllDependencies(abName);
                    callback?.Invoke(dependencies, request.downloadHandler.data);
                    Singleton<DebugMgr>.Instance.Log("DownloadMainAssetBundle11:" + filePath,"AVATAR");
                    // Unload(false) releases the bundle but keeps the loaded manifest object that
                    // AssetBundleMgr now holds; the callback has already run by this point.
                    bundle.Unload(false);
                    Singleton<DebugMgr>.Instance.Log("DownloadMainAssetBundle22:" + filePath, "AVATAR");
                }
            }
        }

        /// <summary>
        /// 更新本地资源清单
        /// </summary>
        /// <param name="downloadResList"></param>
        public void UpdateLocalResList(Dictionary<string, string> downloadResList)
        {
            // OpenOrCreate lets the first merge start from an empty list. Existing lines are
            // rebuilt as name#md5#size#bareName and keyed by name, new lines replace matching
            // names, and the whole map is written back. Example: existing {a, b} plus new {b, c}
            // leaves a unchanged, b replaced and c added.
            string localPath = Singleton<FileUtils>.Instance.GetFileUpdateAssetsPath(DOWNLIST);
            Dictionary<string, string> localResDic = new Dictionary<string, string>();
            using (FileStream fs = File.Open(localPath, FileMode.OpenOrCreate))
            {
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] sArray = line.Split('#');
                        // Each line needs at least three #-separated fields with an integer size
                        // in the third; a shorter line or a non-numeric size throws.
                        HotfixMgr.DLCInfo _localInfo = new HotfixMgr.DLCInfo("", sArray[0], sArray[1], int.Parse(sArray[2]), "");
                        string _fileInfo = string.Format("{0}#{1}#{2}#{3}\n", sArray[0], sArray[1], int.Parse(sArray[2]),Path.GetFileName(sArray[0]));
                        localResDic[_localInfo.name] = _fileInfo;
                    }
                }
            }
            foreach (var item in downloadResList)
            {
                localResDic[item.Key] = item.Value;
            }
            List<string> updateResDicList = new List<string>();
            foreach (var item in localResDic)
            {
                updateResDicList.Add(item.Value);
            }
            // 写入到本地清单
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < updateResDicList.Count; i++)
            {
                stringBuilder.Append(updateResDicList[i]);
            }
            File.WriteAllText(localPath, stringBuilder.ToString(), Encoding.UTF8);
        }

        #endregion

        #region Reset Resource List
        /// <summary>
        /// Parses downlist bytes into entries keyed by their first field, with the name combined
        /// onto targetPath as the first DLCInfo argument. Add throws on a repeated name, whereas
        /// the other parsers keep the last line.
        /// </summary>
        public Dictionary<string, HotfixMgr.DLCInfo> ParseResFile(byte[] bytes,string targetPath)
        {
            Dictionary<string, HotfixMgr.DLCInfo> resDic = new Dictionary<string, HotfixMgr.DLCInfo>();
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (var sr = new StreamReader(ms))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] sArray = line.Split('#');
                        resDic.Add(sArray[0], new HotfixMgr.DLCInfo(Path.Combine(targetPath, sArray[0]), sArray[0], sArray[1], int.Parse(sArray[2]), ""));
                    }
                }
            }
            return resDic;
        }
        
        public Dictionary<string, HotfixMgr.DLCInfo> ParseLocalResDic()
        {
            // OpenOrCreate creates an empty downlist when none exists, so the first diff treats
            // every server entry as new; for a repeated name the last line wins.
            Dictionary<string, HotfixMgr.DLCInfo> resDic = new Dictionary<string, HotfixMgr.DLCInfo>();
            using (FileStream fs = File.Open(Singleton<FileUtils>.Instance.GetFileUpdateAssetsPath(DOWNLIST), FileMode.OpenOrCreate))
            {
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] sArray = line.Split('#');
                        HotfixMgr.DLCInfo info = new HotfixMgr.DLCInfo("", sArray[0], sArray[1], int.Parse(sArray[2]), "");
                        if (resDic.ContainsKey(info.name))
                        {
                            resDic[info.name] = info;
                        }
                        else
                        {
                            resDic.Add(info.name, info);
                        }
                    }
                }
            }
            return resDic;
        }

        /// <summary>
        /// Example: server {a: m1, b: m2, c: m3} against local {a: m1, b: m9} gives {b, c}, because
        /// a matches, b changed and c is new. Entries found only in the local list are ignored.
        /// </summary>
        public Dictionary<string, HotfixMgr.DLCInfo> GetFullDownloadResList(Dictionary<string, HotfixMgr.DLCInfo> serverResDic, Dictionary<string, HotfixMgr.DLCInfo> localResDic)
        {
            Dictionary<string, HotfixMgr.DLCInfo> updateResList = new Dictionary<string, HotfixMgr.DLCInfo>();
            foreach (var item in serverResDic)
            {
                HotfixMgr.DLCInfo serverInfo = item.Value;
                if (localResDic.ContainsKey(serverInfo.name))
                {                    
                    if (localResDic[serverInfo.name].md5 != serverInfo.md5)
                    {
                        updateResList.Add(serverInfo.name, serverInfo);
                    }
                }
                else
                {
                    updateResList.Add(serverInfo.name, serverInfo);
                }
            }
            return updateResList;
        }
        #endregion

        #region New Hotfix Download

        public void RecordUserPartsInfo(UserData.UserModeData userModeData)
        {
            // Does nothing unless ChannelMgr's IsHigherTargetVersion check passes for this first
            // gate.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10600"))
            {
                Singleton<DebugMgr>.Instance.Log("RecordUserPartsInfo", "AVATAR");
                if (userModeData.id == null)
                {
                    Singleton<DebugMgr>.Instance.Log($"用户不存在", "AVATAR");
                }
                else
                {
                    // Each later gate that passes replaces the array with a longer one: 7 slots,
                    // then 9 with Seat and FaceDecal added, then 13 with Eyebrow, Eyelash, Mask
                    // and Headwear added.
                    string[] curPartArr = new string[]
                    {
                        userModeData.Hairstyle, userModeData.Top, userModeData.Bottom, userModeData.Shoe, userModeData.Beard,
                        userModeData.Suit, userModeData.Wing
                    };

                    if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10700"))
                    {
                        curPartArr = new string[]{
                            userModeData.Hairstyle, userModeData.Top, userModeData.Bottom, userModeData.Shoe, userModeData.Beard,
                            userModeData.Suit, userModeData.Wing, userModeData.Seat,userModeData.FaceDecal
                        };  
                    }

                    if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301"))
                    {
                        curPartArr = new string[]{
                            userModeData.Hairstyle, userModeData.Top, userModeData.Bottom, userModeData.Shoe, userModeData.Beard,
                            userModeData.Suit, userModeData.Wing, userModeData.Seat,userModeData.FaceDecal,userModeData.Eyebrow,
                            userModeData.Eyelash, userModeData.Mask, userModeData.Headwear
                        };  
                    }

                    List<string> curPartList = new List<string>();
                    string userId = userModeData.id;
                    // Null slots and names containing empty are skipped, so only real part names
                    // reach the download pass.
                    for (int i = 0; i < curPartArr.Length; i++)
                    {
                        string _part = curPartArr[i];
                        if (_part == null)
                        {
                            Singleton<DebugMgr>.Instance.Log($"没有数据 {i}:{_part}", "AVATAR");
                        }
                        else
                        {
                            if (!_part.Contains("empty"))
                            {
                                curPartList.Add(_part);
                            }
                            else
                            {
                                Singleton<DebugMgr>.Instance.Log("空部位名称" + _part, "AVATAR");
                            }
                        }
                    }
                    // A repeat call for the same user replaces the earlier list instead of merging
                    // with it.
                    if (userPartInfoDic.ContainsKey(userId))
                    {
                        userPartInfoDic[userId] = curPartList;
                    }
                    else
                    {
                        userPartInfoDic.Add(userId,curPartList);
                    }            
                    // In dev mode, the stored list is logged one part per line.
                    if (Singleton<GameMgr>.Instance.IsDevMode())
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("{0}{1}{2}\n", "用户:", userId, "需要下载的资源列表"));
                        for (int i = 0; i < userPartInfoDic[userId].Count; i++)
                        {
                            sb.Append(string.Format("{0}\n", userPartInfoDic[userId][i]));
                        }

                        Singleton<DebugMgr>.Instance.Log($"{sb}", "AVATAR");
                    }           
                }
            }
        }

        /// <summary>
        /// 提供给各用户单独调用
        /// </summary>
        public void StartDownload()
        {
            // Entry point of the repeating chain: GetServerResVersion, GetServerDownlistFile,
            // GetServerMainAssetBundle, GetAllNeedDownloadDependencies, StartDownloadDependencies,
            // DownloadUserParts for each user, and then ReStartDownload, which calls this method
            // again.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10600"))
            {
                Singleton<DebugMgr>.Instance.Log("房间内热更新开始", "AVATAR");
                CoroutineHelper.instance.DoFunc("GetServerResVersion",GetServerResVersion());
            }
        }
        
        /// <summary>
        /// 获取资源版本
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetServerResVersion()
        {
            string serverResVersionUrl = Singleton<ChannelMgr>.Instance.ServerResVersionUrl;
            Singleton<DebugMgr>.Instance.Log("GetServerResVersion:" + serverResVersionUrl, "AVATAR");
            // Retries every _retryIntervalTime seconds until the request succeeds; there is no
            // limit on attempts.
            bool shouldRetry = true;
            while (shouldRetry)
            {
                using (UnityWebRequest request = UnityWebRequest.Get(serverResVersionUrl))
                {
                    yield return request.SendWebRequest();
                    if (request.result == UnityWebRequest.Result.ConnectionError ||
                        request.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Singleton<DebugMgr>.Instance.Log($"下载失败:{serverResVersionUrl}\n{_retryIntervalTime}后重试", "AVATAR");
                        yield return new WaitForSeconds(_retryIntervalTime);
                       
                    }
                    else
                    {
                        shouldRetry = false;
                        // The response text is used as the version exactly as received and is
                        // stored when it differs; the pass continues in either case.
                        string curServerResVersion = request.downloadHandler.text;
                        Singleton<DebugMgr>.Instance.Log("本地资源版本号:" + GetResVersion() + "\n资源服版本号:" +
                                                         curServerResVersion, "AVATAR");
                        if (!GetResVersion().Equals(curServerResVersion))
                        {
                            Singleton<DebugMgr>.Instance.Log("版本号不同需要更新到:" + curServerResVersion, "AVATAR");
                            SetResVersion(curServerResVersion);
                        }
                        CoroutineHelper.instance.DoFunc("GetServerDownlistFile",GetServerDownlistFile());
                    }
                }
            }
        }
        
        /// <summary>
        /// 获取服务器清单文件
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetServerDownlistFile()
        {
            Singleton<DebugMgr>.Instance.Log("GetServerDownlistFile", "AVATAR");
            // Downlists are kept per version at FileUtils' GetDownListFilePath, so a version
            // fetched earlier is read from disk without a request.
            string serverResVersion = GetResVersion();
            string downlistFilePath = Singleton<FileUtils>.GetInstance().GetDownListFilePath(serverResVersion);

            if (File.Exists(downlistFilePath))
            {
                Singleton<DebugMgr>.Instance.Log("GetServerDownlistFile 本地存在" + serverResVersion + "版本的清单文件", "AVATAR");
                GetServerMainAssetBundle(downlistFilePath);
            }
            else
            {
                string downlistUrl = Singleton<ChannelMgr>.Instance.GetUpdateConfigUrl(serverResVersion, DOWNLIST);
                Singleton<DebugMgr>.Instance.Log("GetServerDownlistFile downlistUrl:" + downlistUrl, "AVATAR");
                bool shouldRetry = true;
                while (shouldRetry)
                {
                    using (UnityWebRequest request = UnityWebRequest.Get(downlistUrl))
                    {
                        yield return request.SendWebRequest();
                        if (request.result == UnityWebRequest.Result.ConnectionError ||
                            request.result == UnityWebRequest.Result.ProtocolError)
                        {
                            Singleton<DebugMgr>.Instance.Log($"下载失败:{downlistUrl}\n{_retryIntervalTime}后重试", "AVATAR");
                            yield return new WaitForSeconds(_retryIntervalTime);
                            
                        }
                        else
                        {
                            shouldRetry = false;
                            Singleton<DebugMgr>.Instance.Log("创建" + serverResVersion + "版本清单文件:" + downlistFilePath, "AVATAR");
                            string path = Path.GetDirectoryName(downlistFilePath);
                            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                            // The file is saved before it is used, so later steps and later passes
                            // parse the same file for this version.
                            File.WriteAllBytes(downlistFilePath, request.downloadHandler.data);
                            GetServerMainAssetBundle(downlistFilePath);
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// The main manifest is downloaded only when its PlayerPrefs hash differs from the server
        /// entry; the dependency scan runs either way, after the new manifest is installed when one
        /// is downloaded.
        /// </summary>
        private void GetServerMainAssetBundle(string downlistFilePath)
        {
            Singleton<DebugMgr>.Instance.Log("GetServerMainAssetBundle", "AVATAR");
            if (IsNeedDownloadMainAssetBundles(downlistFilePath))
            {
                CoroutineHelper.instance.DoFunc(
                    "DownloadServerMainAssetBundle", DownloadServerMainAssetBundle(() =>
                    {
                        GetAllNeedDownloadDependencies();
                    }));
            }
            else
            {
                GetAllNeedDownloadDependencies();
            }
        }

        private void GetAllNeedDownloadDependencies()
        {
            Singleton<DebugMgr>.Instance.Log("获取所有需要下载的依赖文件", "AVATAR");
            // Copies the entries; later RecordUserPartsInfo calls change userPartInfoDic but not
            // this copy, although both refer to the same list objects until an entry is replaced.
            Dictionary<string, List<string>> allUserPartInfoDic = new Dictionary<string, List<string>>();
            foreach (var item in userPartInfoDic)
            {
                allUserPartInfoDic.Add(item.Key, item.Value);
            }
            List<string> allUserAllPartList = new List<string>();
            List<string> allUserAllDependencyList = new List<string>();
            List<string> allUserAllMeshList = new List<string>();
            // Builds the distinct set of parts across all users, in the order they are first seen.
            foreach (var item in allUserPartInfoDic)
            {
                for (int i = 0; i < item.Value.Count; i++)
                {
                    string id = item.Value[i];
                    Singleton<DebugMgr>.Instance.Log(item.Key + "缺少的部位:" + id, "AVATAR");
                    if (!allUserAllPartList.Contains(id))
                    {
                        allUserAllPartList.Add(id);
                    }
                }
            }
            // Folder rule: if the text before the first underscore is p, the bundle is under
            // prop/; otherwise a name containing facedecal goes under decal/, and anything else
            // under parts/. Example: p_chair01 gives prop/p_chair01 and hair_02 gives
            // parts/hair_02. Substring requires an underscore in the name.
            for (int i = 0; i < allUserAllPartList.Count; i++)
            {
                string _partName = allUserAllPartList[i];
                string _abName = "parts/" + _partName;
                string _meshName = _partName.Substring(0, _partName.IndexOf("_"));
                if (_meshName.Equals("p"))
                {
                    _abName = "prop/" + _partName;
                }else if (_partName.Contains("facedecal"))
                {
                    _abName = "decal/" + _partName;
                }
                // Dependencies come from the manifest AssetBundleMgr holds at this point, which is
                // the freshly downloaded one when the main bundle changed.
                string[] _dependencies = Singleton<AssetBundleMgr>.Instance.GetAssetBundleAllDependencies(_abName);
                for (int j = 0; j < _dependencies.Length; j++)
                {
                    string _dependency = _dependencies[j];
                    Singleton<DebugMgr>.Instance.Log(_partName + "的依赖文件:\n" + _dependency, "AVATAR");
                    if (!allUserAllDependencyList.Contains(_dependency))
                    {
                        allUserAllDependencyList.Add(_dependency);
                    }
                }
            }

            // Each part's mesh bundle is mesh/ plus the first value GetMeshNameInfo returns; a
            // mesh shared by several parts is listed once.
            for (int i = 0; i < allUserAllPartList.Count; i++)
            {
                string _partName = allUserAllPartList[i];
                string [] _meshInfo =  AvatarUtil.GetMeshNameInfo(_partName);
                string _meshName = Path.Combine("mesh", _meshInfo[0]);
                if (!allUserAllMeshList.Contains(_meshName))
                {
                    Singleton<DebugMgr>.Instance.Log(_partName + "的模型文件:\n" + _meshName, "AVATAR");
                    allUserAllMeshList.Add(_meshName);
                }
            }
            StringBuilder meshSb = new StringBuilder();
            for (int i = 0; i < allUserAllMeshList.Count; i++)
            {
                meshSb.Append(string.Format("<{0}>:", i)).Append(allUserAllMeshList[i]).Append("\n");
            }
            Singleton<DebugMgr>.Instance.Log($"所有需要下载模型文件:\n{meshSb}", "AVATAR");
            StringBuilder dependenceSb = new StringBuilder();
            
            for (int i = 0; i < allUserAllDependencyList.Count; i++)
            {
                dependenceSb.Append(string.Format("<{0}>:", i)).Append(allUserAllDependencyList[i]).Append("\n");
            }
            Singleton<DebugMgr>.Instance.Log($"所有需要下载依赖文件:\n{dependenceSb}", "AVATAR");
            
            // Queues only names listed in this version's server downlist whose PlayerPrefs hash,
            // keyed by bare file name, differs: dependencies first, then meshes. The parts
            // themselves are not checked here.
            string serverResVersion = GetResVersion();
            string downlistFilePath = Singleton<FileUtils>.GetInstance().GetDownListFilePath(serverResVersion);
            Dictionary<string, HotfixMgr.DLCInfo> serverDict = ParseServerDownlistFile(downlistFilePath);
            
            List<string> downloadFileList = new List<string>();
            for (int i = 0; i < allUserAllDependencyList.Count; i++)
            {
                string _abName = allUserAllDependencyList[i];
                if (serverDict.ContainsKey(_abName))
                {
                    Singleton<DebugMgr>.Instance.Log(_abName + "本地MD5:" + GetFileMD5Record(Path.GetFileName(_abName)), "AVATAR");
                    Singleton<DebugMgr>.Instance.Log(_abName + "远端MD5:" + serverDict[_abName].md5, "AVATAR");
                    if (!GetFileMD5Record(Path.GetFileName(_abName)).Equals(serverDict[_abName].md5))
                    {
                        downloadFileList.Add(_abName);
                    }
                }
            }
            
            for (int i = 0; i < allUserAllMeshList.Count; i++)
            {
                string _abName = allUserAllMeshList[i];
                if (serverDict.ContainsKey(_abName))
                {
                    Singleton<DebugMgr>.Instance.Log(_abName + "本地MD5:" + GetFileMD5Record(Path.GetFileName(_abName)), "AVATAR");
                    Singleton<DebugMgr>.Instance.Log(_abName + "远端MD5:" + serverDict[_abName].md5, "AVATAR");
                    if (!GetFileMD5Record(Path.GetFileName(_abName)).Equals(serverDict[_abName].md5))
                    {
                        downloadFileList.Add(_abName);
                    }
                }
            }
            
            StringBuilder downloadSb = new StringBuilder();
            for (int i = 0; i < downloadFileList.Count; i++)
            {
                downloadSb.Append(string.Format("<{0}>:", i)).Append(downloadFileList[i]).Append("\n");
            }
            Singleton<DebugMgr>.Instance.Log($"所有真正需要下载依赖文件:\n{downloadSb}", "AVATAR");
            // Only the working lists are cleared; downloadFileList and the snapshot dictionary are
            // passed on.
            allUserAllPartList.Clear();
            allUserAllDependencyList.Clear();
            allUserAllMeshList.Clear();
            CoroutineHelper.instance.DoFunc("StartDownloadDependencies", 
                StartDownloadDependencies(downloadFileList,allUserPartInfoDic));
        }

        private IEnumerator StartDownloadDependencies(List<string> downloadFileList,Dictionary<string, List<string>> userAllPartInfoDic)
        {
            // Files download in order, and each one is retried until it succeeds, so the per-user
            // part downloads start only after every queued dependency and mesh is on disk.
            string serverResVersion = GetResVersion();
            for (int i = 0; i < downloadFileList.Count; i++)
            {
                string _fileABName = downloadFileList[i];
                string _fileUrl = Singleton<ChannelMgr>.Instance.GetUpdateUrl(serverResVersion, _fileABName);
                bool shouldRetry = true;
                while (shouldRetry)
                {
                    using (UnityWebRequest request = UnityWebRequest.Get(_fileUrl))
                    {
                        yield return request.SendWebRequest();
                        if (request.result == UnityWebRequest.Result.ConnectionError ||
                            request.result == UnityWebRequest.Result.ProtocolError)
                        {
                            Singleton<DebugMgr>.Instance.Log($"下载失败:{_fileUrl}\n{_retryIntervalTime}后重试", "AVATAR");
                            yield return new WaitForSeconds(_retryIntervalTime);
                            
                        }
                        else
                        {
                            shouldRetry = false;
                            Singleton<DebugMgr>.Instance.Log("下载依赖文件成功:" + _fileUrl, "AVATAR");
                            string filePath = Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(_fileABName);
                            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                            }
                            FileStream fileStream = File.Create(filePath);
                            byte[] _fileData = request.downloadHandler.data;
                            fileStream.Write(_fileData,0,_fileData.Length);
                            fileStream.Flush();
                            fileStream.Close();
                            string md5 = Singleton<FileUtils>.GetInstance().GetFileMD5(_fileData);
                            SetFileMD5Record(Path.GetFileName(filePath),md5);
                            Singleton<DebugMgr>.Instance.Log("依赖:" + _fileABName + "写入完成", "AVATAR");
                            // A cached copy is swapped in place: it is unloaded, loaded again from
                            // the new file and put back into AssetBundleMgr's cache under the same
                            // name.
                            AssetBundle _abCache = Singleton<AssetBundleMgr>.Instance.GetAssetBundleCache(_fileABName);
                            if (_abCache!= null)
                            {
                                Singleton<DebugMgr>.Instance.Log(_fileABName + "已经被加载到缓存中", "AVATAR");
                                Singleton<AssetBundleMgr>.Instance.UnLoad(_fileABName);
                                Singleton<DebugMgr>.Instance.Log(_fileABName + "已经从内存中释放","AVATAR");
                                AssetBundle _assetBundle = AssetBundle.LoadFromFile(filePath);
                                Singleton<DebugMgr>.Instance.Log(_fileABName + "已经被重新加载", "AVATAR");
                                Singleton<AssetBundleMgr>.Instance.UpdateAssetBundleCache(_fileABName, _assetBundle);
                                Singleton<DebugMgr>.Instance.Log(_fileABName + "已经被重新加入到缓存中", "AVATAR");
                            }
                        }   
                    }
                }
                
            }
            
            Singleton<DebugMgr>.Instance.Log("所有依赖已经下载完成！！！", "AVATAR");
            
            // One DownloadUserParts coroutine starts per user without waiting; userCount lets the
            // last one to finish detect that it is last. With no users none starts, and no restart
            // is scheduled.
            int userCount = userAllPartInfoDic.Count;
            foreach (var item in userAllPartInfoDic)
            {
                string _userId = item.Key;
                List<string> _partList = item.Value;
                Singleton<DebugMgr>.Instance.Log(_userId + ":开始下载所有部位", "AVATAR");
                CoroutineHelper.instance.DoFunc("DownloadUserParts", DownloadUserParts(_partList, _userId, serverResVersion, userCount));
            }
        }
        
        private IEnumerator ReStartDownload()
        {
            // Waits _updateReStartTime seconds and then restarts the whole chain, so the room
            // update repeats each time a pass completes.
            yield return new WaitForSeconds(_updateReStartTime);
            Singleton<DebugMgr>.Instance.Log("再次开始下载","AVATAR");
            StartDownload();
        }
        
        /// <summary>
        /// Retries until it succeeds. It then writes the manifest bundle straight into the update
        /// assets path, records its hash under its bare name assetbundles, installs the manifest
        /// and runs the callback.
        /// </summary>
        private IEnumerator DownloadServerMainAssetBundle(Action callback)
        {
            string serverResVersion = GetResVersion();
            string serverMainAssetBundleUrl =
                Singleton<ChannelMgr>.Instance.GetUpdateUrl(serverResVersion, ASSETBUNDLES);
            Singleton<DebugMgr>.Instance.Log("DownloadServerMainAssetBundle:" + serverMainAssetBundleUrl, "AVATAR");
            bool shouldRetry = true;
            while (shouldRetry)
            {
                using (UnityWebRequest request = UnityWebRequest.Get(serverMainAssetBundleUrl))
                {
                    yield return request.SendWebRequest();
                    if (request.result == UnityWebRequest.Result.ConnectionError ||
                        request.result == UnityWebRequest.Result.ProtocolError)
                    { 
                        Singleton<DebugMgr>.Instance.Log($"下载失败:{serverMainAssetBundleUrl}\n{_retryIntervalTime}后重试", "AVATAR");
                        yield return new WaitForSeconds(_retryIntervalTime);
                    }
                    else
                    {
                        shouldRetry = false;
                        Singleton<DebugMgr>.Instance.Log("下载成功:" + serverMainAssetBundleUrl, "AVATAR");
                        string filePath = Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(ASSETBUNDLES);
                        Singleton<DebugMgr>.Instance.Log("DownloadMainAssetBundle:" + filePath, "AVATAR");
                        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        }
                        
                        FileStream fileStream = File.Create(filePath);
                        byte[] _fileData = request.downloadHandler.data;
                        fileStream.Write(_fileData,0,_fileData.Length);
                        fileStream.Flush();
                        fileStream.Close();
                        string md5 = Singleton<FileUtils>.GetInstance().GetFileMD5(_fileData);
                        SetFileMD5Record(Path.GetFileName(filePath),md5);
                        Singleton<DebugMgr>.Instance.Log("主AB包写入完成", "AVATAR");

                        AssetBundle bundle = AssetBundle.LoadFromFile(filePath);
                        // 更新主清单文件
                        AssetBundleManifest manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                        Singleton<AssetBundleMgr>.Instance.SetNewManifest(manifest);
                        Singleton<DebugMgr>.Instance.Log("更新主清单文件完毕", "AVATAR");
                        bundle.Unload(false);
                        Singleton<DebugMgr>.Instance.Log("更新主清单文件完毕1", "AVATAR");
                        callback?.Invoke();
                    }
                }
            }
        }
        
        /// <summary>
        /// 从服务器获取清单文件是否需要下载main的AB包
        /// </summary>
        /// <param name="downlistFilePath"></param>
        /// <returns></returns>
        private bool IsNeedDownloadMainAssetBundles(string downlistFilePath)
        {
            // A server list with no assetbundles entry also returns true, so the main bundle is
            // downloaded.
            Singleton<DebugMgr>.Instance.Log("IsNeedDownloadMainAssetBundles","AVATAR");
            Dictionary<string, HotfixMgr.DLCInfo> serverDict = ParseServerDownlistFile(downlistFilePath);
            if (serverDict.ContainsKey(ASSETBUNDLES))
            {
                Singleton<DebugMgr>.Instance.Log("本地MD5:" + GetFileMD5Record(ASSETBUNDLES), "AVATAR");
                Singleton<DebugMgr>.Instance.Log("远端MD5:" + serverDict[ASSETBUNDLES].md5, "AVATAR");
                if (GetFileMD5Record(ASSETBUNDLES).Equals(serverDict[ASSETBUNDLES].md5))
                {
                    Singleton<DebugMgr>.Instance.Log("不需要下载主AB包", "AVATAR");
                    return false;
                }
            }
            Singleton<DebugMgr>.Instance.Log("需要下载主AB包", "AVATAR");
            return true;
        }

        /// <summary>
        /// OpenOrCreate means a missing file yields an empty dictionary and leaves an empty file
        /// behind; for a repeated name the last line wins.
        /// </summary>
        public Dictionary<string, HotfixMgr.DLCInfo> ParseServerDownlistFile(string downlistFilePath)
        {
            Dictionary<string, HotfixMgr.DLCInfo> serverDict = new Dictionary<string, HotfixMgr.DLCInfo>();
            using (FileStream fs = File.Open(downlistFilePath, FileMode.OpenOrCreate))
            {
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] sArray = line.Split('#');
                        HotfixMgr.DLCInfo _serverInfo = new HotfixMgr.DLCInfo("", sArray[0], sArray[1], int.Parse(sArray[2]), "");
                        serverDict[_serverInfo.name] = _serverInfo;
                    }
                }
            }
            return serverDict;
        }

        /// <summary>
        /// True only for a non-empty single name: Path.GetFileName returns it unchanged, it is
        /// neither . nor .., and it has none of Path.GetInvalidFileNameChars. Example: hair_01
        /// passes, while parts/hair_01 and .. fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                   && name == Path.GetFileName(name)
                   && name != "." && name != ".."
                   && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private IEnumerator DownloadUserParts(List<string> partsList, string userId, string serverVersion, int userCount)
        {
            for (int i = 0; i < partsList.Count; i++)
            {
                string partName = partsList[i];
                // Names that fail are logged and skipped, so the combined bundle path has exactly
                // one segment after the folder prefix.
                if (!IsPlainFileName(partName))
                {
                    Singleton<DebugMgr>.Instance.LogError("DownloadUserParts invalid part name:" + partName, "SCRIPT ERROR");
                    continue;
                }
                // Same folder rule as GetAllNeedDownloadDependencies, built here with
                // Path.Combine.
                string _partABName = Path.Combine("parts", partName);
                string meshName = partName.Substring(0, partName.IndexOf("_"));
                if (meshName.Equals("p"))
                {
                    _partABName = Path.Combine("prop", partName);
                }else if (partName.Contains("facedecal"))
                {
                    _partABName = Path.Combine("decal", partName);
                }
                string _fileUrl = Singleton<ChannelMgr>.Instance.GetUpdateUrl(serverVersion, _partABName);
                // Every part is downloaded on every pass with a single attempt and no MD5
                // comparison; a failure is logged and the loop moves on to the next part.
                yield return CoroutineHelper.instance.DoFunc("DownloadFile",DownloadFile(_fileUrl, (fileData) =>
                {
                    if (fileData != null)
                    {
                        string filePath = Singleton<FileUtils>.GetInstance().GetFileUpdateAssetsPath(_partABName);
                        Singleton<DebugMgr>.Instance.Log("DownloadUserParts 下载完成的文件:" + filePath,"AVATAR");
                        if (File.Exists(filePath))
                        {
                            Singleton<DebugMgr>.Instance.Log($"删除文件:{filePath}","AVATAR");
                            File.Delete(filePath);
                        }   
                        string rootPath = Path.GetDirectoryName(filePath);
                        
                        if (!Directory.Exists(rootPath)) Directory.CreateDirectory(rootPath);
                        FileStream fileStream = File.Create(filePath);
                        fileStream.Write(fileData, 0, fileData.Length);
                        fileStream.Flush();
                        fileStream.Close();
                        string _md5 = Singleton<FileUtils>.GetInstance().GetFileMD5(fileData);
                        // The hash is recorded under the bare part name, the same form of key that
                        // GetFileMD5Record lookups use.
                        SetFileMD5Record(partName,_md5);
                        AssetBundle _abCache = Singleton<AssetBundleMgr>.Instance.GetAssetBundleCache(_partABName);
                        if (_abCache!= null)
                        {
                            Singleton<DebugMgr>.Instance.Log(_partABName + "在缓存内需要替换清除", "AVATAR");
                            Singleton<AssetBundleMgr>.Instance.UnLoad(_partABName);  // 清掉缓存, 下次直接加载新下载的ab
                        }
                    }
                    else
                    {
                        Singleton<DebugMgr>.Instance.LogError(_fileUrl + " download fail", "SCRIPT ERROR");
                    }
                }));
            }
            Singleton<DebugMgr>.Instance.Log($"用户{userId}全部部位下载完成", "AVATAR");
            // After the loop, the avatar is refreshed only if GameRoomMgr still finds the user
            // with a non-empty id and an avatar; its clothes cache is cleared before
            // HotfixRefreshAvatarModel runs.
            int userIndex = Singleton<GameRoomMgr>.Instance.GetUserIndex(userId);
            if (userIndex > -1)
            {
                UserData.UserModeData userModeData = Singleton<GameRoomMgr>.Instance.GetUserDataByIndex(userIndex);
                if (!string.IsNullOrEmpty(userModeData.id))
                {
                    BaseAvatar baseAvatar = Singleton<GameRoomMgr>.Instance.GetBaseAvatar(userIndex);
                    if (baseAvatar != null)
                    {
                        Singleton<DebugMgr>.Instance.Log("清空用户的部位缓存", "AVATAR");
                        baseAvatar.avatarParts.ClearAllClothesCache();
                        baseAvatar.IsInRoom = true;
                        Singleton<GameRoomMgr>.Instance.HotfixRefreshAvatarModel(userIndex,userModeData);
                    }  
                }
            }
            // The user coroutine that brings the count to userCount resets it and schedules the
            // next pass.
            updateUserCount++;
            if (updateUserCount == userCount)
            {
                updateUserCount = 0;
                CoroutineHelper.instance.DoFunc("ReStartDownload", ReStartDownload());
            }
        }
        #endregion
    }
}
