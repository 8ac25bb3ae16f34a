// Stand-in for Plugin.CurrentActivity: the app only imports its namespace.
namespace Plugin.CurrentActivity
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
