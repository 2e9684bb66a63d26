using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net;
using PhoneHost;

namespace GaldalioelleRia.Tests
{
    /// <summary>A phone with an empty isolated storage, its network pointed at a BookServer (or at nothing).</summary>
    public static class Device
    {
        public static Phone New(BookServer.Server server = null)
        {
            Storage.Fresh();
            WebRequest.DefaultWebProxy = new WebProxy(server?.ProxyUrl ?? "http://127.0.0.1:9");
            return new Phone();
        }

        /// <summary>Launched, the first-run guide left with the back key: the home page.</summary>
        public static Phone AtHome(BookServer.Server server = null)
        {
            var phone = New(server);
            phone.Launch();
            phone.Do("back");
            return phone;
        }

        /// <summary>The screen once it shows the text (work that the application does on its own threads shows later).</summary>
        public static string Until(this Phone phone, string text, int seconds = 10)
        {
            string screen = phone.Do("screen");
            for (var end = System.DateTime.Now.AddSeconds(seconds); !screen.Contains(text) && System.DateTime.Now < end; screen = phone.Do("screen"))
                System.Threading.Thread.Sleep(50);
            return screen;
        }

        /// <summary>The settings as the application saved them.</summary>
        public static IsolatedStorageSettings SavedSettings()
        {
            typeof(IsolatedStorageSettings).GetField("applicationSettings", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            return IsolatedStorageSettings.ApplicationSettings;
        }
    }
}
