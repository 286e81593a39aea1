// Replaces the maker's library was.interop.windows (namespace was.interop.windows.native): only
// InteropManager.Restart, which was.droidtransfer.features.music ITunesWrapper calls after a COM server failed to start.
using System.Runtime.InteropServices;

namespace was.interop.windows.native;

public static class InteropManager
{
    /// <summary>
    /// Restarts this process's COM interop: releases the wrappers of dead COM objects and lets COM
    /// unload the servers nothing uses any more, so the next creation starts afresh. Returns false,
    /// with the error, where COM is not available (any host but Windows).
    /// </summary>
    public static bool Restart(out Exception error)
    {
        try
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            CoFreeUnusedLibrariesEx(0, 0);
            error = null;
            return true;
        }
        catch (Exception ex)
        {
            error = ex;
            return false;
        }
    }

    [DllImport("ole32.dll")]
    private static extern void CoFreeUnusedLibrariesEx(uint dwUnloadDelay, uint dwReserved);
}
