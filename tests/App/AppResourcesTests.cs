using System.Reflection;
using System.Resources;
using Xunit;

namespace Tests.App;

/// <summary>
/// The app's own resources (002). Its assembly is not run here (its start-up needs the Windows App
/// SDK), so they are read from it by the name its Properties.Strings reads them under.
/// </summary>
public class AppResourcesTests
{
    private static readonly ResourceManager Strings = new("droid_transfer.Properties.Strings", Assembly.Load("droid_transfer"));

    [Fact]
    public void LinksAreAbsoluteUrlsUnderTheVendorsHost()
    {
        // Buy now, the connection help links and the update page each make a Uri of one of these.
        foreach (var key in new[] { "PurchaseUrl", "SupportUrl", "USBConnectionHelpUrl", "WiFiConnectionHelpUrl" })
            Assert.Equal("www.software-vendor.example", new Uri(Strings.GetString(key)!).Host);
    }
}
