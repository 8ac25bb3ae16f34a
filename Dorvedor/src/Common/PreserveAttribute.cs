using System;

namespace Common
{
    /// <summary>
    /// Keeps the marked members through linking.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}
