// Replaces the maker's shared text resources (was.resources.text, read by was.droidtransfer.features ImagePreviewPage
// through the alias `ristext`): only the keys the code reads, each value the plain words of its key.
namespace was.resources;

public static class text
{
    public static string MessageFilePreviewNotAvailable => "Message file preview not available";
    public static string Downloading => "Downloading";
}
