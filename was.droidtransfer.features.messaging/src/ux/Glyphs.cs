namespace was.droidtransfer.features.messaging.ux;

/// <summary>
/// Icon-font glyphs of the attachment overlays.
/// </summary>
internal static class Glyphs
{
    internal const string VIDEO = "\uE714";
    internal const string FULLSCREEN = "\uE740";
}
