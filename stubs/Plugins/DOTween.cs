// Stand-in for the DOTween plug-in (DG.Tweening): tweens that run over engine time, ticked once a frame from EngineLoop.OnFrame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tweener whose plug-in options (axis constraint, snapping) can be set after creation.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TPlugOptions plugOptions;
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, OutQuart }
    public enum PathType { Linear }
    public enum PathMode { Full3D }
    [Flags] public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8 }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad; // the library's default ease
        internal bool paused, started, killed;
        internal Action startup;
        internal Action<float> apply;
        internal TweenCallback onComplete, onStepComplete;

        /// <summary>One frame: the start values are taken on the first update, then the eased value is applied.</summary>
        internal void Tick(float dt)
        {
            if (!started) { started = true; startup?.Invoke(); }
            elapsed += dt;
            float p = duration <= 0 ? 1f : Mathf.Clamp01(elapsed / duration);
            apply?.Invoke(DOTween.Evaluate(ease, p));
            if (elapsed < duration) return;
            killed = true;
            onStepComplete?.Invoke();
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static T Add<T>(T t, object target, float duration, Action startup, Action<float> apply) where T : Tween
        {
            t.target = target; t.duration = duration; t.startup = startup; t.apply = apply;
            tweens.Add(t);
            EngineLoop.OnFrame -= Update;
            EngineLoop.OnFrame += Update;
            return t;
        }

        private static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                // Safe mode: a tween whose target was destroyed is killed silently.
                if (t.target is UnityEngine.Object o && o == null) t.killed = true;
                if (t.killed || t.paused) continue;
                try { t.Tick(Time.deltaTime); }
                catch (Exception e) { t.killed = true; Debug.LogException(e); }
            }
            tweens.RemoveAll(t => t.killed);
        }

        internal static int Pause(object target)
        {
            int n = 0;
            foreach (var t in tweens) if (!t.killed && !t.paused && Equals(t.target, target)) { t.paused = true; n++; }
            return n;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.OutQuart: return 1 - (1 - t) * (1 - t) * (1 - t) * (1 - t);
                default: return t;
            }
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var tw = new TweenerCore<Vector3, Vector3, VectorOptions>();
            Vector3 from = Vector3.zero;
            return Add(tw, null, duration, () => from = getter(), p =>
            {
                Vector3 v = Vector3.LerpUnclamped(from, endValue, p), cur = getter();
                AxisConstraint c = tw.plugOptions.axisConstraint;
                if (c != AxisConstraint.None)
                    v = new Vector3((c & AxisConstraint.X) != 0 ? v.x : cur.x, (c & AxisConstraint.Y) != 0 ? v.y : cur.y, (c & AxisConstraint.Z) != 0 ? v.z : cur.z);
                if (tw.plugOptions.snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
                setter(v);
            });
        }
    }

    public static class DOVirtual
    {
        /// <summary>
        /// The delay in this stub runs on Time.deltaTime, so it follows Time.timeScale. DOTween's
        /// own DOVirtual.DelayedCall takes an ignoreTimeScale argument that defaults to true, so
        /// there the delay runs in unscaled time unless asked otherwise.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback) => DOTween.Add(new Tweener(), null, delay, null, null).OnComplete(callback);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }

        public static Tweener SetOptions(this TweenerCore<Vector3, Vector3, VectorOptions> t, AxisConstraint axisConstraint, bool snapping = false)
        {
            t.plugOptions.axisConstraint = axisConstraint;
            t.plugOptions.snapping = snapping;
            return t;
        }
    }

    /// <summary>The shortcut tweens (DOMove, DOScale ...) on engine objects.</summary>
    public static class ShortcutExtensions
    {
        private static Tweener Vec(Component target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration, AxisConstraint axis, bool snapping)
            => DOTween.To(get, set, end, duration).SetOptions(axis, snapping).SetTarget(target);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vec(target, () => target.position, v => target.position = v, endValue, duration, AxisConstraint.None, snapping);
        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Vec(target, () => target.position, v => target.position = v, new Vector3(0, 0, endValue), duration, AxisConstraint.Z, snapping);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vec(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, AxisConstraint.None, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Vec(target, () => target.localPosition, v => target.localPosition = v, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, snapping);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Vec(target, () => target.localScale, v => target.localScale = v, endValue, duration, AxisConstraint.None, false);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => Vec(target, () => target.localScale, v => target.localScale = v, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, false);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Vec(target, () => target.anchoredPosition, v => target.anchoredPosition = v, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, snapping);

        /// <summary>Fast rotate mode: each Euler angle turns the shorter way to its end value.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
            => Rotate(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
            => Rotate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);

        private static Tweener Rotate(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 from = Vector3.zero, delta = Vector3.zero;
            return DOTween.Add(new Tweener(), target, duration, () =>
            {
                from = get();
                for (int i = 0; i < 3; i++) delta[i] = Mathf.Repeat(end[i] - from[i] + 180f, 360f) - 180f;
            }, p => set(from + delta * p));
        }

        /// <summary>Linear path from the current position through the waypoints, at constant speed along its length.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => Path(target, () => target.position, v => target.position = v, path, duration);
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => Path(target, () => target.localPosition, v => target.localPosition = v, path, duration);

        private static Tweener Path(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3[] path, float duration)
        {
            var points = new List<Vector3>();
            return DOTween.Add(new Tweener(), target, duration, () => { points.Add(get()); points.AddRange(path); }, p =>
            {
                float total = 0;
                for (int i = 1; i < points.Count; i++) total += Vector3.Distance(points[i - 1], points[i]);
                float d = total * p;
                for (int i = 1; i < points.Count; i++)
                {
                    float len = Vector3.Distance(points[i - 1], points[i]);
                    if (d <= len || i == points.Count - 1) { set(Vector3.LerpUnclamped(points[i - 1], points[i], len > 0 ? d / len : 1f)); return; }
                    d -= len;
                }
            });
        }

        /// <summary>Pauses the tweens of this target; returns how many were paused.</summary>
        public static int DOPause(this Component target) => DOTween.Pause(target);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float from = 0;
            return DOTween.Add(new Tweener(), target, duration, () => from = target.color.a, p =>
            {
                Color c = target.color;
                c.a = from + (endValue - from) * p;
                target.color = c;
            });
        }
    }
}
