// Stand-in for the modernhttpclient package: the phone's native HTTP stack is replaced by the
// ordinary HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
    /// <summary>
    /// Message handler the app hands to HttpClient; does what HttpClientHandler does.
    /// </summary>
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
