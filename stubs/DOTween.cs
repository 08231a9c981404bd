// Replacement for the DOTween asset: the shortcuts the scripts call, tweening linearly in scaled time
// from the value at the tween's start, stepped by the Unity stand-in's frame loop.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear }

    public class Tweener
    {
        /// <summary>
        /// The ease is ignored, so every tween here runs linearly, whereas DOTween's SetEase
        /// changes the easing curve and its default ease is not linear.
        /// </summary>
        public Tweener SetEase(Ease ease) => this;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform t, Vector3 end, float duration) =>
            To(t.localScale, end, v => t.localScale = v, duration);

        public static Tweener DOScaleX(this Transform t, float end, float duration) =>
            To(t.localScale.x, end, x => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z), duration);

        public static Tweener DOScaleY(this Transform t, float end, float duration) =>
            To(t.localScale.y, end, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), duration);

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration) =>
            To(t.localPosition, end, v => t.localPosition = v, duration);

        public static Tweener DOFade(this CanvasGroup group, float end, float duration) =>
            To(group.alpha, end, a => group.alpha = a, duration);

        public static Tweener DOFade(this Graphic graphic, float end, float duration) =>
            To(graphic.color.a, end, a => graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, a), duration);

        static Tweener To(Vector3 start, Vector3 end, Action<Vector3> set, float duration) =>
            Run(k => set(new Vector3(start.x + (end.x - start.x) * k, start.y + (end.y - start.y) * k, start.z + (end.z - start.z) * k)), duration);

        static Tweener To(float start, float end, Action<float> set, float duration) =>
            Run(k => set(start + (end - start) * k), duration);

        static Tweener Run(Action<float> apply, float duration)
        {
            float elapsed = 0;
            Host.tweens.Add(() =>
            {
                elapsed += Time.deltaTime;
                float k = duration > 0 ? Math.Min(1, elapsed / duration) : 1;
                apply(k);
                return k < 1;
            });
            return new Tweener();
        }
    }
}
