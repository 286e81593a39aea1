using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
    public static string Lookup(int key) => LazyStringTable.Instance.GetValue(key);

    public static string ApplyXorMask(int mask)
    {
        var chars = "ÀÊåæ".ToCharArray();
        var index = chars.Length;

        while ((index -= 1) >= 0)
        {
            chars[index] = (char)(chars[index] ^ 135 ^ mask);
        }

        return new string(chars);
    }

    private delegate string StringDecoder(int mask);

    private sealed class LazyStringTable
    {
        private static readonly StringDecoder decoder = ApplyXorMask;
        public static readonly LazyStringTable Instance = new LazyStringTable();
        private Dictionary<int, string> values;

        private LazyStringTable()
        {
            var stream = du.bcd(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
            var length = stream.Length;
            var reader = new BinaryReader(stream);
            values = new Dictionary<int, string>();
            while (stream.Position < length) values.Add((int)stream.Position + 25 ^ 26035, reader.ReadString());
        }

        public string GetValue(int key) => values[key];
    }
}
