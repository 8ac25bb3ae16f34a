// Stand-in for Android.Widget layouts (Mono.Android): LinearLayout, RelativeLayout, FrameLayout, ProgressBar.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
        }
    }

    public enum LayoutRules
    {
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            readonly System.Collections.Generic.List<LayoutRules> rules = new System.Collections.Generic.List<LayoutRules>();

            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            /// <summary>
            /// Rules are only collected in a private list that nothing reads, so no child is
            /// centred by them, unlike on Android, where layout applies them.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
                rules.Add(verb);
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        /// <summary>
        /// defStyleAttr is ignored here, while on Android it picks the style the bar takes its
        /// defaults from.
        /// </summary>
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Android.Graphics.Color.Transparent);
    }
}
