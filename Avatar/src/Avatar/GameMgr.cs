/*
 * Holds global settings such as the log switch, app version, debug flag, scene type and self ID,
 * and starts and stops the other manager singletons. Init sets the frame rate and brings up the
 * debug, event, channel and hotfix managers. InitGameMgr is a separate step that brings up the
 * asset, input, UI, scene and animation managers. Dispose tears down a list of managers in a fixed
 * order.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Avatar
{
    public class GameMgr : Singleton<GameMgr>
    {
        private bool _isShowLog = true;
        private string _appVersion = "10000";
        private string _isNetDebug = "";
        private string _sceneType;
        private string _selfID;

        public bool IsShowLog { get { return _isShowLog; } }

        public string AppVersion { get { return _appVersion; } set { _appVersion = value; }}

        public string IsNetDebug { get { return _isNetDebug; } set { _isNetDebug = value; } }

        public string SceneType { get { return _sceneType;} set { _sceneType = value;} }

        public string SelfID { get { return _selfID; } set { _selfID = value; } }

        public void SetDebug(bool isDebug)
        {
            _isShowLog = isDebug;
        }

        public void Init()
        {
            // Setting vSyncCount to 0 is needed because Unity ignores targetFrameRate while vSync
            // is on.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 30;
            InitFramework();

        }

        private void InitFramework()
        {
            // DebugMgr goes first so its start time is set before anything else runs. EventMgr
            // then creates its dictionary before any listener can be added.
            Singleton<DebugMgr>.Instance.Init();
            Singleton<EventMgr>.Instance.Init();
            Singleton<ChannelMgr>.Instance.Init();
            Singleton<HotfixMgr>.Instance.Init();
        }


        public void InitGameMgr()
        {
            Singleton<AssetBundleMgr>.Instance.Init();
            Singleton<InputMgr>.Instance.Init();
            Singleton<UIMgr>.Instance.Init();
            Singleton<SceneMgr>.Instance.Init();
            Singleton<AnimMgr>.Instance.Init();
        }

        public bool CheckIsTargetScene(string sceneType)
        {
            // string.Compare treats two nulls as equal, so an unset SceneType checked against null
            // returns true.
            return string.Compare(Singleton<GameMgr>.Instance.SceneType, sceneType) == 0;
        }

        public bool IsDevMode()
        {
            // Only the exact string "1" counts as dev mode. If null is assigned through
            // IsNetDebug, this call throws.
            return _isNetDebug.Equals("1");
        }

        public void Dispose()
        {
            Singleton<HotfixMgr>.Instance.Dispose();
            Singleton<AssetBundleMgr>.Instance.Dispose();
            Singleton<SceneMgr>.Instance.Dispose();
            Singleton<AudioMgr>.Instance.Dispose();
            Singleton<InputMgr>.Instance.Dispose();
            Singleton<UIMgr>.Instance.Dispose();
            Singleton<AnimMgr>.Instance.Dispose();
            Singleton<ChannelMgr>.Instance.Dispose();
        }
    }
}
