// Stand-in for Android.Views.LayoutInflater and Android.Util.IAttributeSet (Mono.Android): builds views from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using AndroidStandIn;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>Inflates the layout; attached to root, the root is returned, as on Android.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = InflateLayout(resource, root, attachToRoot);
            if (root != null && attachToRoot)
            {
                if (view != null)
                    root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>Returns the layout's root view (null for a merge, whose children go into root).</summary>
        View InflateLayout(int resource, ViewGroup root, bool attachToRoot)
        {
            // This stub builds a bare TextView with the Text1 id, while Android inflates the
            // framework layout, which also sets the text appearance, padding and minimum height.
            if (resource == Android.Resource.Layout.SimpleListItem1)
            {
                var text = new Android.Widget.TextView(Context) { Id = Android.Resource.Id.Text1 };
                return text;
            }
            var table = ResourceTable.For(Context);
            string name = table.Name("Layout", resource) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + " is no layout");
            var doc = table.Xml("layout", name) ?? throw new Android.Content.Res.Resources.NotFoundException("layout/" + name + ".xml is not embedded in " + Host.App?.GetName().Name);
            var element = doc.Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(element, root, table, name);
                return null;
            }
            return CreateTree(element, table, name, root != null);
        }

        View CreateTree(XElement element, ResourceTable table, string layout, bool hasParent)
        {
            if (element.Name.LocalName == "include")
            {
                string included = Attr(element, "layout") ?? "";
                int? resource = table.Value("Layout", included.Substring(included.IndexOf('/') + 1));
                if (resource == null)
                    throw Error(element, layout, "unknown layout " + included);
                var view = InflateLayout(resource.Value, null, false);
                view.LayoutParameters = Params(Attr(element, "layout_width") != null ? element : ResourceRoot(table, included));
                string id = Attr(element, "id");
                if (id != null)
                    view.Id = IdOf(id, table);
                ApplyVisibility(element, view);
                return view;
            }
            var type = Resolve(element.Name.LocalName) ?? throw Error(element, layout, "Error inflating class " + element.Name.LocalName);
            var attrs = new XmlAttributeSet(element);
            View created;
            try
            {
                var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                created = withAttrs != null
                    ? (View)withAttrs.Invoke(new object[] { Context, attrs })
                    : (View)Activator.CreateInstance(type, Context);
            }
            catch (TargetInvocationException e)
            {
                throw Error(element, layout, "Error inflating class " + element.Name.LocalName + ": " + e.InnerException?.Message);
            }
            catch (MissingMethodException)
            {
                throw Error(element, layout, "Error inflating class " + element.Name.LocalName + ": no (Context) constructor");
            }
            // In this stub the layout params carry only width and height, while Android asks the
            // parent ViewGroup to build its own LayoutParams type from the attributes, keeping
            // margins, gravity or weight.
            if (hasParent)
                created.LayoutParameters = Params(element);
            string idValue = Attr(element, "id");
            if (idValue != null)
                created.Id = IdOf(idValue, table);
            ApplyVisibility(element, created);
            string enabled = Attr(element, "enabled");
            if (enabled != null)
                created.Enabled = enabled == "true";
            string image = Attr(element, "src") ?? Attr(element, "background");
            if (image != null && image.StartsWith("@") && !image.StartsWith("@color"))
                created.StandInImage = image.Substring(image.IndexOf('/') + 1);
            created.ApplyAttributes(attrs, table);
            if (created is ViewGroup group)
                AddChildren(element, group, table, layout);
            else if (element.Elements().Any(e => e.Name.LocalName != "requestFocus"))
                throw Error(element, layout, element.Name.LocalName + " cannot hold children");
            return created;
        }

        void AddChildren(XElement element, ViewGroup parent, ResourceTable table, string layout)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "requestFocus")
                    continue;
                parent.AddView(CreateTree(child, table, layout, true));
            }
        }

        static XElement ResourceRoot(ResourceTable table, string reference)
        {
            return table.Xml("layout", reference.Substring(reference.IndexOf('/') + 1))?.Root;
        }

        /// <summary>The layout_width / layout_height of the element ("match_parent", "wrap_content", "12dp", "30px").</summary>
        ViewGroup.LayoutParams Params(XElement element)
        {
            return new ViewGroup.LayoutParams(Dimension(Attr(element, "layout_width")), Dimension(Attr(element, "layout_height")));
        }

        int Dimension(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
            }
            // Every unit other than px is scaled here as dp by the density, so sp ignores the
            // user's font scale and pt, in and mm are read as dp, unlike Android, which converts
            // each unit on its own.
            float scale = (float)Context.Resources.DisplayMetrics.DensityDpi / (float)DisplayMetricsDensity.Default;
            string number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            float amount = float.Parse(number, System.Globalization.CultureInfo.InvariantCulture);
            return (int)Math.Round(value.EndsWith("px") ? amount : amount * scale);
        }

        static void ApplyVisibility(XElement element, View view)
        {
            switch (Attr(element, "visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
                case "visible":
                    view.Visibility = ViewStates.Visible;
                    break;
            }
        }

        static int IdOf(string value, ResourceTable table)
        {
            if (value.StartsWith("@android:id/"))
                return value == "@android:id/text1" ? Android.Resource.Id.Text1 : table.Value("Id", "android:" + value.Substring(12)).Value;
            return table.Value("Id", value.Substring(value.IndexOf('/') + 1)).Value;
        }

        internal static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(XName.Get(name, AndroidNs)) ?? (string)element.Attribute(name);
        }

        static InflateException Error(XElement element, string layout, string message)
        {
            int line = ((IXmlLineInfo)element).LineNumber;
            return new InflateException("layout/" + layout + ".xml line #" + line + ": " + message);
        }

        /// <summary>A simple name is a framework view (Views, Widget, Webkit); a dotted one is matched by full name, ignoring case.</summary>
        static Type Resolve(string name)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue(name, out var cached))
                    return cached;
                Type found;
                if (!name.Contains('.'))
                {
                    var own = typeof(View).Assembly;
                    found = new[] { "Android.Views.", "Android.Widget.", "Android.Webkit." }
                        .Select(ns => own.GetType(ns + name, false, true))
                        .FirstOrDefault(t => t != null);
                }
                else
                {
                    found = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a =>
                        {
                            try { return a.GetTypes(); }
                            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                        })
                        .FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
                }
                if (found != null && (!typeof(View).IsAssignableFrom(found) || found.IsAbstract))
                    found = null;
                if (found != null)
                    viewTypes[name] = found;
                return found;
            }
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>The attributes of one layout element, as an IAttributeSet.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public XmlAttributeSet(XElement element)
        {
            Element = element;
        }

        public XElement Element { get; }

        /// <summary>An android: attribute (or a bare one) by local name.</summary>
        public string Value(string name) => global::Android.Views.LayoutInflater.Attr(Element, name);
    }
}
