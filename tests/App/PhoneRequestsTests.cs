using was.android.communication.client;
using was.android.connect.common;
using was.droidtransfer.features;
using Xunit;

namespace Tests.App;

/// <summary>
/// The two questions the app (002) puts to the phone while connected: may a feature be opened
/// (FeatureNavigationPage, before a feature loads) and does the phone ask to disconnect (MainWindow's
/// log poll). The app's pages can't run here, so the requests are sent as they send them.
/// </summary>
[Collection("StandInPhone")]
public class PhoneRequestsTests
{
    [Fact]
    public async Task PhoneRefusesAFeatureAndAsksToDisconnectOnce()
    {
        var folder = Directory.CreateTempSubdirectory("phone002-").FullName;
        File.WriteAllText(Path.Combine(folder, "device.json"), """{ "RefusedFeatures": ["Messages"] }""");
        File.WriteAllText(Path.Combine(folder, "disconnect"), "");
        var client = await StandInPhone.ConnectAsync(folder);
        try
        {
            async Task<object> FeatureSelect(EDeviceFunctionality feature) =>
                (await client.SendAsync(new AndroidRequest("client.featureselect", feature.ToString()), new RequestMode(RequestLevel.Normal, TimeSpan.FromSeconds(10)))).responseObject;
            Assert.Equal(false, await FeatureSelect(EDeviceFunctionality.Messages));
            Assert.Equal(true, await FeatureSelect(EDeviceFunctionality.Photos));

            async Task<object> WantsDisconnect() =>
                (await client.SendAsync(new AndroidRequest("device.wantsdisconnect"), RequestMode.Optional)).responseObject;
            Assert.Equal(true, await WantsDisconnect());
            Assert.Equal(false, await WantsDisconnect());
        }
        finally
        {
            client.Disconnect(true);
            Directory.Delete(folder, true);
        }
    }
}
