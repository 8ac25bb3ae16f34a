namespace Common
{
    /// <summary>
    /// Date formats: the display ones, the wire one the server receives and gives back, and the
    /// token save time.
    /// </summary>
    public static class Constants
    {
        public const string DateFormat = "MMMM dd, yyyy";
        public const string DateFormatNoDay = "MMMM yyyy";
        public const string DateFormatNotTime = "dd'/'MM'/'yyyy";
        public const string DateFormatWSReceive = "yyyy'/'MM'/'dd";
        public const string DateFormatFull = "yyyy-MM-dd HH:mm:ss";
    }
}
