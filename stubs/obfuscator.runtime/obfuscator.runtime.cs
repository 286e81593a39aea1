// Replaces the obfuscator's runtime stream helpers that the hidden-string tables call
// (was.droidtransfer.features.files StringResources: StreamDecorator.Decorate; was.droidtransfer.features.calllogs StringTable: du.bcd).
// They decode nothing: each hands the stream on unchanged.
using System.IO;

public static class StreamDecorator
{
    public static Stream Decorate(Stream stream) => stream;
}

public static class du
{
    public static Stream bcd(Stream stream) => stream;
}
