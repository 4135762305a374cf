// Stand-in for DOTween's shortcut extension methods on engine objects (the ones the game calls).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float L(float a, float b, float e) { return a + (b - a) * e; }

        static Vector3 L(Vector3 a, Vector3 b, float e) { return new Vector3(L(a.x, b.x, e), L(a.y, b.y, e), L(a.z, b.z, e)); }

        static Vector2 L(Vector2 a, Vector2 b, float e) { return new Vector2(L(a.x, b.x, e), L(a.y, b.y, e)); }

        static Color L(Color a, Color b, float e) { return new Color(L(a.r, b.r, e), L(a.g, b.g, e), L(a.b, b.b, e), L(a.a, b.a, e)); }

        static Vector3 Add(Vector3 a, Vector3 d, bool snap)
        {
            Vector3 v = new Vector3(a.x + d.x, a.y + d.y, a.z + d.z);
            return snap ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
        }

        static float CatmullRom(float p0, float p1, float p2, float p3, float u)
        {
            return 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * u * u + (3 * p1 - p0 - 3 * p2 + p3) * u * u * u);
        }

        public static void DOKill(this UnityEngine.Object target, bool complete = false) { Tweener.KillTarget(target, complete); }

        public static Tweener DOMove(this Transform t, Vector3 end, float duration)
        {
            return new Tweener(t, duration, () => { Vector3 a = t.position; return e => t.position = L(a, end, e); });
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration)
        {
            return new Tweener(t, duration, () => { Vector3 a = t.localPosition; return e => t.localPosition = L(a, end, e); });
        }

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
        {
            return new Tweener(t, duration, () =>
            {
                float a = t.localPosition.y;
                return e => { Vector3 p = t.localPosition; p.y = L(a, end, e); t.localPosition = p; };
            });
        }

        public static Tweener DOScale(this Transform t, float end, float duration)
        {
            return new Tweener(t, duration, () => { Vector3 a = t.localScale; return e => t.localScale = L(a, new Vector3(end, end, end), e); });
        }

        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode)
        {
            // Rotates by end from the start rotation and ignores mode, unlike DOTween, which turns
            // to end as an absolute rotation unless made relative.
            return new Tweener(t, duration, () => { Quaternion a = t.rotation; return e => t.rotation = a * Quaternion.Euler(end.x * e, end.y * e, end.z * e); });
        }

        /// <summary>
        /// Ignores pathType and pathMode and always follows a Catmull-Rom curve through the points,
        /// giving each segment equal time, unlike DOTween's Linear type, which moves in straight
        /// lines.
        /// </summary>
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode)
        {
            return new Tweener(t, duration, () =>
            {
                Vector3[] p = new Vector3[path.Length + 1];
                p[0] = t.localPosition;
                Array.Copy(path, 0, p, 1, path.Length);
                int n = p.Length - 1;
                return e =>
                {
                    float f = Math.Clamp(e, 0, 1) * n;
                    int i = Math.Min((int)f, n - 1);
                    float u = f - i;
                    Vector3 p0 = p[Math.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Math.Min(i + 2, n)];
                    t.localPosition = new Vector3(CatmullRom(p0.x, p1.x, p2.x, p3.x, u), CatmullRom(p0.y, p1.y, p2.y, p3.y, u), CatmullRom(p0.z, p1.z, p2.z, p3.z, u));
                };
            });
        }

        // Swings toward punch and back, each swing smaller, ending exactly at the start.
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity = 1f)
        {
            return new Tweener(t, duration, () =>
            {
                Vector3 a = t.localPosition;
                return e =>
                {
                    float s = e >= 1 ? 0 : MathF.Sin(e * MathF.PI * (vibrato + 1)) * (1 - e);
                    if (s < 0) s *= elasticity;
                    t.localPosition = Add(a, new Vector3(punch.x * s, punch.y * s, punch.z * s), false);
                };
            }, Ease.Linear);
        }

        // Deterministic shake in x/y: each swing turns by 180 + randomness degrees; fades out if asked; ends at the start.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            return new Tweener(t, duration, () =>
            {
                Vector3 a = t.localPosition;
                int n = Math.Max(1, (int)(vibrato * duration));
                return e =>
                {
                    float f = e * n, angle = (int)f * (180 + randomness) * MathF.PI / 180;
                    float s = e >= 1 ? 0 : strength * MathF.Abs(MathF.Sin(f * MathF.PI)) * (fadeOut ? 1 - e : 1);
                    t.localPosition = Add(a, new Vector3(MathF.Cos(angle) * s, MathF.Sin(angle) * s, 0), snapping);
                };
            }, Ease.Linear);
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration, bool snapping)
        {
            return new Tweener(t, duration, () =>
            {
                Vector2 a = t.anchoredPosition;
                return e =>
                {
                    Vector2 v = L(a, end, e);
                    t.anchoredPosition = snapping ? new Vector2(MathF.Round(v.x), MathF.Round(v.y)) : v;
                };
            });
        }

        public static Tweener DOColor(this Graphic g, Color end, float duration)
        {
            return new Tweener(g, duration, () => { Color a = g.color; return e => g.color = L(a, end, e); });
        }

        public static Tweener DOColor(this SpriteRenderer r, Color end, float duration)
        {
            return new Tweener(r, duration, () => { Color a = r.color; return e => r.color = L(a, end, e); });
        }

        public static Tweener DOFillAmount(this Image i, float end, float duration)
        {
            return new Tweener(i, duration, () => { float a = i.fillAmount; return e => i.fillAmount = L(a, end, e); });
        }

        public static Tweener DOFloat(this Material m, float end, string property, float duration)
        {
            return new Tweener(m, duration, () => { float a = m.GetFloat(property); return e => m.SetFloat(property, L(a, end, e)); });
        }

        public static Tweener DOOffset(this Material m, Vector2 end, string property, float duration)
        {
            return new Tweener(m, duration, () => { Vector2 a = m.GetTextureOffset(property); return e => m.SetTextureOffset(property, L(a, end, e)); });
        }
    }
}
