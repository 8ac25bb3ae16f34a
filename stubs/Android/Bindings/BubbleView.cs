// Stand-in for the BubbleView binding (Com.Github.Library.Bubbleview, whose assembly's namespaces
// EDMTDevBubbleViewBinding(.Droid) the app also imports): a TextView drawn as a chat bubble.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Com.Github.Library.Bubbleview
{
    public class BubbleTextView : TextView
    {
        public BubbleTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace EDMTDevBubbleViewBinding.Droid
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
