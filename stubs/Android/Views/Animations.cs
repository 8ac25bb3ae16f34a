// Stand-in for Android.Views.Animations and Android.Animation (Mono.Android). No time passes off-device:
// an animation starts and ends at once, and a ValueAnimator ends at its end value.
using System;

namespace Android.Animation
{
    public interface ITimeInterpolator
    {
    }

    public class ValueAnimator : Java.Lang.Object
    {
        int[] values;

        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfInt(params int[] values)
        {
            return new ValueAnimator { values = values, AnimatedValue = Java.Lang.Integer.ValueOf(values[0]) };
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public ValueAnimator SetDuration(long duration)
        {
            return this;
        }

        public void SetInterpolator(ITimeInterpolator value)
        {
        }

        /// <summary>
        /// This stub jumps straight to the last value and raises Update once, ignoring the duration
        /// and interpolator, while Android raises Update on each frame as the value moves.
        /// </summary>
        public void Start()
        {
            AnimatedValue = Java.Lang.Integer.ValueOf(values[values.Length - 1]);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator
    {
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public class OvershootInterpolator : Java.Lang.Object, IInterpolator
    {
        public OvershootInterpolator(float tension)
        {
        }
    }

    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        public long StartOffset { get; set; }

        public IInterpolator Interpolator { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }

    public class AnimationSet : Animation
    {
    }
}
