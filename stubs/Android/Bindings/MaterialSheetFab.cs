// Stand-in for the MaterialSheetFab binding (Com.Gordonwong.Materialsheetfab): the app only imports its namespace.
namespace Com.Gordonwong.Materialsheetfab
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
