// Stand-in for DOTween (DG.Tweening): a small tween engine. A tween moves its target each frame by
// Time.deltaTime from the value the target has when it starts to the end value. One updater
// object, kept across scene loads, runs every tween.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, OutCubic, OutBounce }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStart, onComplete;
        internal bool started, finished;

        internal abstract void Step();

        internal void Finish()
        {
            finished = true;
            onComplete?.Invoke();
        }

        /// <summary>Stops where it is; whatever waits for it goes on.</summary>
        public void Kill(bool complete = false)
        {
            if (finished) return;
            finished = true;
            if (complete) onComplete?.Invoke();
        }

        public CustomYieldInstruction WaitForCompletion() => new WaitForTween(this);

        class WaitForTween : CustomYieldInstruction
        {
            readonly Tween tween;
            public WaitForTween(Tween tween) => this.tween = tween;
            public override bool keepWaiting => !tween.finished;
        }
    }

    public class Tweener : Tween
    {
        readonly Transform target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 end;
        readonly float duration;
        Vector3 start;
        float elapsed;

        internal Tweener(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            (this.target, this.getter, this.setter, this.end, this.duration) = (target, getter, setter, end, duration);
            TweenUpdater.Add(this);
        }

        internal override void Step()
        {
            if (!target)
            {
                Kill();
                return;
            }
            if (!started)
            {
                started = true;
                start = getter();
                onStart?.Invoke();
            }
            elapsed += Time.deltaTime;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            setter(Vector3.LerpUnclamped(start, end, Evaluate(ease, t)));
            if (t >= 1) Finish();
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                default:
                    const float n = 7.5625f, d = 2.75f;
                    if (t < 1 / d) return n * t * t;
                    if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
                    if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
                    return n * (t -= 2.625f / d) * t + 0.984375f;
            }
        }
    }

    /// <summary>Completes when every tween joined to it has finished.</summary>
    public class Sequence : Tween
    {
        readonly List<Tween> joined = new List<Tween>();

        internal Sequence() => TweenUpdater.Add(this);

        /// <summary>
        /// In DOTween, a joined tween belongs to its sequence and is killed with it; here the tween
        /// keeps running on its own, and killing the sequence leaves it going, because Kill never
        /// touches the joined list.
        /// </summary>
        public Sequence Join(Tween tween)
        {
            joined.Add(tween);
            return this;
        }

        internal override void Step()
        {
            if (!started)
            {
                started = true;
                onStart?.Invoke();
            }
            if (joined.All(t => t.finished)) Finish();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    class TweenUpdater : MonoBehaviour
    {
        static TweenUpdater instance;
        readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            if (!instance)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TweenUpdater>();
            }
            instance.tweens.Add(tween);
        }

        void Update()
        {
            foreach (var tween in tweens.ToList())
                if (!tween.finished) tween.Step();
            tweens.RemoveAll(t => t.finished);
        }
    }

    public static class TweenExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T OnStart<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onStart = action;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static Tweener DOMove(this Transform target, Vector3 end, float duration) =>
            new Tweener(target, () => target.position, v => target.position = v, end, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 end, float duration) =>
            new Tweener(target, () => target.localPosition, v => target.localPosition = v, end, duration);

        public static Tweener DORotate(this Transform target, Vector3 end, float duration) =>
            new Tweener(target, () => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v.x, v.y, v.z), end, duration);

        public static Tweener DOScaleX(this Transform target, float end, float duration) =>
            new Tweener(target, () => target.localScale, v => target.localScale.x = v.x, new Vector3(end, 0, 0), duration);

        public static Tweener DOScaleY(this Transform target, float end, float duration) =>
            new Tweener(target, () => target.localScale, v => target.localScale.y = v.y, new Vector3(0, end, 0), duration);
    }
}
