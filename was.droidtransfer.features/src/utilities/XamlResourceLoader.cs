/*
 * Supplies localized strings to XAML custom resource lookups from the app's view-independent
 * ResourceLoader, returning the resource id itself when the lookup yields null.
 */
using Microsoft.UI.Xaml.Resources;
using Windows.ApplicationModel.Resources;

namespace was.droidtransfer.features.utilities
{
    public class XamlResourceLoader : CustomXamlResourceLoader
    {
        private readonly ResourceLoader resourceLoader;

        public XamlResourceLoader() => resourceLoader = ResourceLoader.GetForViewIndependentUse();

        protected override object GetResource(string resourceId, string objectType, string propertyName, string propertyType)  => resourceLoader.GetString(resourceId) ?? resourceId;
    }
}
