/*
 * Lists the two orders for sorting call logs: by name or by last update.
 */
namespace was.droidtransfer.features.calllogs.data;

public enum CallLogSortType
{
    Name = 0,
    LastUpdated = 1
}
