namespace was.droidtransfer.features;

/// <summary>
/// Looks a text up by its key in the app's string resources (resw, through the Windows App SDK's
/// ResourceLoader). As XamlResourceLoader does, a key the resources don't hold gives the key itself,
/// and so does a run without the app's resources.
/// </summary>
public static class ResourceStringExtensions
{
    public static string ResourceString(this string resourceKey)
    {
        try
        {
            var text = new Microsoft.Windows.ApplicationModel.Resources.ResourceLoader().GetString(resourceKey);
            return string.IsNullOrEmpty(text) ? resourceKey : text;
        }
        catch (Exception)
        {
            return resourceKey;
        }
    }
}
