namespace Common
{
    /// <summary>
    /// Base of every view model: the path of the call being made and the listener that holds the
    /// server address and the stored token.
    /// </summary>
    public class BaseViewModel
    {
        public string Url { get; set; }
        public iTokenListener TokenListener { get; set; }
    }
}
