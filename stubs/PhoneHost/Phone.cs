// The phone host (stand-in of the phone that runs elleRia): what the phone keeps while the
// application comes and goes. Each start of the application is a fresh process, here a load
// context of its own holding the stand-in, the application and its library.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace PhoneHost
{
    public sealed class Phone
    {
        private Func<string, string> device;
        private string tiles;
        private string tombstone;

        /// <summary>Starts the application from its tile, or from a pinned tile's page.</summary>
        public string Launch(string uri = null)
        {
            device = Boot("launch", uri, null);
            return device("screen");
        }

        /// <summary>
        /// One user command (see the README); returns the screen afterwards. Beside the
        /// application's own commands: start (its tile), tile N (a pinned tile), activate (back to
        /// it after deactivate).
        /// </summary>
        public string Do(string command)
        {
            string[] words = command.Trim().Split(' ');
            switch (words[0])
            {
                case "start":
                    return Launch();
                case "tile":
                    var pinned = System.Text.Json.JsonSerializer.Deserialize<string[][]>(Tiles());
                    int n = int.Parse(words[1]);
                    if (n >= pinned.Length) return "?? no pinned tile " + n;
                    return Launch(pinned[n][0]);
                case "activate":
                    if (tombstone == null) return "?? the application is not in the background";
                    device = Boot("activate", null, tombstone);
                    tombstone = null;
                    return device("screen");
            }
            string screen = device(command);
            tiles = device("__tiles");
            if (words[0] == "deactivate") tombstone = device("__tombstone");
            return screen;
        }

        private string Tiles() => device != null ? tiles = device("__tiles") : tiles ?? "[]";

        private Func<string, string> Boot(string how, string uri, string state)
        {
            if (device != null && how == "launch" && tombstone == null) device("deactivate");
            string folder = Path.GetDirectoryName(typeof(Phone).Assembly.Location);
            var process = new PhoneProcess(folder);
            Type type = process.LoadFromAssemblyPath(typeof(Phone).Assembly.Location).GetType("PhoneHost.Device");
            var boot = type.GetMethod("Boot", BindingFlags.Static | BindingFlags.Public);
            return (Func<string, string>)boot.Invoke(null, new object[] { how, uri, Tiles(), state });
        }

        /// <summary>A process of the application: its own copy of every assembly beside the host's.</summary>
        private sealed class PhoneProcess : AssemblyLoadContext
        {
            private readonly string folder;
            public PhoneProcess(string folder) : base("phone process") { this.folder = folder; }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
