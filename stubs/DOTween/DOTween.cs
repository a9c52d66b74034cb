// Stand-in for DOTween (DG.Tweening) core: tweens and sequences advanced by UnityEngine.EngineHost.tweenStep.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad }

    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public enum PathType { Linear, CatmullRom }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens whose id or target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in running.ToArray())
            {
                if (t.active && (Equals(t.id, targetOrId) || (t.Target != null && ReferenceEquals(t.Target, targetOrId))))
                {
                    t.DoKill(complete);
                    n++;
                }
            }
            return n;
        }

        public static void Clear(bool destroy = false)
        {
            foreach (var t in running)
                t.active = false;
            running.Clear();
        }

        internal static void Register(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                UnityEngine.EngineHost.tweenStep.Add(Step);
            }
            running.Add(t);
        }

        internal static void Unregister(Tween t)
        {
            running.Remove(t);
        }

        static void Step(float dt)
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active)
                    continue;
                try
                {
                    if (t.TargetGone)
                        t.DoKill(false);
                    else if (t.Advance(dt))
                        t.Finish();
                }
                catch (Exception e)
                {
                    running.Remove(t);
                    t.active = false;
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        internal static float Evaluate(Ease ease, float p)
        {
            const float H = (float)(Math.PI / 2);
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(p * H);
                case Ease.OutSine: return (float)Math.Sin(p * H);
                case Ease.InOutSine: return -((float)Math.Cos(p * Math.PI) - 1f) / 2f;
                case Ease.InQuad: return p * p;
                case Ease.OutQuad: return 1f - (1f - p) * (1f - p);
                case Ease.InOutQuad: return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
                default: return p;
            }
        }
    }

    public abstract class Tween
    {
        internal object id;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal float duration;
        internal float elapsed;
        internal bool active = true;

        protected Tween(Ease defaultEase)
        {
            ease = defaultEase;
            DOTween.Register(this);
        }

        internal virtual object Target { get { return null; } }
        internal abstract bool TargetGone { get; }

        /// <summary>Puts the tween at time t (0..duration), firing what lies on the way.</summary>
        internal abstract void Goto(float t);

        internal bool Advance(float dt)
        {
            elapsed = Math.Min(elapsed + dt, duration);
            Goto(elapsed);
            return elapsed >= duration;
        }

        internal void Finish()
        {
            active = false;
            DOTween.Unregister(this);
            if (onComplete != null)
                onComplete();
        }

        internal void DoKill(bool complete)
        {
            if (!active)
                return;
            if (complete)
            {
                elapsed = duration;
                Goto(duration);
                Finish();
            }
            else
            {
                active = false;
                DOTween.Unregister(this);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener() : base(Ease.OutQuad) { }
    }

    /// <summary>A tween of one value of a target: the start value is taken when it first runs.</summary>
    sealed class ValueTweener : Tweener
    {
        readonly UnityEngine.Object target;
        readonly Func<Action<float>> startup;
        Action<float> apply;

        internal ValueTweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.startup = startup;
        }

        internal override object Target { get { return target; } }
        internal override bool TargetGone { get { return target == null; } }

        internal override void Goto(float t)
        {
            if (target == null)
                return;
            if (apply == null)
                apply = startup();
            apply(duration > 0f ? DOTween.Evaluate(ease, Math.Min(1f, t / duration)) : 1f);
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Entry> entries = new List<Entry>();
        float lastAppendTime;

        internal Sequence() : base(Ease.Linear) { }

        internal override bool TargetGone
        {
            get
            {
                foreach (var e in entries)
                    if (e.tween != null && e.tween.active && e.tween.TargetGone)
                        return true;
                return false;
            }
        }

        internal void Add(Tween t, bool join)
        {
            DOTween.Unregister(t);
            float start = join ? lastAppendTime : duration;
            if (!join)
                lastAppendTime = start;
            entries.Add(new Entry { time = start, tween = t });
            duration = Math.Max(duration, start + t.duration);
        }

        internal void AddInterval(float interval)
        {
            duration += interval;
        }

        internal void AddCallback(TweenCallback cb)
        {
            entries.Add(new Entry { time = duration, callback = cb });
        }

        internal override void Goto(float t)
        {
            if (duration > 0f && ease != Ease.Linear)
                t = duration * DOTween.Evaluate(ease, Math.Min(1f, t / duration));
            foreach (var e in entries.ToArray())
            {
                if (e.done || t < e.time)
                    continue;
                if (e.callback != null)
                {
                    e.done = true;
                    e.callback();
                    continue;
                }
                if (!e.tween.active)
                {
                    e.done = true;
                    continue;
                }
                float local = Math.Min(t - e.time, e.tween.duration);
                e.tween.elapsed = local;
                e.tween.Goto(local);
                if (local >= e.tween.duration)
                {
                    e.done = true;
                    e.tween.active = false;
                    if (e.tween.onComplete != null)
                        e.tween.onComplete();
                }
            }
        }
    }
}
