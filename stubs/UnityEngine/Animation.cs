// Stand-in for the legacy Animation component: Animation, AnimationClip, AnimationState, AnimationEvent, PlayMode, WrapMode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, ClampForever = 8 }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
    }

    /// <summary>A clip as declared in a prefab's Animation entry ("clips").</summary>
    [Serializable]
    public class AnimationClipData
    {
        public string name;
        public float length;
        public WrapMode wrapMode;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        /// <summary>A clip known only by name: lets a prefab's "clip":"open" name the default clip.</summary>
        public static implicit operator AnimationClip(string clipName) => clipName == null ? null : new AnimationClip { name = clipName };
    }

    public sealed class AnimationState
    {
        internal int playId;
        internal bool fresh;
        public AnimationState(AnimationClip clip) { this.clip = clip; wrapMode = clip.wrapMode; }
        public AnimationClip clip { get; }
        public string name => clip.name;
        public float length => clip.length;
        public float speed { get; set; } = 1;
        public float time { get; set; }
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    /// <summary>
    /// Plays clips in game time through EngineHost.tweenStep: time advances by deltaTime * speed; events whose time
    /// is passed call the named method on the object's MonoBehaviours; a Once clip stops at its end.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        static readonly List<Animation> playing = new List<Animation>();
        static bool hooked;

        [SerializeField] List<AnimationClipData> clips = new List<AnimationClipData>();
        [SerializeField] string m_Clip;
        [field: SerializeField] public bool playAutomatically { get; set; } = true;
        [NonSerialized] Dictionary<string, AnimationState> states;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new Dictionary<string, AnimationState>();
                    foreach (var d in clips)
                    {
                        var c = new AnimationClip { name = d.name, length = d.length, wrapMode = d.wrapMode, events = (d.events ?? new List<AnimationEvent>()).OrderBy(e => e.time).ToArray() };
                        states[d.name] = new AnimationState(c);
                    }
                }
                return states;
            }
        }

        public AnimationClip clip
        {
            get => m_Clip == null ? null : GetClip(m_Clip);
            set => m_Clip = (object)value == null ? null : value.name;
        }

        public AnimationState this[string name] => name != null && States.TryGetValue(name, out var s) ? s : null;

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool isPlaying => States.Values.Any(s => s.enabled);

        public bool IsPlaying(string name) => this[name]?.enabled == true;

        public bool Play() => Play(PlayMode.StopSameLayer);

        public bool Play(PlayMode mode) => clip != null && Play(clip.name, mode);

        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);

        /// <summary>All clips share one layer, so both modes stop the others; a clip already playing is not rewound.</summary>
        public bool Play(string animation, PlayMode mode)
        {
            var st = this[animation];
            if (st == null) return false;
            foreach (var s in States.Values)
                if (s != st) StopState(s);
            if (!st.enabled)
            {
                st.enabled = true;
                st.time = 0;
                st.fresh = true;
                st.playId++;
            }
            if (!hooked)
            {
                hooked = true;
                EngineHost.tweenStep.Add(StepAll);
            }
            if (!playing.Contains(this)) playing.Add(this);
            return true;
        }

        public void Stop() { foreach (var s in States.Values) StopState(s); }

        public void Stop(string name) { var s = this[name]; if (s != null) StopState(s); }

        static void StopState(AnimationState s)
        {
            if (!s.enabled) return;
            s.enabled = false;
            s.time = 0;
            s.playId++;
        }

        void OnEnable()
        {
            if (playAutomatically && clip != null) Play();
        }

        static void StepAll(float dt)
        {
            foreach (var a in playing.ToArray())
            {
                if (a == null || !a.isPlaying) { playing.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                foreach (var s in a.States.Values.Where(s => s.enabled).ToArray()) a.Advance(s, dt);
            }
        }

        void Advance(AnimationState s, float dt)
        {
            int id = s.playId;
            float from = s.time, to = from + dt * s.speed, len = s.length;
            bool fresh = s.fresh, loop = s.wrapMode == WrapMode.Loop && len > 0, end = !loop && s.speed > 0 && to >= len;
            s.fresh = false;
            if (end) to = len;
            while (true)
            {
                float seg = loop ? Math.Min(to, len) : to;
                s.time = seg;
                if (!Fire(s, from, seg, fresh, id)) return;
                if (!loop || to < len) break;
                to -= len;
                from = 0;
                fresh = true;
            }
            s.time = to;
            if (end && s.wrapMode != WrapMode.ClampForever) StopState(s);
        }

        bool Fire(AnimationState s, float from, float to, bool fresh, int id)
        {
            foreach (var e in s.clip.events)
            {
                if (e.time > to) break;
                if (e.time < from || (e.time == from && !fresh)) continue;
                Send(e);
                if (this == null || s.playId != id || !s.enabled) return false;
            }
            return true;
        }

        void Send(AnimationEvent e)
        {
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == e.functionName && x.GetParameters().Length <= 1);
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    object arg = ps.Length == 0 ? null
                        : ps[0].ParameterType == typeof(string) ? e.stringParameter
                        : ps[0].ParameterType == typeof(float) ? e.floatParameter
                        : ps[0].ParameterType == typeof(int) ? e.intParameter
                        : (object)e;
                    EngineHost.Call(m, mb, ps.Length == 0 ? null : new[] { arg });
                    break;
                }
            }
        }
    }
}
