// Stand-in for the Android platform's web storage and cookie store, which the app's head clears.
// Off a phone there is no browser store to clear, so each call writes one line saying so.
using System;

namespace Android.Webkit
{
    /// <summary>
    /// The web views' local storage.
    /// </summary>
    public class WebStorage
    {
        public static WebStorage Instance { get; } = new WebStorage();

        public void DeleteAllData()
        {
            Console.Out.WriteLine("[WebStorage] delete all data");
        }
    }

    /// <summary>
    /// The web views' cookie store.
    /// </summary>
    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie()
        {
            Console.Out.WriteLine("[CookieManager] remove all cookies");
        }
    }
}
