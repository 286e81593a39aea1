// Replaces the maker's library was.std.common (namespace was.std.common.extensions):
// only the attribute that was.droidtransfer.features.messaging's enums carry to name their members for display.
namespace was.std.common.extensions;

[AttributeUsage(AttributeTargets.Field)]
public sealed class EnumDisplayNameAttribute(string displayName) : Attribute
{
    public string DisplayName { get; } = displayName;
}
