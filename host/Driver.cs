// The host app's part: sets the paths, starts the game through main.Main, hands it host states, input and frames, and collects what it sends to the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Melderix.MelderixMGSDK;
using UnityEngine;

namespace Host
{
    public class Driver
    {
        /// <summary>Every message the game sent to the host, as "state json".</summary>
        public readonly List<string> Sent = new List<string>();
        /// <summary>Where each sent message and dump line is written (the example prints them).</summary>
        public Action<string> Output = line => { };

        /// <summary>The project root: the folder that holds Avatar.</summary>
        public static string Root
        {
            get
            {
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Avatar"))) return d.FullName;
                return Directory.GetCurrentDirectory();
            }
        }

        /// <summary>The resource server stand-in, on loopback; the code's resource host name is pointed at it.</summary>
        public static StandIn.ResourceServer Resources;

        /// <summary>Sets the paths and the host SDK's outlet, then calls main.Main as the host app does.</summary>
        public void Start(string persistentPath, string paramsJson = "{}")
        {
            Resources = new StandIn.ResourceServer(Path.Combine(Root, "stubs", "Host", "resources"), Path.Combine(Root, "Avatar", "StreamingAssets", "assetbundles"));
            UnityEngine.Networking.UnityWebRequest.HostMap["static.example"] = "127.0.0.1:" + Resources.Port;
            EngineLoop.Install();
            Application.streamingAssetsPath = Path.Combine(Root, "Avatar", "StreamingAssets");
            Application.persistentDataPath = Path.GetFullPath(persistentPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Reload();
            MelderixMGSDK.OnNotify = (state, json, playerId) =>
            {
                string line = state + " " + json;
                lock (Sent) Sent.Add(line);
                Output("> " + line);
            };
            main.Main(paramsJson, new ILRuntime.Runtime.Enviorment.AppDomain());
            Frames(1);
        }

        /// <summary>Runs frames, each taking a few real milliseconds so that network replies and timers can arrive.</summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                EngineLoop.RunFrames(1);
                // A frame takes real time while a web request is out, as on a device.
                Thread.Sleep(UnityEngine.Networking.UnityWebRequest.InFlight > 0 ? (int)(EngineLoop.FrameTime * 1000) : 2);
            }
        }

        public void Wait(float seconds) { Frames(Math.Max(1, (int)Math.Ceiling(seconds / EngineLoop.FrameTime - 1e-3))); }

        /// <summary>Runs one line of the host script; returns false on quit.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) return true;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (cmd)
            {
                case "wait": Wait(float.Parse(arg, inv)); break;
                case "tap": Touch(arg, 2); break;
                case "hold": Touch(arg, 45); break;
                case "drag":
                    var d = arg.Split(' ');
                    Drag(float.Parse(d[0], inv), float.Parse(d[1], inv));
                    break;
                case "pause": MelderixMGSDK.Pause("{}"); Frames(1); break;
                case "resume": MelderixMGSDK.Resume("{}"); Frames(1); break;
                case "dump": foreach (var l in Dump(arg)) Output(l); break;
                case "quit": main.Quit("{}"); Frames(1); return false;
                default:
                    // As in the engine, a message from the host app is handled at the start of the next
                    // frame, and an exception in it is logged, not fatal.
                    SynchronizationContext.Current.Post(_ => MelderixMGSDK.StateChange(cmd, arg == "" ? "{}" : arg), null);
                    Frames(1);
                    break;
            }
            return true;
        }

        /// <summary>One finger on the named object for some frames: Began, Stationary while held, Ended; a UI button is pressed.</summary>
        public void Touch(string target, int frames)
        {
            var go = GameObject.Find(target) ?? UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == target);
            var pos = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Physics.TouchTarget = target;
            UnityEngine.Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Began, position = pos });
            Frames(1);
            for (int i = 1; i < frames - 1; i++)
            {
                UnityEngine.Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Stationary, position = pos });
                Frames(1);
            }
            UnityEngine.Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Ended, position = pos });
            go?.GetComponent<UnityEngine.UI.Button>()?.Press();
            Frames(1);
            UnityEngine.Input.SetTouches();
            Physics.TouchTarget = null;
            Frames(1);
        }

        /// <summary>One finger moved by (dx, dy) pixels over ten frames.</summary>
        public void Drag(float dx, float dy)
        {
            var pos = new Vector2(Screen.width / 2f, Screen.height / 2f);
            var step = new Vector2(dx / 10, dy / 10);
            UnityEngine.Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Began, position = pos });
            Frames(1);
            for (int i = 0; i < 10; i++)
            {
                pos += step;
                UnityEngine.Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Moved, position = pos, deltaPosition = step });
                Frames(1);
            }
            UnityEngine.Input.SetTouches(new UnityEngine.Touch { phase = TouchPhase.Ended, position = pos });
            Frames(1);
            UnityEngine.Input.SetTouches();
            Frames(1);
        }

        /// <summary>The hierarchy below the path (all roots when empty), one object a line, with what a person would see of it.</summary>
        public IEnumerable<string> Dump(string path)
        {
            var roots = string.IsNullOrEmpty(path)
                ? UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null).Select(t => t.gameObject)
                : new[] { GameObject.Find(path) }.Where(g => g != null);
            var lines = new List<string>();
            foreach (var r in roots) DumpTree(r.transform, 0, lines);
            return lines;
        }

        private static void DumpTree(Transform t, int depth, List<string> lines)
        {
            var sb = new StringBuilder(new string(' ', depth * 2));
            sb.Append(t.gameObject.activeSelf ? "+ " : "- ").Append(t.name);
            if (t.localEulerAngles != Vector3.zero) sb.Append(" euler=").Append(t.localEulerAngles);
            foreach (var c in t.gameObject.GetComponents<Component>())
            {
                if (c is Behaviour off && !off.enabled) sb.Append(" !").Append(c.GetType().Name);
                switch (c)
                {
                    case UnityEngine.UI.Text x: sb.Append(" text=\"").Append(x.text).Append('"'); break;
                    case UnityEngine.UI.Image x: sb.Append(" sprite=").Append(x.sprite == null ? "none" : x.sprite.name != "" ? x.sprite.name : x.sprite.rect.width + "x" + x.sprite.rect.height).Append(" color=").Append(x.color); break;
                    case MeshRenderer x: sb.Append(" renderer ").Append(x.enabled ? "on" : "off").Append(" color=").Append(x.sharedMaterial != null ? x.sharedMaterial.color.ToString() : "none"); break;
                    case Camera x: sb.Append(" camera bg=").Append(x.backgroundColor).Append(" mask=").Append(x.cullingMask).Append(" aspect=").Append(x.aspect.ToString("F3")); break;
                    case UnityEngine.Video.VideoPlayer x: sb.Append(" video=").Append(x.url).Append(x.isPlaying ? " playing" : " stopped"); break;
                    case Spine.Unity.SkeletonGraphic x when x.IsValid:
                        sb.Append(" [SkeletonGraphic ").Append(x.AnimationState.GetCurrent(0)?.Animation.Name ?? "-").Append(" skin=").Append(x.Skeleton.Skin?.Name ?? "-");
                        if (x.material != null) sb.Append(" mat=").Append(x.material.name);
                        sb.Append(']');
                        break;
                    case Animator x: sb.Append(" animator=").Append(x.CurrentStateName); break;
                    case SkinnedMeshRenderer x when x.sharedMesh != null:
                        sb.Append(" mesh=").Append(x.sharedMesh.name);
                        for (int i = 0; i < x.sharedMesh.blendShapeCount; i++)
                            if (x.GetBlendShapeWeight(i) != 0) sb.Append(' ').Append(x.sharedMesh.GetBlendShapeName(i)).Append('=').Append(x.GetBlendShapeWeight(i));
                        foreach (var m in x.sharedMaterials.Where(m => m != null)) Material(sb, m);
                        if (x.rootBone != null) sb.Append(" root=").Append(x.rootBone.parent?.name).Append('/').Append(x.rootBone.name);
                        break;
                    case Cinemachine.CinemachineVirtualCamera x: sb.Append(" [CinemachineVirtualCamera] priority=").Append(x.Priority); break;
                    case Transform _: break;
                    case DynamicInfinityItem x:
                        var fields = x.Data?.GetType().GetFields().Select(f => f.GetValue(x.Data)).Where(v => v != null && v.ToString() != "");
                        sb.Append(" item=\"").Append(fields == null ? "" : string.Join(" | ", fields)).Append('"');
                        break;
                    default:
                        var text = c.GetType().GetProperty("text")?.GetValue(c) as string;
                        sb.Append(" [").Append(c.GetType().Name).Append(text != null ? " \"" + text + "\"" : "").Append(']');
                        break;
                }
            }
            lines.Add(sb.ToString());
            foreach (Transform child in t) DumpTree(child, depth + 1, lines);
        }

        /// <summary>A material's name and those of the avatar's shader properties that it has.</summary>
        private static void Material(StringBuilder sb, Material m)
        {
            sb.Append(" mat=").Append(m.name).Append('(');
            string Hex(float v) => ((int)Math.Round(v * 255)).ToString("X2");
            foreach (var n in new[] { "_Color", "_BaseColor", "_HairMaskColor", "_EyeMaskColor", "_MouthColor", "_MouthColorIntensity", "_MouthSmoothIntensity", "_LiveryMap", "_liverMetallic" }.Where(m.HasProperty))
            {
                Color c = m.GetColor(n);
                var tex = m.GetTexture(n);
                string v = n.EndsWith("Color") ? "#" + Hex(c.r) + Hex(c.g) + Hex(c.b) : n == "_LiveryMap" ? (tex != null ? tex.name : "none") : m.GetFloat(n).ToString(System.Globalization.CultureInfo.InvariantCulture);
                sb.Append(n).Append('=').Append(v).Append(' ');
            }
            if (sb[sb.Length - 1] == ' ') sb.Length--;
            sb.Append(')');
        }
    }
}
