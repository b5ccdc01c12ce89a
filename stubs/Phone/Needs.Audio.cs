// Stand-in for the Windows Phone SDK's System.Windows.Application: what the background audio player needs of it.
using System.Reflection;

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>
        /// Raises UnhandledException to the handlers of one assembly only: an agent's exception
        /// reaches the agent's handlers, as it runs in its own process on the phone.
        /// </summary>
        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e, Assembly only)
        {
            var handler = UnhandledException;
            if (handler == null) return;
            foreach (EventHandler<ApplicationUnhandledExceptionEventArgs> h in handler.GetInvocationList())
                if (h.Method.DeclaringType.Assembly == only) h(this, e);
        }
    }
}
