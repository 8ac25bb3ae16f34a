/*
 * A ViewPager that ignores touch: both overrides return false, so swipes neither turn pages nor
 * are taken from child views, and pages change only when code sets them.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;


namespace Dorvedor.Droid
{
    public class NonSwipeViewPager : ViewPager
    {
        public NonSwipeViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
        public override bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }
    }
}
