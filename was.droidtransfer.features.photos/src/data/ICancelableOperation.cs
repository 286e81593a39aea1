/*
 * Declares a single method for stopping an operation that supports cancellation.
 */
namespace was.droidtransfer.features.photos.data;

interface ICancelableOperation
{
    void CancelOperation();
}
