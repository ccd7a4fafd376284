// DOTween replacement: the shortcut tweens the game calls on transforms, sprite renderers, UI images and canvas groups.
using System;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Vector(Transform t, float d, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end, VectorOptions options)
        {
            Vector3 s = Vector3.zero, e = Vector3.zero;
            return new Tweener(t, d, () => { s = get(); e = end(s); }, k => set(options.Apply(Vector3.LerpUnclamped(s, e, k))));
        }

        /// <summary>Tweens one axis (0 x, 1 y); the other axes keep whatever value they have meanwhile.</summary>
        static Tweener Axis(Transform t, float d, Func<Vector3> get, Action<Vector3> set, int axis, float endValue, bool snapping = false)
        {
            float s = 0;
            return new Tweener(t, d, () => s = get()[axis], k =>
            {
                Vector3 v = get();
                v[axis] = s + (endValue - s) * k;
                set(new VectorOptions { snapping = snapping }.Apply(v));
            });
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(t, duration, () => t.position, v => t.position = v, s => endValue, new VectorOptions { snapping = snapping });
        }
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Axis(t, duration, () => t.position, v => t.position = v, 0, endValue, snapping);
        }
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(t, duration, () => t.localPosition, v => t.localPosition = v, s => endValue, new VectorOptions { snapping = snapping });
        }
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Axis(t, duration, () => t.localPosition, v => t.localPosition = v, 0, endValue, snapping);
        }
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Axis(t, duration, () => t.localPosition, v => t.localPosition = v, 1, endValue, snapping);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Vector(t, duration, () => t.localScale, v => t.localScale = v, s => endValue, new VectorOptions());
        }
        public static Tweener DOScale(this Transform t, float endValue, float duration) { return t.DOScale(Vector3.one * endValue, duration); }
        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
        {
            return Axis(t, duration, () => t.localScale, v => t.localScale = v, 0, endValue);
        }
        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return Axis(t, duration, () => t.localScale, v => t.localScale = v, 1, endValue);
        }

        /// <summary>Fast takes the shortest way to each angle; LocalAxisAdd turns by the given angles, whole turns included.</summary>
        static Tweener Rotate(Transform t, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Quaternion s = Quaternion.identity;
            Vector3 se = Vector3.zero, delta = Vector3.zero;
            Action<Quaternion> set = q => { if (local) t.localRotation = q; else t.rotation = q; };
            return new Tweener(t, duration, () =>
            {
                s = local ? t.localRotation : t.rotation;
                se = s.eulerAngles;
                delta = endValue - se;
                if (mode == RotateMode.Fast)
                    for (int i = 0; i < 3; i++) delta[i] = Mathf.Repeat(delta[i] + 180, 360) - 180;
            }, k =>
            {
                if (mode == RotateMode.LocalAxisAdd) set(s * Quaternion.Euler(endValue * k));
                else set(Quaternion.Euler(se + delta * k));
            });
        }
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(t, endValue, duration, mode, false); }
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(t, endValue, duration, mode, true); }
        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration)
        {
            Quaternion s = Quaternion.identity;
            return new Tweener(t, duration, () => s = t.localRotation, k => t.localRotation = Quaternion.SlerpUnclamped(s, endValue, k));
        }

        static Sequence Jump(Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool local)
        {
            Vector3 s = Vector3.zero;
            Tweener jump = new Tweener(t, duration, () => s = local ? t.localPosition : t.position, k =>
            {
                Vector3 p = JumpPlugin.Evaluate(s, endValue, jumpPower, numJumps, k);
                if (local) t.localPosition = p; else t.position = p;
            }).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump).SetTarget(t);
        }
        /// <summary>
        /// The snapping argument is ignored here, so the jump is never rounded to whole units.
        /// DOTween's DOJump rounds its values when snapping is true.
        /// </summary>
        public static Sequence DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(t, endValue, jumpPower, numJumps, duration, false);
        }
        public static Sequence DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(t, endValue, jumpPower, numJumps, duration, true);
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            ShakePlugin shake = null;
            Vector3 s = Vector3.zero;
            return new Tweener(t, duration, () => { s = t.position; shake = new ShakePlugin(duration, strength, vibrato, randomness, fadeOut); },
                k => t.position = new VectorOptions { snapping = snapping }.Apply(s + shake.Offset(k))).SetEase(Ease.Linear);
        }

        /// <summary>Pauses every tween of this target; returns how many.</summary>
        public static int DOPause(this Component target) { return DOTween.Pause(target); }

        static Tweener Fade(object target, float duration, Func<float> get, Action<float> set, float endValue)
        {
            float s = 0;
            return new Tweener(target, duration, () => s = get(), k => set(s + (endValue - s) * k));
        }
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return Fade(r, duration, () => r.color.a, a => { Color c = r.color; c.a = a; r.color = c; }, endValue);
        }
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return Fade(g, duration, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, endValue);
        }
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
        {
            return Fade(g, duration, () => g.alpha, a => g.alpha = a, endValue);
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
        public bool snapping;
        /// <summary>With snapping every component is rounded to a whole number.</summary>
        public Vector3 Apply(Vector3 v)
        {
            return snapping ? new Vector3(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)) : v;
        }
    }
}

namespace DG.Tweening.Plugins
{
    public static class JumpPlugin
    {
        /// <summary>Moves straight from start to end while bouncing numJumps times, each arc jumpPower high.</summary>
        public static Vector3 Evaluate(Vector3 start, Vector3 end, float jumpPower, int numJumps, float t)
        {
            Vector3 p = Vector3.LerpUnclamped(start, end, t);
            // Each bounce here is a sine arc added over the straight path, and the whole jump runs
            // with linear ease. DOTween instead builds the bounces from quad-eased up and down
            // tweens, so the speed near the top and bottom of each arc differs from the library.
            p.y += jumpPower * Math.Abs((float)Math.Sin(Math.PI * Math.Max(1, numJumps) * t));
            return p;
        }
    }

    /// <summary>Random offsets, vibrato per second, fading to zero; the object ends where it started.</summary>
    public sealed class ShakePlugin
    {
        readonly Vector3[] m_points;
        readonly bool m_fadeOut;

        public ShakePlugin(float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)(duration * vibrato) + 1);
            m_points = new Vector3[n + 1];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < n; i++)
            {
                angle += 180 + UnityEngine.Random.Range(-randomness, randomness);
                m_points[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0) * strength;
            }
            m_fadeOut = fadeOut;
        }

        public Vector3 Offset(float t)
        {
            float f = Mathf.Clamp01(t) * (m_points.Length - 1);
            int i = Math.Min((int)f, m_points.Length - 2);
            Vector3 v = Vector3.LerpUnclamped(m_points[i], m_points[i + 1], f - i);
            return m_fadeOut ? v * (1 - t) : v;
        }
    }
}
