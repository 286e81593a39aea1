/*
 * States of photo identification, with Stopped as the default zero value.
 */
namespace was.droidtransfer.features.photos.data.identification;

public enum PhotosIdentificationState
{
    Stopped,
    Running,
    Stopping,
}
