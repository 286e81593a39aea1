// Replaces the maker's library was.winui.extensions: only the disposal helper was.droidtransfer.features BackupWriter calls.
namespace was.winui.extensions;

public static class DisposableExtensions
{
    /// <summary>Disposes the object if there is one; a failure while disposing is swallowed.</summary>
    public static void TryDispose(this IDisposable disposable)
    {
        try
        {
            disposable?.Dispose();
        }
        catch (Exception)
        {
        }
    }
}
