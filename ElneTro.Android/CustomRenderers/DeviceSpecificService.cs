using System;
using ElneTro.Droid.CustomRenderers;
using ElneTro.Services;

using Android.Webkit;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceSpecificService))]
namespace ElneTro.Droid.CustomRenderers
{
    /// <summary>
    /// Registered through the Dependency attribute above, so shared code resolves this class by its
    /// interface.
    /// </summary>
    public class DeviceSpecificService : IDeviceSpecificService
    {
        public void ClearCookies()
        {
            // Any exception from either call is swallowed, so a failure in web storage still
            // leaves cookies uncleared without notice.
            try
            {
                WebStorage.Instance.DeleteAllData();
                CookieManager.Instance.RemoveAllCookie();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closing the main window does not end an Android app, so its process is ended.
        /// </summary>
        public void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
