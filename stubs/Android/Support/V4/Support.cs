// Stand-in for Android.Support.V4.Widget.DrawerLayout and Android.Support.V4.Content.ContextCompat (Xamarin.Android.Support).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V4.Widget
{
    /// <summary>The first child is the content; the later children are drawers, on screen only while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        bool open;

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The color is ignored; DrawerLayout paints it over the content while a drawer is open.
        /// </summary>
        public void SetScrimColor(Color color)
        {
        }

        /// <summary>
        /// The gravity is ignored, so every drawer opens; DrawerLayout opens only the drawer at
        /// that edge.
        /// </summary>
        public void OpenDrawer(int gravity)
        {
            open = true;
        }

        public void CloseDrawer(int gravity)
        {
            open = false;
        }

        public void CloseDrawers()
        {
            open = false;
        }

        internal override IEnumerable<global::Android.Views.View> ShownChildren => open ? base.ShownChildren : base.ShownChildren.Take(1);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>Every permission is granted off-device.</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }

        public static Drawable GetDrawable(Context context, int id)
        {
            string name = ResourceTable.For(context).Name("Drawable", id)
                ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return new ResourceDrawable(name);
        }

        /// <summary>The color named by Resource.Color, read from values/colors.xml.</summary>
        public static int GetColor(Context context, int id)
        {
            var table = ResourceTable.For(context);
            string name = table.Name("Color", id);
            string value = name == null ? null : table.Xml("values", "colors")?.Root?.Elements("color").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim();
            if (value == null || !value.StartsWith("#"))
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            string hex = value.Substring(1);
            if (hex.Length == 6)
                hex = "ff" + hex;
            return unchecked((int)uint.Parse(hex, NumberStyles.HexNumber));
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>A drawable resource, known by its name.</summary>
    internal sealed class ResourceDrawable : Drawable
    {
        public ResourceDrawable(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
