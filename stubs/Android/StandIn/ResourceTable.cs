// Stand-in host hooks (not Android API): the app's resources, read from its Resource class and embedded XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace AndroidStandIn
{
    /// <summary>
    /// Maps the app's Resource.* constants to names and back (by reflection over the class named
    /// "Resource" that has a nested "Layout"), and loads "layout/name.xml" style embedded resources.
    /// Ids used in layouts but absent from Resource.Id get generated numbers.
    /// </summary>
    internal sealed class ResourceTable
    {
        static readonly Dictionary<Assembly, ResourceTable> tables = new Dictionary<Assembly, ResourceTable>();
        static int nextGeneratedId = 0x7e000001;

        readonly Assembly assembly;
        readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<string, Dictionary<int, string>> byValue = new Dictionary<string, Dictionary<int, string>>();
        readonly Dictionary<string, XDocument> documents = new Dictionary<string, XDocument>();

        ResourceTable(Assembly assembly)
        {
            this.assembly = assembly;
            var resource = assembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            if (resource == null)
                return;
            foreach (var kind in resource.GetNestedTypes())
            {
                var names = new Dictionary<string, int>();
                var values = new Dictionary<int, string>();
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int value = (int)field.GetValue(null);
                    names[field.Name] = value;
                    values.TryAdd(value, field.Name);
                }
                byName[kind.Name] = names;
                byValue[kind.Name] = values;
            }
        }

        /// <summary>The table of the app: the host's app assembly, else the assembly of the context's class.</summary>
        public static ResourceTable For(Context context)
        {
            var assembly = Host.App ?? context?.GetType().Assembly;
            if (assembly == null)
                return new ResourceTable(null);
            lock (tables)
            {
                if (!tables.TryGetValue(assembly, out var table))
                    tables[assembly] = table = new ResourceTable(assembly);
                return table;
            }
        }

        /// <summary>The name of a Resource.{kind} constant, or null.</summary>
        public string Name(string kind, int value)
        {
            lock (byName)
                return byValue.TryGetValue(kind, out var values) && values.TryGetValue(value, out var name) ? name : null;
        }

        /// <summary>The value of Resource.{kind}.{name}; for "Id" an unknown name gets a generated id.</summary>
        public int? Value(string kind, string name)
        {
            lock (byName)
            {
                if (byName.TryGetValue(kind, out var names) && names.TryGetValue(name, out var value))
                    return value;
                if (kind != "Id")
                    return null;
                if (!byName.ContainsKey("Id"))
                {
                    byName["Id"] = new Dictionary<string, int>();
                    byValue["Id"] = new Dictionary<int, string>();
                }
                int id = nextGeneratedId++;
                byName["Id"][name] = id;
                byValue["Id"][id] = name;
                return id;
            }
        }

        /// <summary>The embedded XML "folder/name.xml" of the app, or null.</summary>
        public XDocument Xml(string folder, string name)
        {
            string key = folder + "/" + name + ".xml";
            lock (documents)
            {
                if (documents.TryGetValue(key, out var doc))
                    return doc;
                using (var stream = assembly?.GetManifestResourceStream(key))
                    doc = stream == null ? null : XDocument.Load(stream, LoadOptions.SetLineInfo);
                documents[key] = doc;
                return doc;
            }
        }
    }
}
