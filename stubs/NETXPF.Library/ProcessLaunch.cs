// Stand-in for NETXPF.Library, an outside library that no registry serves: only the members that
// Bmark calls, written from its callers.
namespace NETXPF.Library
{
    using System;
    using System.Diagnostics;

    public static class ProcessLaunch
    {
        // Opens a web address, a file or a folder through the shell.
        public static void Web(string pTarget)
        {
            Process process = Start(pTarget);
            if (process != null)
            {
                process.Dispose();
            }
        }

        // The started process, or null when none could be started.
        public static Process Start(string pPath)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(pPath) { UseShellExecute = true });
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
