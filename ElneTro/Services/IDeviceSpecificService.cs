namespace ElneTro.Services
{
    /// <summary>
    /// What each platform does its own way, resolved through DependencyService.
    /// </summary>
    public interface IDeviceSpecificService
    {
        /// <summary>
        /// Clears the web views' cookies and stored data.
        /// </summary>
        void ClearCookies();

        /// <summary>
        /// Ends the app, as the user or the app's notice asks.
        /// </summary>
        void CloseApp();
    }
}
