/*
 * Contract for a feature page: it names its feature, raises an event when load status changes, and
 * loads or unloads untyped data.
 */
using Microsoft.UI.Xaml;

namespace was.droidtransfer.features;

public interface IFeaturePage
{
    EDeviceFunctionality FeatureType { get; }
    EFeatureLoadStatus FeatureLoadStatus { get; }

    event EventHandler<EDeviceFunctionality?> OnFeatureLoadStatusChanged;
    
    void LoadFeatureData(object dataExtract);
    void UnloadFeatureData();

    /// <summary>
    /// Write-only, so callers can show or hide the page but not read its visibility.
    /// </summary>
    Visibility PageVisibility { set; }
    string PageTitle { get; set; }
}
