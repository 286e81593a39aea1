using Microsoft.UI.Xaml;
using was.droidtransfer.features.converters;
using was.droidtransfer.features.utilities;
using Xunit;

namespace Tests.Features009;

/// <summary>Licence and update checks, through the licence service's and the app's stand-ins.</summary>
public class LicenceAndUpdateTests
{
    [Fact]
    public void EnterpriseLicencedPartsStayHiddenWhileTheLicenceServiceRefuses()
    {
        Assert.Equal(Visibility.Collapsed, new EnterpriseModeToVisibilityConverter().Convert(null, typeof(Visibility), null, "en"));
    }

    [Fact]
    public async Task UpdateCheckFailsClosedWithoutTheAppsResources()
    {
        Assert.False(await UpdateCheck.IsUpdateAvailable());
    }
}
