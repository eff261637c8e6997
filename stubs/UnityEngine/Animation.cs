// Stand-in for the engine's animation (UnityEngine.Animator, RuntimeAnimatorController, AnimationClip): a state machine over named states and clips, ticked each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
        public bool isLooping;
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>One state of a controller: its clip and, for a clip that ends, the state that follows
    /// (the first of "exits" whose bool is true, else "next").</summary>
    public class AnimatorState
    {
        public string name;
        public AnimationClip clip;
        public string next;
        public Dictionary<string, string> exits;
    }

    /// <summary>
    /// A controller: parameters, states with clips, and transitions from any state: a trigger fires,
    /// or a bool turns true, and the state it names starts.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        internal List<AnimatorState> states = new List<AnimatorState>();
        internal Dictionary<string, string> transitions = new Dictionary<string, string>();
        internal string defaultState;
        public AnimationClip[] animationClips => states.Where(s => s.clip != null).Select(s => s.clip).Distinct().ToArray();
        internal AnimatorState State(string n) => states.FirstOrDefault(s => s.name == n);
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        private Dictionary<string, float> values = new Dictionary<string, float>();
        private HashSet<string> triggers = new HashSet<string>();
        private AnimatorState current;
        private double stateTime;
        public float speed = 1f;

        static Animator() { EngineLoop.OnFrameInternal += TickAll; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set { controller = value; Rebind(); }
        }

        public AnimatorControllerParameter[] parameters => controller == null ? new AnimatorControllerParameter[0] : controller.parameters.ToArray();

        /// <summary>
        /// Unity gives a name the same hash in every run; this stub uses string.GetHashCode, which
        /// .NET may vary between processes, so stored hashes should not be carried across runs.
        /// </summary>
        public static int StringToHash(string n) => n == null ? 0 : n.GetHashCode();

        public void Rebind()
        {
            values.Clear();
            triggers.Clear();
            current = controller?.State(controller.defaultState);
            stateTime = 0;
        }

        private AnimatorControllerParameter Param(string n) => controller?.parameters.FirstOrDefault(p => p.name == n);

        /// <summary>
        /// A parameter the controller lacks is ignored here without a message, where Unity logs a
        /// warning that the parameter does not exist.
        /// </summary>
        public void SetTrigger(string n) { if (Param(n) != null) triggers.Add(n); }
        public void SetBool(string n, bool v) { if (Param(n) != null) { bool was = GetBool(n); values[n] = v ? 1 : 0; if (v && !was) Go(n); } }
        public bool GetBool(string n) => values.TryGetValue(n, out var v) && v != 0;
        public void SetFloat(string n, float v) { if (Param(n) != null) values[n] = v; }
        public float GetFloat(string n) => values.TryGetValue(n, out var v) ? v : 0;

        public void Play(string stateName) { Play(stateName, 0, 0); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            var s = controller?.State(stateName);
            if (s == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            current = s;
            stateTime = normalizedTime * (s.clip != null ? s.clip.length : 0);
        }
        /// <summary>
        /// These crossfades ignore the duration and jump straight to the state, where Unity blends
        /// the two states over that time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, 0, 0); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }

        /// <summary>Name of the state now playing (stand-in's own, for the driver's dump).</summary>
        public string CurrentStateName => current?.name;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer)
        {
            if (current?.clip == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = current.clip, weight = 1 } };
        }

        private void Go(string param)
        {
            if (controller != null && controller.transitions.TryGetValue(param, out var to) && controller.State(to) != null)
            {
                current = controller.State(to);
                stateTime = 0;
            }
        }

        private void Tick(float dt)
        {
            // Every pending trigger is cleared on the next frame whether or not a transition uses
            // it; in Unity a trigger stays set until a transition consumes it or ResetTrigger is
            // called.
            foreach (var t in triggers.ToList())
            {
                triggers.Remove(t);
                Go(t);
            }
            if (current == null) return;
            stateTime += dt * speed;
            var clip = current.clip;
            string to = current.exits?.FirstOrDefault(e => GetBool(e.Key)).Value ?? current.next;
            if (clip != null && !clip.isLooping && stateTime >= clip.length && to != null && controller.State(to) != null)
            {
                current = controller.State(to);
                stateTime = 0;
            }
        }

        private static void TickAll()
        {
            foreach (var a in FindObjectsOfType<Animator>()) if (a.enabled && a.controller != null) a.Tick(Time.deltaTime);
        }

        internal override Component CloneComponent()
        {
            var a = (Animator)base.CloneComponent();
            a.values = new Dictionary<string, float>(values);
            a.triggers = new HashSet<string>(triggers);
            return a;
        }
    }
}
