/*
 * Choices for saving HEIC images: as HEIC, as JPEG, or both.
 */
namespace was.droidtransfer.features.data;

public enum HeicImageSaveMode
{
    SaveHeic, 
    SaveJpg, 
    SaveBoth
}
