// Stand-in for ModernHttpClient's NativeMessageHandler: the native HTTP stacks of Android and iOS
// can't run here, so it hands every request on to .NET's own HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
