/*
 * Pairs a group key with a list copied from the given sequence, so lazy queries are evaluated once
 * at construction and later changes to the source don't show in the group.
 */
using System.Collections;
using was.android.connect.common.clipboard;

namespace was.droidtransfer.features.clipboard.data;

internal class ClipboardDataGroup(
    ClipboardDataGroupType key,
    IEnumerable<ClipboardData> items) : IGrouping<ClipboardDataGroupType, ClipboardData>
{
    public ClipboardDataGroupType Key => key;
    public List<ClipboardData> Items { get; } = items.ToList();

    public IEnumerator<ClipboardData> GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
