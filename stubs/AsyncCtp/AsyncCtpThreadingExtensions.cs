// Stand-in for the Async CTP's Microsoft.Experimental.Threading.AsyncCtpThreadingExtensions (only named by the app).
namespace Microsoft.Experimental.Threading
{
    public static class AsyncCtpThreadingExtensions
    {
    }
}
