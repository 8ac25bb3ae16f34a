/*
 * Static helpers for login and session state, kept as keys in the shared preferences behind
 * AppPreferences.oPreferences. Every helper goes through that static instance, so an
 * AppPreferences or LoginPreferences must have been constructed before any of them is called; the
 * most recently constructed instance is the one used. Logged-in status is just whether a token
 * string is stored, and Clear wipes every key, not only the ones named here.
 */
using Android.Content;
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvedor.Droid
{
    public class LoginPreferences : AppPreferences
    {
        public LoginPreferences(BaseActivity context) : base(context) { }

        static string PREFERENCE_LOGIN_TOKEN_KEY = "PREFERENCE_LOGIN_TOKEN_KEY";
        static string PREFERENCE_LAST_SYNC = "PREFERENCE_LAST_SYNC";
        static string PREFERENCE_SIGNUP_PROCESS_COMPLETE = "PREFERENCE_SIGNUP_PROCESS_COMPLETE";
        static string PREFERENCE_PROFILE_IMAGE = "PREFERENCE_PROFILE_IMAGE";
        static string PREFERENCE_SEEN_PROPERTIES = "PREFERENCE_SEEN_PROPERTIES";

        public static void SaveToken(string token)
        {
            LoginPreferences.oPreferences.SaveKey(PREFERENCE_LOGIN_TOKEN_KEY, token);
        }

        public static bool IsLogged()
        {
            // Any non-empty stored token counts as logged in; its contents are not checked.
            if (string.IsNullOrEmpty(LoginPreferences.GetToken()))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static string GetToken()
        {
            return LoginPreferences.oPreferences.GetKey(PREFERENCE_LOGIN_TOKEN_KEY);
        }

        public static void ClearToken()
        {
            // Saving null leaves GetToken returning null, so IsLogged becomes false.
            LoginPreferences.oPreferences.SaveKey(PREFERENCE_LOGIN_TOKEN_KEY, null);
        }

        public static void SaveLastSync()
        {
            DateTime now = DateTime.Now;
            // Local time at minute precision; GetLastSync parses with the same pattern, so the two
            // formats must match.
            string datetimeString = now.ToString("yyyy-MM-dd HH:mm");
            LoginPreferences.oPreferences.SaveKey(PREFERENCE_LAST_SYNC, datetimeString);
        }

        public static Nullable<DateTime> GetLastSync()
        {
            string stringDatetime = LoginPreferences.oPreferences.GetKey(PREFERENCE_LAST_SYNC);
            // Stays null when no sync has been saved, so callers can tell never synced apart from
            // a real time.
            Nullable<DateTime> datetime = null;
            if (!string.IsNullOrEmpty(stringDatetime))
            {
                datetime = Functions.GetDatetimeFromString(stringDatetime, "yyyy-MM-dd HH:mm");
            }
            return datetime;
        }

        public static void SetSignupProcessComplete(bool complete)
        {
            LoginPreferences.oPreferences.SaveKeyBool(PREFERENCE_SIGNUP_PROCESS_COMPLETE, complete);
        }

        public static bool GetSignupProcessComplete()
        {
            return LoginPreferences.oPreferences.GetKeyBool(PREFERENCE_SIGNUP_PROCESS_COMPLETE);
        }


        public static void SetProfileImageURL(string profileImage)
        {
            LoginPreferences.oPreferences.SaveKey(PREFERENCE_PROFILE_IMAGE, profileImage);
        }

        public static string GetProfileImageURL()
        {
            return LoginPreferences.oPreferences.GetKey(PREFERENCE_PROFILE_IMAGE);
        }

        public static void SetPropertySeen(string propertyId)
        {
            string propertySeen = LoginPreferences.oPreferences.GetKey(PREFERENCE_SEEN_PROPERTIES);
            // Seen IDs are kept as one JSON array of strings; no stored value gives an empty list.
            List<string> seenProperties = string.IsNullOrEmpty(propertySeen) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(propertySeen);
            // Deserializing can still yield null, for example from a stored JSON null, so that
            // case starts a fresh list.
            if (seenProperties != null)
            {
                // Adding an ID already present changes nothing, so the array holds each ID once.
                if (!seenProperties.Contains(propertyId))
                {
                    seenProperties.Add(propertyId);
                }
            }
            else
            {
                seenProperties = new List<string>();
                seenProperties.Add(propertyId);
            }

            LoginPreferences.oPreferences.SaveKey(PREFERENCE_SEEN_PROPERTIES, JsonConvert.SerializeObject(seenProperties));
        }

        public static bool GetPropertySeen(string propertyId)
        {
            string propertySeen = LoginPreferences.oPreferences.GetKey(PREFERENCE_SEEN_PROPERTIES);
            List<string> seenProperties = string.IsNullOrEmpty(propertySeen) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(propertySeen);
            if (seenProperties != null)
            {
                if (seenProperties.Contains(propertyId))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Clear()
        {
            // ClearAll removes every preference, including keys owned by other classes, then
            // stores the app version again.
            LoginPreferences.oPreferences.ClearAll();
        }
    }
}
