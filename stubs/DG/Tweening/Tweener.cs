// Stand-in for the DOTween tween library: a tween eases a value from its start (read when the delay ends) to its end over the scaled frame time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, InSine, OutSine, InBack, OutBack, OutElastic }

    public enum RotateMode { LocalAxisAdd }

    public enum PathType { CatmullRom }

    public enum PathMode { Full3D }

    /// <summary>
    /// Unlike DOTween, where Tweener is abstract and tweens come from shortcut methods such as
    /// DOMove or DOTween.To, this one is built directly with a setup callback that runs once the
    /// delay ends.
    /// </summary>
    public class Tweener
    {
        static readonly List<Tweener> all = new List<Tweener>();
        static int ticks;

        static Tweener()
        {
            EngineLoop.LateTick += Tick;
            EngineLoop.Resetting += () => all.Clear();
        }

        internal readonly UnityEngine.Object target;
        readonly float duration;
        readonly Func<Action<float>> setup;
        readonly int born = ticks;
        Action<float> apply;
        Ease ease;
        float amp = 1.70158f, delay, elapsed;
        Action onComplete;
        bool dead;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> setup, Ease ease = Ease.OutQuad)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            this.ease = ease;
            all.Add(this);
        }

        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }

        public Tweener SetEase(Ease ease, float overshootOrAmplitude) { this.ease = ease; amp = overshootOrAmplitude; return this; }

        public Tweener SetDelay(float delay) { this.delay = delay; return this; }

        public Tweener OnComplete(Action action) { onComplete = action; return this; }

        static void Tick(float dt)
        {
            foreach (Tweener t in all.ToArray())
                if (t.born < ticks && !t.dead) t.Step(dt);
            ticks++;
        }

        void Step(float dt)
        {
            if (target == null) { Kill(); return; }
            elapsed += dt;
            if (elapsed < delay) return;
            if (apply == null) apply = setup();
            float p = duration <= 0 ? 1 : (elapsed - delay) / duration;
            if (p < 1) apply(Eval(p));
            else Finish();
        }

        void Kill() { dead = true; all.Remove(this); }

        void Finish()
        {
            Kill();
            if (apply == null) apply = setup();
            apply(1);
            if (onComplete != null) onComplete();
        }

        internal static void KillTarget(UnityEngine.Object target, bool complete)
        {
            foreach (Tweener t in all.ToArray())
                if (ReferenceEquals(t.target, target) && !t.dead)
                {
                    if (complete) t.Finish(); else t.Kill();
                }
        }

        float Eval(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InBack: return t * t * ((amp + 1) * t - amp);
                case Ease.OutBack: t -= 1; return t * t * ((amp + 1) * t + amp) + 1;
                case Ease.OutElastic:
                    float a = Math.Max(1, amp), period = 0.3f, s = period / (2 * MathF.PI) * MathF.Asin(1 / a);
                    return a * MathF.Pow(2, -10 * t) * MathF.Sin((t - s) * 2 * MathF.PI / period) + 1;
                default: return t * (2 - t);
            }
        }
    }
}
