using System;
using Android.Support.V4.View;
using Android.Views;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Pages stay in place and cross-fade instead of sliding: the page is shifted back by its own
    /// offset and its opacity falls to zero one page away.
    /// </summary>
    public class FadePagerTransformer : Java.Lang.Object, ViewPager.IPageTransformer
    {
        public void TransformPage(View page, float position)
        {
            page.TranslationX = page.Width * -position;
            page.Alpha = Math.Max(0f, 1f - Math.Abs(position));
        }
    }
}
