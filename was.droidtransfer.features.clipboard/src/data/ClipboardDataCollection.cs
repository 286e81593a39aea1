/*
 * Keeps clipboard entries newest first in one list, with index 0 as the current entry and the rest
 * as history, and exposes them as at most two groups for a grouped list view. Add, Remove,
 * ClearAll and ClearHistory raise CollectionChanged after they change the list, so a bound view
 * can read the groups again. Each enumeration builds new ClipboardDataGroup objects with their own
 * item lists, while Add and Remove events carry the ClipboardData items themselves.
 */
using System.Collections;
using System.Collections.Specialized;
using was.android.connect.common.clipboard;

namespace was.droidtransfer.features.clipboard.data;

public class ClipboardDataCollection : IEnumerable<IGrouping<ClipboardDataGroupType, ClipboardData>>, INotifyCollectionChanged
{
    public event NotifyCollectionChangedEventHandler? CollectionChanged;
    /// <summary>
    /// Caps the history only, not the whole list: Add keeps up to this count plus the current
    /// entry.
    /// </summary>
    private int _maxHistoryCount = 10;
    private readonly List<ClipboardData> _collection = [];
    public int DataCount => _collection.Count;
    /// <summary>
    /// Matches GetEnumerator: an empty list has no groups, one entry gives only the Current group,
    /// and more entries give Current plus History.
    /// </summary>
    public int GroupCount => _collection.Count switch
    {
        0 => 0,
        1 => 1,
        _ => 2
    };
    public int MaxHistoryCount
    {
        get => _maxHistoryCount;
        // Changing the cap does not trim the list; extra entries are dropped only by later Add
        // calls, at most one per call.
        set => _maxHistoryCount = value;
    }
    public bool Add(ClipboardData data)
    {
        // Only text, HTML and URL entries are kept; any other type is refused and false is returned.
        if (data.DataType is not (ClipboardDataType.Text or ClipboardDataType.Html or ClipboardDataType.Url)) return false;
        // 首项
        var first = _collection.FirstOrDefault();
        // Only the newest entry is compared, so a value that comes back after a different one is
        // inserted again as the new current entry.
        if (first != null && first.DataType == data.DataType)
        {
            if (Equals(first.Value, data.Value))
            {
                return false;
            }
        }
        _collection.Insert(0, data);
        CollectionChanged?.Invoke(this,
            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, data));

        // With the default cap of 10, the 12th entry raises the count to 12, which is more than
        // 11, so the oldest entry is removed and a Remove event follows the Add.
        if (_collection.Count > this.MaxHistoryCount + 1)
        {
            var old = _collection.Last();
            _collection.RemoveAt(_collection.Count - 1);

            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old));
        }

        return true;
    }
    public bool Remove(ClipboardData data)
    {
        var removed = _collection.Remove(data);
        if (removed)
        {
            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, data));
        }

        return removed;
    }

    public void ClearAll()
    {
        _collection.Clear();
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public void ClearHistory()
    {
        // Keeps the current item; a Reset is raised when history items are removed.
        if (_collection.Count > 1)
        {
            // Index 0, the current entry, is kept, and everything after it is dropped in a single
            // call.
            _collection.RemoveRange(1, _collection.Count - 1);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public IEnumerator<IGrouping<ClipboardDataGroupType, ClipboardData>> GetEnumerator()
    {
        if (_collection.Count == 0) yield break;
        // Take and Skip are lazy, but ClipboardDataGroup copies them into a list when it is
        // constructed.
        yield return new ClipboardDataGroup(ClipboardDataGroupType.Current, _collection.Take(1));

        if (_collection.Count == 1) yield break;
        yield return new ClipboardDataGroup(ClipboardDataGroupType.History, _collection.Skip(1));
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
