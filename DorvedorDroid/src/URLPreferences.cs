/*
 * Stores the current server as JSON under one preference key. Reading falls back to
 * Config.DefaultServer whenever the stored value is not valid JSON, such as when nothing has been
 * saved yet, and it saves that default so later reads find it.
 */
using Android.Content;
using Android.Preferences;
using Common;

namespace Dorvedor.Droid
{
    public class URLPreferences : AppPreferences
    {
        private static string PREFERENCE_CURRENT_URL = "PREFERENCE_CURRENT_URL";

        public URLPreferences(BaseActivity context) : base(context) { }

        public static void SaveCurrentURL(Models.ServerInfo server)
        {
            oPreferences.SaveKey(PREFERENCE_CURRENT_URL, Newtonsoft.Json.JsonConvert.SerializeObject(server));
        }

        public static Models.ServerInfo GetCurrentURL()
        {
            var value = oPreferences.GetKey(PREFERENCE_CURRENT_URL);
            // Invalid JSON does not reach DeserializeObject. It falls through to the default
            // server instead.
            if (value.ValidateJSON())
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Models.ServerInfo>(value);


            SaveCurrentURL(Models.Config.DefaultServer);
            return Models.Config.DefaultServer;
        }
    }
}
