// Stand-in for Android.Content.ISharedPreferences / ISharedPreferencesEditor and Android.Preferences.PreferenceManager (Mono.Android):
// each preferences name is a JSON file in the host's data directory.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.Content;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Clear();

        bool Commit();
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>One preferences name: its values in memory, written whole to dataDir/shared_prefs/name.json on commit.</summary>
    internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferencesFile> open = new Dictionary<string, SharedPreferencesFile>();

        readonly string path;
        readonly JsonObject values;

        SharedPreferencesFile(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        public static SharedPreferencesFile Open(string name)
        {
            string path = Path.Combine(Host.DataDir, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs))
                    open[path] = prefs = new SharedPreferencesFile(path);
                return prefs;
            }
        }

        /// <summary>Forgets the files read so far (a new host run reads them again).</summary>
        public static void Reset()
        {
            lock (open)
                open.Clear();
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values[key] is JsonValue value ? value.GetValue<string>() : defValue;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (values)
                return values[key] is JsonValue value ? value.GetValue<bool>() : defValue;
        }

        void Write(bool clear, Dictionary<string, JsonNode> changes)
        {
            lock (values)
            {
                if (clear)
                    values.Clear();
                foreach (var change in changes)
                {
                    values.Remove(change.Key);
                    if (change.Value != null)
                        values[change.Key] = change.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The whole map is written at once as JSON in a .json file, where Android stores
                // an XML file, so files written on a device are not read here.
                File.WriteAllText(path, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>Collects changes; Commit applies a Clear first, then the puts and removes, as Android does.</summary>
        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferencesFile file;
            readonly Dictionary<string, JsonNode> changes = new Dictionary<string, JsonNode>();
            bool clear;

            public Editor(SharedPreferencesFile file)
            {
                this.file = file;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value == null ? null : JsonValue.Create(value);
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                changes[key] = JsonValue.Create(value);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                file.Write(clear, changes);
                clear = false;
                changes.Clear();
                // This stub always returns true, because a failed write throws out of Write
                // instead of making Commit return false as on Android.
                return true;
            }
        }
    }
}
