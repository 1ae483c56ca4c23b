// Stand-in for the Plugin.StoreReview package: asking the store to show its review prompt writes
// one line saying so.
using System;

namespace Plugin.StoreReview
{
    /// <summary>
    /// The app store's review prompt.
    /// </summary>
    public interface IStoreReview
    {
        void RequestReview(bool testMode);
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossStoreReview
    {
        static readonly IStoreReview current = new StoreReview();

        public static bool IsSupported => true;

        public static IStoreReview Current => current;

        sealed class StoreReview : IStoreReview
        {
            public void RequestReview(bool testMode)
            {
                Console.Out.WriteLine($"[StoreReview] request review (testMode {testMode})");
            }
        }
    }
}
