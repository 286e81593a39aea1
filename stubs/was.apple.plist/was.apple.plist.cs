// Replaces the maker's property-list reader was.apple.plist (PlistReader, PlistElement), which was.droidtransfer.features.music
// ITunesWrapper uses to read iTunes' preference plists. A thin adapter over the NuGet package
// plist-cil: dictionaries come as PlistElement holding a Hashtable, arrays as PlistElement holding an
// ArrayList; strings, numbers, booleans and dates as their CLR values; data as its base64 text.
using System.Collections;
using Claunia.PropertyList;

namespace was.apple.plist;

public sealed class PlistReader : IDisposable
{
    public PlistReader(string path)
    {
        PlistContent = new PlistContent(PlistElement.From(PropertyListParser.Parse(path)) as PlistElement);
    }

    public PlistContent PlistContent { get; }

    public void Dispose()
    {
    }
}

public sealed class PlistContent(PlistElement mainDict)
{
    /// <summary>The root element; null when the root is no dictionary or array.</summary>
    public PlistElement MainDict { get; } = mainDict;
}

public sealed class PlistElement(object value)
{
    public object Value { get; } = value;

    internal static object From(NSObject obj) => obj switch
    {
        NSDictionary dict => new PlistElement(new Hashtable(dict.ToDictionary(e => (object)e.Key, e => From(e.Value)))),
        NSArray array => new PlistElement(new ArrayList(array.Select(From).ToList())),
        NSString text => text.Content,
        NSNumber number when number.isBoolean() => number.ToBool(),
        NSNumber number when number.isInteger() => number.ToLong(),
        NSNumber number => number.ToDouble(),
        NSDate date => date.Date,
        NSData data => data.GetBase64EncodedData(),
        _ => obj?.ToString()
    };
}
