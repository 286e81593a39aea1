using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tests;

/// <summary>
/// Keeps the test host alive on a host without WinRT. Code under test that asks WinRT for a class
/// (ApplicationData for a setting, say) makes CsWinRT create its module object, whose constructor
/// fails here; the half-made object's finalizer then calls the same missing Windows library on the
/// finalizer thread and ends the whole run at the next garbage collection. An object with its
/// finalizer suppressed stands in as the module, so the request fails in the calling code, as it
/// did, and nothing is left to finalize.
/// </summary>
internal static class NoWinRTModule
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        if (OperatingSystem.IsWindows()) return;
        var type = typeof(WinRT.IObjectReference).Assembly.GetType("WinRT.WinRTModule")!;
        var module = RuntimeHelpers.GetUninitializedObject(type);
        GC.SuppressFinalize(module);
        type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, module);
    }
}
