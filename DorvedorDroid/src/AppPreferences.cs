/*
 * Wraps the app's default shared preferences as string and boolean key-value storage, committing
 * each write at once. Each new instance replaces the static oPreferences, which static helpers
 * read, and clearing keeps the app version stored.
 */
using Android.Content;
using Android.Preferences;

namespace Dorvedor.Droid
{
    public class AppPreferences
    {
        private ISharedPreferences mSharedPrefs;
        /// <summary>
        /// One editor is kept and reused; each Save call commits straight away, so the write is
        /// stored before the method returns.
        /// </summary>
        private ISharedPreferencesEditor mPrefsEditor;
        private BaseActivity mContext;
        static string PREFERENCE_VERSION = "PREFERENCE_VERSION";
        public static AppPreferences oPreferences;

        public AppPreferences(BaseActivity context)
        {
            this.mContext = context;
            this.mSharedPrefs = PreferenceManager.GetDefaultSharedPreferences(mContext);
            this.mPrefsEditor = mSharedPrefs.Edit();
            oPreferences = this;
        }

        public void SaveKey(string key, string value)
        {
            mPrefsEditor.PutString(key, value);
            mPrefsEditor.Commit();
        }

        public string GetKey(string key)
        {
            // A key never saved returns null here, as GetKeyBool returns false.
            return mSharedPrefs.GetString(key, null);
        }

        public void SaveKeyBool(string key, bool value)
        {
            mPrefsEditor.PutBoolean(key, value);
            mPrefsEditor.Commit();
        }
        public bool GetKeyBool(string key)
        {
            return mSharedPrefs.GetBoolean(key, false);
        }

        public void ClearAll()
        {
            mPrefsEditor.Clear().Commit();

            // Rewritten after the wipe so GetSavedVersion still returns the running version after
            // a clear.
            SaveKey(PREFERENCE_VERSION, mContext.VersionName);
        }

        public string GetSavedVersion()
        {
            return GetKey(PREFERENCE_VERSION);
        }
    }
}
