/*
 * Enumerates two clipboard data groups, Current and History, with explicit numeric values 0 and 1.
 */
namespace was.droidtransfer.features.clipboard.data;

public enum ClipboardDataGroupType
{
    Current = 0,
    History = 1
}
