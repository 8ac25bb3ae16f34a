namespace Common
{
    /// <summary>
    /// Implemented by the app: the server address and the stored token that every call uses.
    /// </summary>
    public interface iTokenListener
    {
        /// <summary>
        /// True while one call refreshes the token, so others wait instead of refreshing again.
        /// </summary>
        bool ValidatingToken { get; set; }
        string URL { get; }
        BaseTokenModel TokenData { get; set; }
        void SaveTokenData(BaseTokenModel Token);
    }
}
