/*
 * Lets a page signal, with a bool argument, that activation finished.
 */
namespace was.droidtransfer.features;

public interface IActivatablePage
{
    public event EventHandler<bool> OnActivationComplete;
}
