/*
 * Runs the debug overlay and performance reporting. Init finds the version label, caches the wait
 * objects and calls InitData, which reads the debug switch, builds the log list in debug mode and
 * starts two coroutines. One samples FPS and memory every second and tracks the worst values and a
 * run of low-FPS samples. The other checks every minute whether that run is long enough to report
 * to the host app. Separately, every Unity log message passes through CaptureLogThread, which
 * reports errors to the host and, in debug mode, collects colored entries for the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Avatar;
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class LogViewMgr : Singleton<LogViewMgr>
{
    private GameObject _loopList;
    bool _isDebug = false;
    const string VERSIONCODE = "1.0.6.4_Native_0605_1333";
    /// <summary>
    /// Lowest FPS seen since the last report; starting at MaxValue means the first sample always
    /// replaces it.
    /// </summary>
    private float _reportFPS = float.MaxValue;
    /// <summary>
    /// Highest memory reading in bytes since the last report; starting at MinValue means the first
    /// sample always replaces it.
    /// </summary>
    private float _reportGCNum = float.MinValue;
    private float _curRoleNum = float.MinValue;
    /// <summary>
    /// Samples below 20 FPS. A good sample clears the list only while it holds fewer than 10
    /// entries, so once 10 accumulate they stay until the minute report.
    /// </summary>
    private List<int> _fpsAbnormalList = new List<int>();
    private WaitForSeconds _waitOneSecond = null;
    private WaitForSeconds _waitOneMinute = null;
    /// <summary>
    /// Filled by CaptureLogThread in debug mode and handed to the list renderer as its data.
    /// </summary>
    private List<Log> _threadedLogs = new List<Log>();
    float _deltaTime = 0.0f;
    /// <summary>
    /// Bytes per megabyte (1024 * 1024), used to show memory in MB.
    /// </summary>
    float _mB = 1048576f;
    private Text _versionText;

    public void Init()
    {
        _fpsAbnormalList = new List<int>();
        // Requires a Text at Canvas/Version under the UI root; InitData and the FPS display both
        // write to it.
        _versionText = Singleton<UIMgr>.Instance.UIRoot.transform.Find("Canvas/Version").GetComponent<Text>();
        // The sampler waits one second per loop and the report loop waits 60 seconds; both objects
        // are reused on every iteration.
        _waitOneSecond = new WaitForSeconds(1f);
        _waitOneMinute = new WaitForSeconds(60f);
        InitData();
        Application.logMessageReceivedThreaded += CaptureLogThread;
    }

    /** 初始化NetDebug开关数据 **/
    public void InitData()
    {
        // Only the exact string "0" turns debug mode off and hides the label; any other value
        // turns debug on and shows the version.
        if (string.Compare("0", GameMgr.Instance.IsNetDebug) == 0)
        {
            _versionText.text = "";
            _versionText.gameObject.SetActive(false);
            GameMgr.Instance.SetDebug(false);
            _isDebug = false;
        }
        else
        {
            _versionText.gameObject.SetActive(true);
            _versionText.text = "debug_" + GameMgr.Instance.AppVersion + "_" + VERSIONCODE;
            GameMgr.Instance.SetDebug(true);
            _isDebug = true;
        }
        if (_isDebug)
        {
            CreateLogLoopList();
        }

        // Both coroutines start in either mode, so performance reporting runs even when debug is
        // off.
        CoroutineHelper.instance.DoFunc("IEShowGameFpsAndGC", IEShowGameFpsAndGC(), isGlobal: false);
        CoroutineHelper.instance.DoFunc("IESendFpsAndGCInfo", IESendFpsAndGCInfo(), isGlobal: false);
    }
    /** 获取GC和FPS的信息 **/
    IEnumerator IEShowGameFpsAndGC()
    {
        while (true)
        {
            yield return _waitOneSecond;
            ShowGameFpsAndGC();
        }
    }

    public void ShowGameFpsAndGC()
    {
        // Moving average that gives the newest frame time a weight of 0.1. Example: a stored 0.05
        // s and a 0.02 s frame give 0.047 s, so fps = round(21.3) = 21. Only one frame per second
        // is sampled.
        _deltaTime += (Time.unscaledDeltaTime - _deltaTime) * 0.1f;
        int fps = Mathf.RoundToInt(1.0f / _deltaTime);
        // Passing true forces a full collection before measuring, once per sample.
        long mem = System.GC.GetTotalMemory(true);

        if (_isDebug)
        {
            float curRoleNum = 0;

            // The avatar count is read only in scene type "2"; elsewhere the display shows 0.
            if (string.Compare(GameMgr.Instance.SceneType, "2") == 0)
            {
                curRoleNum = GameRoomMgr.Instance.GetCurAvatarNum();
            }

            _versionText.text = string.Format("debug_{0}_{1}\n\n\n FPS:{2} GC:{3} MB  RoomPlayer:{4} CostTime:{5}", GameMgr.Instance.AppVersion, VERSIONCODE, fps, mem / _mB, curRoleNum, DebugMgr.Instance.CostTime);
        }


        // When this sample sets a new FPS low, the room's avatar count is recorded so the report
        // pairs the worst FPS with its player count.
        if (fps < _reportFPS && string.Compare(GameMgr.Instance.SceneType, "2") == 0)
        {
            _curRoleNum = GameRoomMgr.Instance.GetCurAvatarNum();
        }

        if (fps < 20)
        {
            _fpsAbnormalList.Add(fps);
        }
        else
        {
            int count = _fpsAbnormalList.Count;

            // A short run of 1 to 9 low samples is forgiven by one good sample; a run of 10 or
            // more is kept for the report.
            if (count > 0 && count < 10)
            {
                _fpsAbnormalList.Clear();
            }
        }
        _reportFPS = fps < _reportFPS ? fps : _reportFPS;
        _reportGCNum = mem > _reportGCNum ? mem : _reportGCNum;
    }

    /** 统计FPS和GC的信息 **/
    IEnumerator IESendFpsAndGCInfo()
    {
        while (true)
        {
            yield return _waitOneMinute;

            // Reports only when at least 10 low samples are held; otherwise the worst values keep
            // accumulating into the next minute.
            if (_fpsAbnormalList.Count >= 10)
            {
                DebugMgr.Instance.Log(string.Format("日志上报：FPS:{0} Memory:{1} SceneType:{2}  CurRoleNum：{3}", _reportFPS, _reportGCNum / _mB, GameMgr.Instance.SceneType, _curRoleNum));

                LitJson.JsonData jsdata = new LitJson.JsonData();
                jsdata["message"] = string.Format("FPS:{0} Memory:{1} SceneType:{2}  CurRoleNum：{3}", _reportFPS, _reportGCNum / _mB, GameMgr.Instance.SceneType, _curRoleNum);
                jsdata["error_code"] = 501;
                MelderixMgr.Instance.SendNativeMessage("dummy_default_error", jsdata);

                // Resets every tracker to its starting value so the next report covers a fresh
                // window.
                _curRoleNum = float.MinValue;
                _reportFPS = float.MaxValue;
                _reportGCNum = float.MinValue;
                _fpsAbnormalList.Clear();
            }
        }
    }

    public void Update()
    {
        if (_isDebug)
        {
            // The list renderer advances only while the owner calls this each frame.
            DynamicInfinityListRenderer.Instance.Update();
        }
    }

    public void CreateLogLoopList()
    {
        // Preloads the list under Canvas and hides it, so the first tap can simply show it.
        Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>("ui/looplist", "LoopList", (GameObject _obj) =>
        {
            // A tap before this finished has already built the list.
            if (_loopList != null) return;
            var root = Singleton<UIMgr>.Instance.UIRoot.transform.Find("Canvas");
            _loopList = GameObject.Instantiate(_obj, root);
            Singleton<LogLoopList>.Instance.Init(_loopList);
            _loopList.SetActive(false);
        });

        // Tapping the version label points the list at the collected logs and then toggles it.
        Button btn = _versionText.gameObject.AddComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            SetLogView();
            // If the preload has not finished, a second load starts; that copy is created under
            // Canvas and shown, and the preload keeps it.
            if (_loopList == null)
            {
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>("ui/looplist", "LoopList", (GameObject _obj) =>
                {
                    _loopList = GameObject.Instantiate(_obj, Singleton<UIMgr>.Instance.UIRoot.transform.Find("Canvas"));
                    Singleton<LogLoopList>.Instance.Init(_loopList);
                    _loopList.SetActive(!_loopList.activeSelf);
                    _loopList.SetActive(true);
                });
            }
            else
            {
                _loopList.SetActive(!_loopList.activeSelf);

                // Hiding the list discards the collected entries, so the next opening starts
                // empty.
                if (!_loopList.activeSelf)
                {
                    ClearLogs();
                }
            }
        });
    }

    public void Dispose()
    {
        Application.logMessageReceivedThreaded -= CaptureLogThread;
    }

    public void SetLogView()
    {
        DebugMgr.Instance.Log($"SetLogView {_threadedLogs.Count}");
        // Hands over the live list itself, so entries added later appear in the same collection.
        DynamicInfinityListRenderer.Instance.SetDataProvider(_threadedLogs);
    }

    public void ClearLogs()
    {
        lock (_threadedLogs)
        {
            _threadedLogs.Clear();
        }
    }

    bool IsCancelReport(string str)
    {
        if (str.Contains("[EGL] Failed to create window surface:"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 捕获日志线程
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="stacktrace"></param>
    /// <param name="type"></param>
    void CaptureLogThread(string condition, string stacktrace, LogType type)
    {
        // Wraps text in rich-text color tags by severity: red for asserts, errors and exceptions,
        // orange for warnings.
        string str1 = "";
        string str2 = "";
        switch (type)
        {
            case LogType.Assert:
                str1 = "<color=red>" + condition + "</color>";
                str2 = "<color=red>" + stacktrace + "</color>";
                break;
            case LogType.Error:
            case LogType.Exception:
                str1 = "<color=red>" + condition + "</color>";
                str2 = "<color=red>" + stacktrace + "</color>";

                // Errors and exceptions go to the host with error code 500; asserts are colored
                // but not reported.
                string msg = string.Format("Avatar:{0}\n {1} \n{2}", type, str1, str2);
                LitJson.JsonData jsdata = new LitJson.JsonData();
                jsdata["message"] = msg;
                jsdata["error_code"] = 500;
                // Messages containing the EGL window-surface failure text are dropped entirely:
                // this return skips both the report and the on-screen list.
                if (IsCancelReport(msg))
                {
                    return;
                }

                MelderixMgr.Instance.SendNativeMessage("dummy_default_error", jsdata);
                break;
            case LogType.Warning:
                str1 = "<color=#FFA200>" + condition + "</color>";
                str2 = "<color=#FFA200>" + stacktrace + "</color>";
                break;
            default:
                str1 = condition;
                str2 = stacktrace;
                break;
        }


        // Outside debug mode messages are only reported, never stored.
        if (!_isDebug)
        {
            return;
        }

        Log log = new Log();
        log.logType = type;
        log.condition = str1;
        log.stacktrace = str2;
        // Worker threads log too, so adding and clearing take the list's lock.
        lock (_threadedLogs)
        {
            _threadedLogs.Add(log);
        }
    }

    /// <summary>
    /// One captured message whose condition and stack trace already carry their color tags.
    /// </summary>
    public class Log
    {
        public LogType logType;
        public string condition;
        public string stacktrace;
    }
}
