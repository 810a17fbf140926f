// Stand-in for Cylerio.Support, an outside library that no registry serves: only the members that
// Bmark calls, written from its callers.
namespace Cylerio.Support
{
    using System;

    // The base of an application that keeps a log and can tell its user.
    public abstract class CylerioApplication
    {
        public abstract void WriteLog(string pMessage);

        public abstract void Notify(string pMessage);

        // Writes an exception that nothing caught to the application's log and tells the user.
        public static void HandleException(CylerioApplication pApplication, Exception pException)
        {
            pApplication.WriteLog("Unhandled exception: " + pException.ToString());
            pApplication.Notify("An unexpected error occurred:" + Environment.NewLine + Environment.NewLine + pException.Message);
        }
    }
}
