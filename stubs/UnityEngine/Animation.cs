// Stand-in for the legacy Animation component: Animation, AnimationClip, AnimationState, AnimationEvent, PlayMode, WrapMode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum WrapMode { Default = 0, Loop = 2 }

    /// <summary>Calls the named method (no parameters) on the object's MonoBehaviours when the clip passes time.</summary>
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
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
        internal WrapMode wrapMode;
        internal AnimationEvent[] events;

        /// <summary>A clip known only by name: lets a prefab's "clip":"open" name the default clip.</summary>
        public static implicit operator AnimationClip(string clipName) => clipName == null ? null : new AnimationClip { name = clipName };
    }

    public sealed class AnimationState
    {
        internal int playId;
        internal bool fresh, enabled;
        internal float time;
        internal AnimationState(AnimationClip clip) { this.clip = clip; }
        public AnimationClip clip { get; }
        public float speed { get; set; } = 1;
    }

    /// <summary>
    /// Plays clips in game time through EngineHost.tweenStep: time advances by deltaTime * speed; events whose time
    /// is passed are sent (see AnimationEvent); a clip that does not loop stops at its end.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        static readonly List<Animation> playing = new List<Animation>();
        static Animation() => EngineHost.tweenStep.Add(StepAll);

        [SerializeField] List<AnimationClipData> clips = new List<AnimationClipData>();
        [SerializeField] string m_Clip;
        [field: SerializeField] public bool playAutomatically { get; set; } = true;
        [NonSerialized] Dictionary<string, AnimationState> states;

        Dictionary<string, AnimationState> States => states ??= clips.ToDictionary(d => d.name, d => new AnimationState(new AnimationClip
            { name = d.name, length = d.length, wrapMode = d.wrapMode, events = (d.events ?? new List<AnimationEvent>()).OrderBy(e => e.time).ToArray() }));

        public AnimationClip clip
        {
            get => m_Clip == null ? null : GetClip(m_Clip);
            set => m_Clip = (object)value == null ? null : value.name;
        }

        public AnimationState this[string name] => name != null && States.TryGetValue(name, out var s) ? s : null;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public bool IsPlaying(string name) => this[name]?.enabled == true;
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            var st = this[animation];
            if (st == null) return false;
            // All clips share one layer, so both modes stop the others; a clip already playing is not rewound.
            foreach (var s in States.Values) if (s != st) StopState(s);
            if (!st.enabled)
            {
                st.enabled = st.fresh = true;
                st.time = 0;
                st.playId++;
            }
            if (!playing.Contains(this)) playing.Add(this);
            return true;
        }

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
                if (a == null || !a.States.Values.Any(s => s.enabled)) playing.Remove(a);
                else if (a.isActiveAndEnabled) foreach (var s in a.States.Values.Where(s => s.enabled).ToArray()) a.Advance(s, dt);
            }
        }

        void Advance(AnimationState s, float dt)
        {
            int id = s.playId;
            float from = s.time, to = from + dt * s.speed, len = s.clip.length;
            // Only WrapMode.Loop wraps; in Unity a clip whose wrap mode is Default takes the
            // Animation component's own wrapMode, which this stub lacks, so such a clip stops
            // here.
            bool fresh = s.fresh, loop = s.clip.wrapMode == WrapMode.Loop && len > 0;
            s.fresh = false;
            if (!loop && s.speed > 0 && to >= len)
            {
                s.time = len;
                if (Fire(s, from, len, fresh, id)) StopState(s);
                return;
            }
            for (; loop && to >= len; to -= len, from = 0, fresh = true)
            {
                s.time = len;
                if (!Fire(s, from, len, fresh, id)) return;
            }
            s.time = to;
            Fire(s, from, to, fresh, id);
        }

        bool Fire(AnimationState s, float from, float to, bool fresh, int id)
        {
            foreach (var e in s.clip.events)
            {
                if (e.time > to) break;
                if (e.time < from || (e.time == from && !fresh)) continue;
                foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
                    for (var t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        // Only methods without parameters are found; in Unity an animation event
                        // can also call a method that takes one float, int, string, Object or
                        // AnimationEvent argument.
                        var m = t.GetMethod(e.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (m != null) { EngineHost.Call(m, mb); break; }
                    }
                if (this == null || s.playId != id || !s.enabled) return false;
            }
            return true;
        }
    }
}
