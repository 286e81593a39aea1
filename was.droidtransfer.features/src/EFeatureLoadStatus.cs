/*
 * Load states a feature page reports; Unloaded is the zero default.
 */
namespace was.droidtransfer.features;

public enum EFeatureLoadStatus
{
    Unloaded, Loading, Loaded, EmptyData, Error
}
