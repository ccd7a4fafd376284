// DOTween replacement: tweens and sequences driven by the engine stand-in's simulated clock (autoplay, delays, loops, eases, ids, kill, pause and safe mode).
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases are defined here, while DOTween's Ease enum holds many more (InQuad,
    /// OutElastic, InOutBounce and others), so code that names any of those does not compile
    /// against this stub.
    /// </summary>
    public enum Ease { Unset, Linear, OutSine, InBack, OutBack }
    /// <summary>
    /// DOTween's RotateMode also has FastBeyond360 and WorldAxisAdd, which this stub leaves out.
    /// </summary>
    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween
    {
        internal object target, id;
        internal float duration, delay;
        internal int loops = 1;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;
        internal bool isPlaying = true, isComplete, isKilled, inSequence, started;
        internal float elapsed;

        /// <summary>Delay plus every loop; infinite for endless loops.</summary>
        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + Duration * loops; } }
        internal virtual float Duration { get { return duration; } }

        internal bool TargetDead
        {
            get { UnityEngine.Object o = target as UnityEngine.Object; return (object)o != null && !o; }
        }

        /// <summary>Moves the tween to a position on its timeline (delay included).</summary>
        internal abstract void Goto(float position);

        internal void Advance(float dt)
        {
            started = true;
            elapsed += dt;
            if (TargetDead) { TweenManager.Kill(this, false); return; }
            bool done = loops >= 0 && elapsed >= FullDuration - 1e-5f;
            Goto(done ? FullDuration : elapsed);
            if (done && !isKilled) Finish();
        }

        internal void Finish()
        {
            if (isComplete) return;
            isComplete = true;
            TweenManager.Remove(this);
            if (onComplete != null)
            {
                try { onComplete(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Action m_startup;
        readonly Action<float> m_apply;
        bool m_startupDone;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            m_startup = startup;
            m_apply = apply;
            TweenManager.Add(this);
        }

        /// <summary>As in DOTween's safe mode, a failing target, getter or setter kills the tween with a warning.</summary>
        internal override void Goto(float position)
        {
            if (position < delay || isKilled) return;
            float local = position - delay;
            float t = 1;
            if (duration > 0)
            {
                int loop = (int)(local / duration);
                float frac = local - loop * duration;
                if (loops >= 0 && loop >= loops) { loop = loops - 1; frac = duration; }
                t = frac / duration;
            }
            if (TargetDead) return;
            try
            {
                if (!m_startupDone) { m_startupDone = true; m_startup(); }
                m_apply(EaseManager.Evaluate(ease, t));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's target, getter or setter failed, so the tween was killed (" + e.Message + ")");
                TweenManager.Kill(this, false);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        class Item { public float start; public Tween tween; public TweenCallback callback; public bool done; }

        readonly List<Item> m_items = new List<Item>();
        float m_end, m_lastStart, m_lastPos = -1;
        int m_loop;

        internal Sequence() { TweenManager.Add(this); }

        internal override float Duration { get { return m_end; } }

        bool Locked(string what)
        {
            if (!started) return false;
            UnityEngine.Debug.LogWarning("DOTween: " + what + " ignored, the Sequence has already started");
            return true;
        }

        static float Span(Tween t) { return t.loops < 0 ? t.delay + t.Duration : t.FullDuration; }

        internal Sequence Insert(float at, Tween t)
        {
            if (Locked("Insert")) return this;
            TweenManager.Remove(t);
            t.inSequence = true;
            if (t.loops < 0) t.loops = 1;
            m_items.Add(new Item { start = at, tween = t });
            m_lastStart = at;
            m_end = Math.Max(m_end, at + Span(t));
            return this;
        }
        internal Sequence Append(Tween t) { return Insert(m_end, t); }
        internal Sequence Join(Tween t) { return Insert(m_lastStart, t); }
        internal Sequence AppendInterval(float interval)
        {
            if (!Locked("AppendInterval")) m_end += interval;
            return this;
        }
        internal Sequence PrependInterval(float interval)
        {
            if (Locked("PrependInterval")) return this;
            foreach (Item i in m_items) i.start += interval;
            m_end += interval;
            m_lastStart += interval;
            return this;
        }
        internal Sequence InsertCallback(float at, TweenCallback cb)
        {
            if (Locked("AppendCallback")) return this;
            m_items.Add(new Item { start = at, callback = cb });
            m_end = Math.Max(m_end, at);
            return this;
        }

        internal override void Goto(float position)
        {
            if (position < delay) return;
            float local = position - delay;
            int loop = m_end > 0 ? (int)(local / m_end) : 0;
            if (loops >= 0 && loop >= loops) loop = loops - 1;
            while (m_loop < loop)
            {
                RunTo(m_end);
                Rewind();
                m_loop++;
            }
            float p = local - loop * m_end;
            RunTo(Math.Min(p, m_end));
        }

        void Rewind()
        {
            m_lastPos = -1;
            for (int i = m_items.Count - 1; i >= 0; i--)
            {
                m_items[i].done = false;
                if (m_items[i].tween != null && m_items[i].tween.started) m_items[i].tween.Goto(0);
            }
        }

        void RunTo(float p)
        {
            foreach (Item i in m_items.OrderBy(x => x.start).ToArray())
            {
                if (isKilled) return;
                if (i.callback != null)
                {
                    if (m_lastPos < i.start && i.start <= p)
                    {
                        try { i.callback(); }
                        catch (Exception e) { UnityEngine.Debug.LogException(e); }
                    }
                    continue;
                }
                if (i.done || p < i.start) continue;
                Tween t = i.tween;
                float span = Span(t);
                t.started = true;
                t.Goto(Math.Min(p - i.start, span));
                if (t.isKilled) continue;
                if (p - i.start >= span - 1e-5f)
                {
                    i.done = true;
                    if (t.onComplete != null)
                    {
                        try { t.onComplete(); }
                        catch (Exception e) { UnityEngine.Debug.LogException(e); }
                    }
                }
            }
            m_lastPos = p;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() { return new Sequence(); }

        /// <summary>Kills the tweens whose id or target is the given object; with complete they jump to their end first.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            Tween[] found = TweenManager.Find(targetOrId);
            foreach (Tween t in found) TweenManager.Kill(t, complete);
            return found.Length;
        }

        public static int Pause(object targetOrId)
        {
            Tween[] found = TweenManager.Find(targetOrId);
            foreach (Tween t in found) t.isPlaying = false;
            return found.Length;
        }
    }

    /// <summary>Completion of a tween as a coroutine yield.</summary>
    internal sealed class TweenYield : YieldInstruction
    {
        readonly Tween m_tween;
        internal TweenYield(Tween t) { m_tween = t; }
        internal override bool keepWaiting { get { return !m_tween.isComplete && !m_tween.isKilled; } }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// DOTween also has SetEase overloads that take an overshoot or an amplitude and period, or
        /// a custom curve. This stub has only the plain form, so the back eases always use the
        /// fixed overshoot in EaseManager.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>
        /// This stub takes no LoopType, so each loop restarts from the beginning. DOTween's
        /// SetLoops can also take Yoyo or Incremental.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { return s.Append(t); }
        public static Sequence Join(this Sequence s, Tween t) { return s.Join(t); }
        public static Sequence AppendInterval(this Sequence s, float interval) { return s.AppendInterval(interval); }
        public static Sequence PrependInterval(this Sequence s, float interval) { return s.PrependInterval(interval); }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return s.InsertCallback(s.Duration, callback); }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { return s.InsertCallback(atPosition, callback); }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.isPlaying = true; return t; }
        public static YieldInstruction WaitForCompletion(this Tween t) { return new TweenYield(t); }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Keeps the running tweens and advances them once per engine frame.</summary>
    public static class TweenManager
    {
        static readonly List<Tween> s_active = new List<Tween>();

        static TweenManager()
        {
            Runtime.s_tweenTick += Update;
            Runtime.s_reset += () => s_active.Clear();
        }

        internal static void Add(Tween t) { s_active.Add(t); }
        internal static void Remove(Tween t) { s_active.Remove(t); }

        internal static Tween[] Find(object targetOrId)
        {
            return s_active.Where(t => !t.isKilled && (targetOrId == null || Equals(t.id, targetOrId) || Equals(t.target, targetOrId))).ToArray();
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (t.isKilled) return;
            if (complete && !t.isComplete && t.loops >= 0)
            {
                t.Goto(t.FullDuration);
                if (!t.isKilled) t.Finish();
            }
            t.isKilled = true;
            Remove(t);
        }

        static void Update(float dt)
        {
            foreach (Tween t in s_active.ToArray())
                if (!t.isKilled && t.isPlaying && !t.inSequence) t.Advance(dt);
        }
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float Overshoot = 1.70158f;

        /// <summary>The eased value of t in 0..1; an unset ease is DOTween's default, OutQuad.</summary>
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InBack: return t * t * ((Overshoot + 1) * t - Overshoot);
                case Ease.OutBack: { float u = t - 1; return u * u * ((Overshoot + 1) * u + Overshoot) + 1; }
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }
}
