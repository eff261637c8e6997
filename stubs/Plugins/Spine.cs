// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton data is animation durations and skin names; animation states advance once a frame from EngineLoop.OnFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; set; }
        public Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
    }

    public class SkeletonData
    {
        internal readonly List<Animation> animations = new List<Animation>();
        internal readonly List<Skin> skins = new List<Skin>();

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            return animations.FirstOrDefault(a => a.Name == animationName);
        }

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException(nameof(skinName));
            return skins.FirstOrDefault(s => s.Name == skinName);
        }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }
        public Skeleton(SkeletonData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); }

        public void SetSkin(string skinName)
        {
            Skin skin = Data.FindSkin(skinName);
            if (skin == null) throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            Skin = skin;
        }

        /// <summary>No slots are modelled: nothing to reset.</summary>
        public void SetSlotsToSetupPose() { }
    }

    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class TrackEntry
    {
        private float trackTime;
        internal int completions;
        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public event TrackEntryDelegate Complete;

        /// <summary>Seconds since the entry started; setting it moves the completion count to that time.</summary>
        public float TrackTime
        {
            get { return trackTime; }
            set { trackTime = value; completions = Completions(); }
        }

        /// <summary>Full passes through the animation so far (one at most when not looping).</summary>
        internal int Completions()
        {
            float d = Animation.Duration;
            if (d <= 0) return trackTime > 0 ? 1 : 0;
            int n = (int)(trackTime / d);
            return Loop ? n : Math.Min(n, 1);
        }

        internal void OnComplete() { Complete?.Invoke(this); }
    }

    public class AnimationState
    {
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();
        public SkeletonData Data { get; }
        public event TrackEntryDelegate Complete;
        public AnimationState(SkeletonData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = Data.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop };
            // The track's old entry is simply replaced: no Interrupt or End event fires and no mix
            // is set up, unlike Spine, where SetAnimation queues those events and mixes from the
            // previous entry.
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public void ClearTrack(int trackIndex)
        {
            // The entry is dropped with no End event, unlike Spine, whose ClearTrack fires End for
            // it.
            if (trackIndex < tracks.Count) tracks[trackIndex] = null;
        }

        /// <summary>Advances every track; Complete fires each time an entry finishes a pass.</summary>
        public void Update(float delta)
        {
            foreach (var entry in tracks.ToArray())
            {
                if (entry == null) continue;
                int before = entry.completions;
                // Complete fires here in Update, once for each pass crossed, whereas Spine queues
                // it while the state is applied.
                entry.TrackTime += delta;
                for (int i = before; i < entry.completions; i++)
                {
                    entry.OnComplete();
                    Complete?.Invoke(entry);
                }
            }
        }
    }
}

namespace Spine.Unity
{
    /// <summary>Placeholder skeleton data: animation name -> duration in seconds, and the skin names.</summary>
    public class SkeletonDataAsset : UnityEngine.Object
    {
        public Dictionary<string, float> animations = new Dictionary<string, float>();
        public List<string> skins = new List<string>();
        private SkeletonData data;

        /// <summary>
        /// quiet is ignored, and the data is built once from the two fields and then cached; Spine
        /// uses quiet to keep load failures out of the log.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (data != null) return data;
            data = new SkeletonData();
            foreach (var a in animations) data.animations.Add(new Animation(a.Key, a.Value));
            foreach (var s in skins) data.skins.Add(new Skin(s));
            return data;
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        private static readonly List<SkeletonGraphic> live = new List<SkeletonGraphic>();
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public float timeScale = 1f;
        private Skeleton skeleton;
        private AnimationState state;

        public bool IsValid => skeleton != null;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public AnimationState AnimationState { get { Initialize(false); return state; } }

        /// <summary>Builds the skeleton (with the initial skin) and its animation state from the data asset; without one both stay null.</summary>
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            skeleton = null;
            state = null;
            if (skeletonDataAsset == null) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            state = new AnimationState(data);
            if (!live.Contains(this)) live.Add(this);
            EngineLoop.OnFrame -= Tick;
            EngineLoop.OnFrame += Tick;
        }

        /// <summary>Applies the state to the skeleton for drawing; nothing is drawn here.</summary>
        public void LateUpdate() { }

        private static void Tick()
        {
            live.RemoveAll(g => g == null);
            foreach (var g in live.ToArray())
                if (g.state != null && g.isActiveAndEnabled)
                {
                    try { g.state.Update(Time.deltaTime * g.timeScale); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        internal override Component CloneComponent()
        {
            var g = (SkeletonGraphic)base.CloneComponent();
            g.skeleton = null;
            g.state = null;
            return g;
        }
    }
}
