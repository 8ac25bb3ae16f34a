namespace Common
{
    /// <summary>
    /// The token pair the server gives at login, and the local time it was saved.
    /// </summary>
    public class BaseTokenModel
    {
        public string access_token;
        public string refresh_token;
        public string datetime;
    }
}
