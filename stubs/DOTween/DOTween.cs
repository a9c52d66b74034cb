// Stand-in for DOTween (DG.Tweening): tweens, sequences and the shortcut/settings extensions, advanced by UnityEngine.EngineHost.tweenStep.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only Linear, InSine and OutQuad exist in this stub, while DOTween's Ease has many more
    /// easings.
    /// </summary>
    public enum Ease { Linear, InSine, OutQuad }

    public enum PathMode { Full3D }

    /// <summary>
    /// Only Linear exists in this stub, while DOTween also has curved path types such as CatmullRom
    /// and CubicBezier.
    /// </summary>
    public enum PathType { Linear }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();

        static DOTween() => EngineHost.tweenStep.Add(Step);

        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills the running tweens whose id or target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in running.ToArray())
                if (t.active && (Equals(t.id, targetOrId) || (t.Target != null && ReferenceEquals(t.Target, targetOrId)))) { t.DoKill(complete); n++; }
            return n;
        }

        /// <summary>
        /// This stub ignores destroy and only stops and drops the running tweens, while DOTween
        /// with destroy true also destroys its own manager object and resets its initialization and
        /// settings.
        /// </summary>
        public static void Clear(bool destroy = false)
        {
            foreach (var t in running) t.active = false;
            running.Clear();
        }

        internal static void Register(Tween t) => running.Add(t);
        internal static void Unregister(Tween t) => running.Remove(t);

        static void Step(float dt)
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active) continue;
                try
                {
                    if (t.TargetGone) t.DoKill(false);
                    else if (t.Advance(dt)) t.Finish();
                }
                catch (Exception e)
                {
                    running.Remove(t);
                    t.active = false;
                    Debug.LogException(e);
                }
            }
        }

        internal static float Evaluate(Ease ease, float p) =>
            ease == Ease.InSine ? 1f - MathF.Cos(p * MathF.PI / 2) : ease == Ease.OutQuad ? 1f - (1f - p) * (1f - p) : p;
    }

    public abstract class Tween
    {
        internal object id;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal float duration, elapsed;
        internal bool active = true;

        protected Tween(Ease defaultEase)
        {
            ease = defaultEase;
            DOTween.Register(this);
        }

        internal virtual object Target => null;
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
            onComplete?.Invoke();
        }

        internal void DoKill(bool complete)
        {
            if (!active) return;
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

        internal override object Target => target;
        internal override bool TargetGone => target == null;

        internal override void Goto(float t)
        {
            if (target == null) return;
            apply ??= startup();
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

        internal override bool TargetGone => entries.Exists(e => e.tween != null && e.tween.active && e.tween.TargetGone);

        internal void Add(Tween t, bool join)
        {
            DOTween.Unregister(t);
            if (!join) lastAppendTime = duration;
            entries.Add(new Entry { time = lastAppendTime, tween = t });
            duration = Math.Max(duration, lastAppendTime + t.duration);
        }

        internal void AddCallback(TweenCallback cb) => entries.Add(new Entry { time = duration, callback = cb });

        internal override void Goto(float t)
        {
            if (duration > 0f && ease != Ease.Linear) t = duration * DOTween.Evaluate(ease, Math.Min(1f, t / duration));
            foreach (var e in entries.ToArray())
            {
                if (e.done || t < e.time) continue;
                if (e.callback != null || !e.tween.active)
                {
                    e.done = true;
                    e.callback?.Invoke();
                    continue;
                }
                float local = Math.Min(t - e.time, e.tween.duration);
                e.tween.elapsed = local;
                e.tween.Goto(local);
                if (local >= e.tween.duration)
                {
                    e.done = true;
                    e.tween.active = false;
                    e.tween.onComplete?.Invoke();
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float p) => a + (b - a) * p;

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener(target, duration, () => { var from = target.localScale; return p => target.localScale = Lerp(from, endValue, p); });

        public static Tweener DOScale(this Transform target, float endValue, float duration) => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener(target, duration, () => { var from = target.position; return p => target.position = Lerp(from, endValue, p); });

        /// <summary>Moves through the waypoints (from the current position) at constant speed along straight segments.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            return new ValueTweener(target, duration, () =>
            {
                var pts = new Vector3[path.Length + 1];
                pts[0] = target.position;
                Array.Copy(path, 0, pts, 1, path.Length);
                var lens = new float[pts.Length];
                for (int i = 1; i < pts.Length; i++) lens[i] = lens[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
                return p =>
                {
                    float d = p * lens[pts.Length - 1];
                    int i = 1;
                    while (i < pts.Length - 1 && lens[i] < d) i++;
                    float seg = lens[i] - lens[i - 1];
                    target.position = seg > 0f ? Lerp(pts[i - 1], pts[i], (d - lens[i - 1]) / seg) : pts[i];
                };
            });
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            new ValueTweener(target, duration, () =>
            {
                Color a = target.color, b = endValue;
                return p => target.color = new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
            });
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to the end, firing what is left and OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) { s.Add(t, false); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Add(t, true); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(callback); return s; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, object objectId) where T : Tween { t.id = objectId; return t; }
    }
}
