namespace Common
{
    /// <summary>
    /// Every server reply carries result; the replies add their own error and value fields.
    /// </summary>
    public class BaseCloudModel
    {
        public bool result;
    }
}
