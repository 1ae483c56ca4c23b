// Stand-in for the Xamarin.CommunityToolkit package: its start-up call, which the app's head makes.
namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// Toolkit start-up. The app uses none of the toolkit's features, so there is nothing to set up.
    /// </summary>
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
