// Stand-in of the Windows Phone 7 platform's IsolatedStorageSettings: the very objects it was
// given are handed back, and Save writes them (with their types) to the application's isolated
// storage, so that a restart of the application reads them again.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ?? (applicationSettings = Read());

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Add(string key, object value) => values.Add(key, value);
        public bool Contains(string key) => values.ContainsKey(key);
        public bool Remove(string key) => values.Remove(key);

        public bool TryGetValue<T>(string key, out T value)
        {
            if (values.TryGetValue(key, out object v) && v is T t) { value = t; return true; }
            value = default(T);
            return false;
        }

        public void Save()
        {
            // Values are written with System.Text.Json, which by default keeps only public
            // properties and skips fields. The platform's settings save with a
            // DataContractSerializer instead, which also keeps public fields.
            var entries = values.ToDictionary(v => v.Key, v => new[] { v.Value?.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(v.Value, v.Value?.GetType() ?? typeof(object)) });
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create))
                JsonSerializer.Serialize(stream, entries);
        }

        private static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return settings;
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                {
                    var context = AssemblyLoadContext.GetLoadContext(typeof(IsolatedStorageSettings).Assembly);
                    foreach (var entry in JsonSerializer.Deserialize<Dictionary<string, string[]>>(stream))
                    {
                        Type type = entry.Value[0] == null ? null : Type.GetType(entry.Value[0], context.LoadFromAssemblyName, null, true);
                        settings.values[entry.Key] = type == null ? null : JsonSerializer.Deserialize(entry.Value[1], type);
                    }
                }
            }
            return settings;
        }
    }
}
