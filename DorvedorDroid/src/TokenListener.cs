/*
 * Gives view models the server URL and the login token, which is kept as JSON through
 * LoginPreferences.
 */
using System;
using Common;
using Newtonsoft.Json;

namespace Dorvedor.Droid
{
    public class TokenListener : iTokenListener
    {
        public bool ValidatingToken { get; set; }
        public string PackageName { get; set; }
        public string VersionName { get; set; }

        public string URL
        {
            get
            {
                string currentUrl = URLPreferences.GetCurrentURL().url;
                // An empty or missing saved URL falls back to Dorvedor.URL.DefaultURL.
                return string.IsNullOrEmpty(currentUrl) ? Dorvedor.URL.DefaultURL : currentUrl;
            }
        }

        public BaseTokenModel TokenData
        {
            get
            {
                string token = LoginPreferences.GetToken();
                BaseTokenModel tokenModel = new BaseTokenModel();
                // With no stored token the getter returns a new, empty BaseTokenModel rather than
                // null.
                if (token != null)
                {
                    tokenModel = JsonConvert.DeserializeObject<BaseTokenModel>(token);
                }
                return tokenModel;
            }
            set
            {
                LoginPreferences.SaveToken(JsonConvert.SerializeObject(value));
            }
        }

        public void SaveTokenData(BaseTokenModel Token)
        {
            // Stamps the save time in Constants.DateFormatFull, then stores the token and copies
            // the pic claim of the access token's payload into the profile image URL.
            Token.datetime = DateTime.Now.ToString(Constants.DateFormatFull);
            LoginPreferences.SaveToken(JsonConvert.SerializeObject(Token));
            BaseTokenViewModel tokenViewModel = new BaseTokenViewModel();
            JWT payload = tokenViewModel.GetPayloadObject<JWT>(Token.access_token);
            LoginPreferences.SetProfileImageURL(payload.pic);
        }
    }
}
