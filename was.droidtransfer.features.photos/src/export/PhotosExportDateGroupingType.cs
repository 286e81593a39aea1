/*
 * Date granularity for export grouping, from None (zero, the default) to Day.
 */
namespace was.droidtransfer.features.photos.export;

public enum PhotosExportDateGroupingType
{
    None = 0,
    Year = 1,
    Month = 2,
    Day = 3,
}
