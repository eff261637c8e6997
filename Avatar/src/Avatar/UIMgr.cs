/*
 * Singleton that sets up and tears down the scene's UI. Init hooks the main-scene-loaded event and
 * a per-camera render callback. When that event arrives, it fixes the iPhone resolution, finds
 * GameRoot, the main camera and the lights, ties its Update to the root's adapter component, then
 * starts video and builds the main view chosen by the scene type. Dispose removes the listener and
 * render callback and disposes the view, log view and video. Helpers find components by name, load
 * images from URLs and scale backgrounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using DG.Tweening;
 
using Framework;

using QUANORIXFramework;

using LitJson;

using LipSync;

using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

namespace Avatar
{
    /// <summary>
    /// 负责界面管理
    /// </summary>
    public class UIMgr : Singleton<UIMgr>
    {
        string uiRootName = "GameRoot";
        private GameObject _uiRoot;
        public GameObject UIRoot
        {
            get { return _uiRoot; }
        }

        private Transform _uiRootTransform;
        public Transform UIRootTransform
        {
            get { return _uiRootTransform; }
        }


        /// <summary>
        /// Head UI objects that UpdateHeadUI turns toward the main camera; null entries are
        /// skipped.
        /// </summary>
        public List<GameObject> HeadUIList = new List<GameObject>();

        private PPMonoBehaviourAdapter mono;

        public BaseView mainView;
        public BaseView gameRoom;
        


        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            Singleton<DebugMgr>.Instance.Log("UI加载", DebugMgr.DebugType.AVATAR);

            //如果是Info类型需要请求获取一下切换后的背景色
            Singleton<ChannelMgr>.Instance.GetNativeViewColor();


            RemoveEventListener();
            AddEventListener();

            // Registered on every camera render, once however often Init runs. Dispose unregisters
            // it, and without that the pass would keep being queued after teardown.
            RenderPipelineManager.beginCameraRendering -= RenderTransparentObj;
            RenderPipelineManager.beginCameraRendering += RenderTransparentObj;
        }

        private void AddEventListener()
        {
            Singleton<EventMgr>.Instance.AddListener("MainSceneLoadCompleted", MainSceneLoadCompleted);
        }

        private void RemoveEventListener()
        {
            Singleton<EventMgr>.Instance.RemoveListener("MainSceneLoadCompleted", MainSceneLoadCompleted);
        }


        /// <summary>
        /// Awake must run before Start, since Start reaches _uiRoot through InitDummyScene.
        /// </summary>
        void MainSceneLoadCompleted(string eventName, object udata)
        {
            //进入场景后，如果分辨率比设置的大需要先设置手机为设置的分辨率
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                ResetResolution();
            }
            Singleton<MelderixMgr>.Instance.UpdateLoadingProgress(ProgressUtil.UIMgrInitSuccess);
            Awake();
            Start();
        }


        private void Awake()
        {
            // GameRoot and a camera tagged MainCamera must exist, since both are dereferenced
            // without a check; the two lights may be absent and stay null.
            _uiRoot = GameObject.Find(uiRootName);
            mainCamera=Camera.main.gameObject;
            
            lightMultiple=GameObject.Find("Light_multiple");
            lightSingle = GameObject.Find("Light_single");

            _uiRootTransform = _uiRoot.transform;
            //配合WebGL发送消息到ILR
            _uiRoot.AddComponent<PPMonoBehaviourAdapter>();
            mono = _uiRoot.GetComponent<PPMonoBehaviourAdapter>();
            // Update is driven by the adapter's updateAction, so per-frame work starts only after
            // Awake.
            mono.updateAction += Update;
        }

        private void Start()
        {
           
            //初始化视频模块
            Singleton<VideoMgr>.Instance.Init();
            InitDummyScene();
        }


        private void Update()
        {
            if (mainView != null)
                mainView.Update();
            Singleton<LogViewMgr>.Instance.Update();
        }


        private void InitDummyScene()
        {
            _uiRoot.transform.Find("Canvas").GetComponent<Canvas>().enabled = true;

            // Scene type 3 shows the AvatarBg mesh coloured from the native view colour and hides
            // the Canvas enabled just above. Scene type 2 disables the AvatarBg collider when the
            // version check passes.
            if (Singleton<GameMgr>.Instance.CheckIsTargetScene("3"))
            {
                //处理背景色一定展示问题，不走帧构建子线程发送消息
                MeshRenderer tempMeshRenderer= _uiRoot.transform.Find("AvatarBg").GetComponent<MeshRenderer>();
                tempMeshRenderer.enabled = true;
                tempMeshRenderer.material.color =AvatarUtil.HexToColor(Singleton<ChannelMgr>.Instance.NativeViewColor);
                _uiRoot.transform.Find("Canvas").GetComponent<Canvas>().enabled = false;

            }
            else if (Singleton<GameMgr>.Instance.CheckIsTargetScene("2"))
            {
                if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10600"))
                {
                    MeshCollider tempMeshCollider = _uiRoot.transform.Find("AvatarBg").GetComponent<MeshCollider>();
                    tempMeshCollider.enabled = false;
                }
            }

           
            Singleton<MelderixMgr>.Instance.UpdateLoadingProgress(ProgressUtil.InitDummyScene);
           

            Singleton<LogViewMgr>.Instance.Init();

            // Scene types 1 and 3 build a MakeUpView and request preload info from the native
            // side, type 2 builds a GameRoom and type 4 a KaraokeRoomView; any other type builds
            // nothing.
            switch (Singleton<GameMgr>.Instance.SceneType)
            {
                case "1":
                    mainView = new MakeUpView();
                    mainView.Init();
                    Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_get_preload_info", null);
                    break;
                case "2":
                    mainView = new GameRoom();
                    mainView.Init();
                    break;
                case "3":
                    mainView = new MakeUpView();
                    mainView.Init();
                    Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_get_preload_info", null); break;
                case "4":
                    mainView = new KaraokeRoomView();
                    mainView.Init();
                    break;

            }
            // Logged only when no view exists; an unmatched type arriving after an earlier view
            // leaves that view in place.
            if (mainView == null)
                Singleton<DebugMgr>.Instance.Log($"InitDummyScene=> mainView==null  {Singleton<GameMgr>.Instance.SceneType}", DebugMgr.DebugType.AVATAR);
        }

        /// <summary>
        /// 返回指定节点的目录
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public T GetComponent<T>(string nodeName)
        {
            // Searches the whole UI tree below the root by name. A missing node or component is
            // logged and default(T) is returned, so callers must handle null.
            Transform go = GetNode(nodeName, _uiRootTransform);
            if (go == null)
            {
                Debug.LogError("Can not find:" + nodeName);
                return default(T);
            }

            T com = go.GetComponent<T>();
            if (com == null)
            {
                Debug.LogError("Can not find component");
                return default(T);
            }

            return go.GetComponent<T>();
        }

        public T GetComponentByRoot<T>(string nodeName, Transform root)
        {
            Transform go = GetNode(nodeName, root);
            if (go == null)
            {
                Debug.LogError("Can not find:" + nodeName);
                return default(T);
            }

            T com = go.GetComponent<T>();
            if (com == null)
            {
                Debug.LogError("Can not find component");
                return default(T);
            }

            return go.GetComponent<T>();
        }

        /// <summary>
        /// 获取节点目录信息
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private Transform GetNode(string nodeName, Transform root)
        {
            // Transform.Find checks the direct children of root first; only then does the search
            // go depth first into each child in order. Example: a match deep under child 0 is
            // returned before a direct child of child 1 with the same name.
            Transform temp = root.Find(nodeName);
            if (temp != null)
            {
                return temp;
            }
            else
            {
                //如果没有找到，则递归查找每一层子节点
                for (int i = 0; i < root.childCount; i++)
                {
                    Transform rn = GetNode(nodeName, root.GetChild(i));
                    if (rn != null)
                        return rn;
                }
                return null;
            }
        }

        /// <summary>
        /// when the battle itme didn't show, use this function to update the head progress bar of the avatar
        /// </summary>
        private void UpdateHeadUI()
        {
            foreach (var item in HeadUIList)
            {
                if (item != null)
                {
                    // Points each head UI at the main camera; LookAt aligns the object's forward
                    // axis with the camera.
                    item.transform.LookAt(Camera.main.transform);
                }
            }
        }


        #region//由于loadurl会一直读取html的背景的问题，通过该方法进行背景图替换
        /// <summary>
        /// Starts the load as a coroutine on CoroutineHelper and returns at once; act runs only
        /// after the image is set.
        /// </summary>
        public void SetImgByUrl(String url, Image Image, Action act = null,string _sprite="",bool setSize=true)
        {
            CoroutineHelper.instance.DoFunc("IESetImageByUrl", IESetImageByUrl(url, Image, act, _sprite, setSize));
        }

        /// <summary>
        /// Set the src of an image using url.
        /// If fail to load the image, set a default background for it.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="Image"></param>
        /// <returns></returns>
        private IEnumerator IESetImageByUrl(String url, Image Image, Action act,string _sprite = "",bool setSize = true)
        {
            // Path.Combine with one argument returns it unchanged, so url must already be a full
            // URI or the Uri constructor throws.
            System.Uri uri = new System.Uri(Path.Combine(url));
            UnityWebRequest uwr = UnityWebRequest.Get(uri);
            DownloadHandlerTexture tex = new DownloadHandlerTexture(true);
            uwr.downloadHandler = tex;
            // The request gives up after 15 seconds and then takes the failure branch below.
            uwr.timeout = 15;
            yield return uwr.SendWebRequest();

            if (uwr.result == UnityWebRequest.Result.Success)
            {
                Texture2D bgTexture = DownloadHandlerTexture.GetContent(uwr);
                // The sprite spans the whole texture and has a centred pivot.
                Sprite spr = Sprite.Create(bgTexture, new Rect(0, 0, bgTexture.width, bgTexture.height), new Vector2(0.5f, 0.5f));
                if (Image != null)
                {
                    Image.sprite = spr;
                    if (setSize)
                    {
                        SetBackgroundScale(Image.gameObject, bgTexture.width, bgTexture.height);
                    }
                    act?.Invoke();

                }
            }
            else
            {
                // On failure, a fixed fallback background loads only when _sprite is non-empty,
                // and it is scaled as a 1080 by 2340 image.
                if (!string.IsNullOrEmpty(_sprite))
                {
                    Singleton<AssetBundleMgr>.Instance.LoadResAsync<Sprite>("texture/background2", "background2", (Sprite _obj) =>
                    {
                        // As on success, nothing is set or called without an image.
                        if (Image == null) return;
                        Image.sprite = _obj;
                        if (setSize)
                        {
                            SetBackgroundScale(Image.gameObject, 1080, 2340);
                        }
                        act?.Invoke();
                    });
                }
                // The error message to the native side is sent for every failure, timeout or not,
                // with the timeout description and code.
                JsonData jsdata = new JsonData();
                jsdata["message"] = Constant.TIME_OUT_DESC;
                jsdata["error_code"] = Constant.TIME_OUT_CODE;
                Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_default_error", jsdata);
                Singleton<DebugMgr>.Instance.Log("SetImageByUser Load error= " + uwr.error + " load path = " + url,DebugMgr.DebugType.AVATAR);
            }
            // Disposed once both branches are done; a fallback load that finishes later does not
            // need the request.
            uwr.Dispose();
        }
        #endregion

        RenderTransparentPass renderObjectsPass;
        private RenderObjects.CustomCameraSettings _cameraSettings;

        /// <summary>
        /// 渲染透明物体
        /// </summary>
        /// <param name="context"></param>
        /// <param name="camera"></param>
        private void RenderTransparentObj(ScriptableRenderContext context, Camera camera)
        {
            // Runs for every camera every frame; only cameras tagged MainCamera that have URP
            // additional data get the pass.
            if (!camera.CompareTag("MainCamera"))
                return;

            //通用管线渲染分层
            var additionalCameraData = camera.GetComponent<UniversalAdditionalCameraData>();
            if (!additionalCameraData)
                return;

            _cameraSettings = new RenderObjects.CustomCameraSettings();
            // A new pass is built on each call and queued on that camera's renderer for that
            // render. It draws transparent-queue objects on the Wing layer before regular
            // transparents. The mask shifts 1 by the layer index, so with Wing on layer 9 it is
            // 512.
            renderObjectsPass = new RenderTransparentPass(
                "RenderObjectsFeature",
                RenderPassEvent.BeforeRenderingTransparents,  //指定在透明物体渲染之前渲染
                null,
                RenderQueueType.Transparent,                  //指定透明的渲染队列
                1 << LayerMask.NameToLayer("Wing"),              //指定渲染Layer
                _cameraSettings);

            renderObjectsPass.SetDetphState(true, CompareFunction.LessEqual);       // 打开深度写入，ZTest为LessEqual
            additionalCameraData.scriptableRenderer.EnqueuePass(renderObjectsPass);

        }

        /// <summary>
        /// 获取ShotCamera
        /// </summary>
        /// <returns></returns>
        public Camera GetShotCamera()
        {
            // Looks the camera up by name on each call and returns null when the object or its
            // Camera component is missing.
            GameObject tempGO = GameObject.Find("ShotCamera");
            if (tempGO == null)
                return null;

            Camera tempCamera = tempGO.GetComponent<Camera>();
            if (tempCamera == null)
                return null;

            return tempCamera;
        }

        #region  设置分辨率

        /// <summary>
        /// 重新设置分辨率
        /// </summary>
        public void ResetResolution()
        {
            // Applied only when the native side reported a positive aspect. Width and height are
            // truncated to ints, the screen goes full screen, and the main camera takes the
            // reported aspect.
            if (Singleton<ChannelMgr>.Instance.NativeViewAspect > 0)
            {
                Screen.SetResolution((int)Singleton<ChannelMgr>.Instance.NativeViewWidth,(int) Singleton<ChannelMgr>.Instance.NativeViewHeight,true);
                Camera.main.aspect = Singleton<ChannelMgr>.Instance.NativeViewAspect;
            }
        }
        #endregion

        private GameObject mainCamera;
        private GameObject lightMultiple;

        private GameObject lightSingle;
       
        public GameObject MainCamera
        {
            get => mainCamera;
        }
        public GameObject LightMultiple { get => lightMultiple; }


        public GameObject LightSingle { get => lightSingle; }
      

        #region  设置背景大小
        private void SetBackgroundScale(GameObject gameObject, int Width, int Height)
        {
            // The ratios compare the image to the camera's pixel size. Example: a 1080 by 2340
            // image on a 1080 by 1920 camera gives 1 and 1.21875; it is portrait and taller than
            // the screen, so the scale is (1, 1.21875, 1). Otherwise x is scaled by width ratio
            // over height ratio, so a 2000 by 1000 image there gives about 3.56.
            float screenScaleWidth = ((float)Width) / Camera.main.pixelWidth;
            float screenScaleHeight = ((float)Height) / Camera.main.pixelHeight;

            // Zero or negative sizes leave the scale unchanged.
            if (Width < 1 || Height < 1)
            {
                return;
            }
            else if (Width < Height && screenScaleHeight > 1)
            {
                gameObject.GetComponent<RectTransform>().localScale = new Vector3(1, screenScaleHeight / screenScaleWidth, 1);
            }
            else
            {
                gameObject.GetComponent<RectTransform>().localScale = new Vector3(screenScaleWidth / screenScaleHeight, 1, 1);
            }
        }
        #endregion

        /// <summary>
        /// 关闭所有
        /// </summary>
        public void Dispose()
        {
            Singleton<DebugMgr>.Instance.Log("UIMgr Dispose", DebugMgr.DebugType.AVATAR);

            RemoveEventListener();

            if (mainView != null)
            {
                mainView.Dispose();
                mainView = null;
            }

            // Pairs with the registration in Init; the log view and video module started in Start
            // are disposed last.
            RenderPipelineManager.beginCameraRendering -= RenderTransparentObj;

            Singleton<LogViewMgr>.Instance.Dispose();
            Singleton<VideoMgr>.Instance.Dispose();
        }
    }
}
