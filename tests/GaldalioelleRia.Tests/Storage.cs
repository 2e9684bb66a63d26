/*
 * Keeps tests away from the user's data by pointing XDG_DATA_HOME at a temporary folder named
 * after the process id, before any test runs. Tests then start from an emptied store or write
 * files into it. Tests run one at a time because they all share this store and its static
 * settings.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldalioelleRia.Tests
{
    /// <summary>The phone's isolated storage, emptied for each test; the tests' own folder, not the user's.</summary>
    public static class Storage
    {
        /// <summary>
        /// Runs when the assembly loads, so the variable is set before any test opens the store.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "elleRia-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>An empty store, and settings that are read from it again.</summary>
        public static IsolatedStorageFile Fresh()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        public static void Write(string name, byte[] bytes)
        {
            // FileMode.Create replaces any file already stored under the name rather than
            // appending to it.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(name, FileMode.Create))
                stream.Write(bytes, 0, bytes.Length);
        }
    }
}
