// Stand-in for the engine's UI, video, events and render-pipeline hooks (UnityEngine.UI, RectTransform, Video, Events, Playables, Rendering): plain holders; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Anchors and offsets; rect is the size the anchors and offsets give inside the parent's rect.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition;

        public Rect rect
        {
            get
            {
                Rect p = parent is RectTransform pr ? pr.rect : new Rect(0, 0, Screen.width, Screen.height);
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }

    public static class LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Wing" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public Button.ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
        public class ButtonClickedEvent : Events.UnityEvent { }

        internal override Component CloneComponent()
        {
            var b = (Button)base.CloneComponent();
            b.onClick = new ButtonClickedEvent();
            return b;
        }

        /// <summary>What a tap on the button does (the driver's "tap" on a UI object).</summary>
        public void Press() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    /// <summary>No decoder: a URL that can be read prepares on the next frame, then plays until stopped.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        /// <summary>Raised instead of prepareCompleted when the source cannot be read (a local path or file:// that is missing).</summary>
        public event ErrorEventHandler errorReceived;
        public string url;
        public Camera targetCamera;
        public VideoRenderMode renderMode;
        public bool isLooping = true;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double time;

        public void Prepare()
        {
            isPrepared = false;
            string u = url;
            EngineLoop.Later(() =>
            {
                if (url != u || string.IsNullOrEmpty(u)) return;
                string path = u.StartsWith("file://") ? new Uri(u).LocalPath : u.Contains("://") ? null : u;
                if (path != null && !System.IO.File.Exists(path))
                {
                    errorReceived?.Invoke(this, "Cannot read file " + u);
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            });
        }
        /// <summary>
        /// Only flags change here and time never advances; in Unity, Play also prepares an
        /// unprepared source and the time runs while the video plays.
        /// </summary>
        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Stop() { isPlaying = false; isPaused = false; isPrepared = false; time = 0; }

        internal override Component CloneComponent()
        {
            var v = (VideoPlayer)base.CloneComponent();
            v.prepareCompleted = null;
            v.errorReceived = null;
            return v;
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        /// <summary>
        /// Both calls do nothing in this stub, whereas Unity's director starts and stops its
        /// timeline.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    /// <summary>No renderer runs, so no camera ever begins rendering.</summary>
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent { BeforeRenderingOpaques = 250, BeforeRenderingTransparents = 450, AfterRendering = 1000 }
    public enum RenderQueueType { Opaque, Transparent }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; }
    }

    public class ScriptableRenderer
    {
        internal readonly List<ScriptableRenderPass> queue = new List<ScriptableRenderPass>();
        /// <summary>
        /// Passes are only collected here and nothing executes them, unlike the Universal pipeline,
        /// which runs each queued pass when the camera renders.
        /// </summary>
        public void EnqueuePass(ScriptableRenderPass pass) { queue.Add(pass); }
    }

    public abstract class ScriptableRendererFeature : Object { }

    public class UniversalAdditionalCameraData : Behaviour
    {
        public ScriptableRenderer scriptableRenderer { get; } = new ScriptableRenderer();
    }
}
