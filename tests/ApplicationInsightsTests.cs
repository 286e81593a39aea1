using System.Reflection;
using was.azure.applicationinsights;
using Xunit;

namespace Tests;

/// <summary>Telemetry's client and consent are process-wide and every worker reports through them: run alone.</summary>
[CollectionDefinition(nameof(ApplicationInsights), DisableParallelization = true)]
public class TelemetryCollection;

[Collection(nameof(ApplicationInsights))]
public class ApplicationInsightsTests
{
    private const string LocalConnection = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=https://127.0.0.1/;";

    private static object? Client() =>
        typeof(ApplicationInsights).GetField("_telementryClient", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    [Fact]
    public async Task TelemetryIsHeldBackWhileConsentIsOff()
    {
        try
        {
            ApplicationInsights.AllowAnalytics = false;
            ApplicationInsights.Initializer(LocalConnection);
            Assert.Null(Client());

            // With consent, the same endpoint on this machine answers and a client is made.
            ApplicationInsights.AllowAnalytics = true;
            ApplicationInsights.Initializer(LocalConnection);
            Assert.NotNull(Client());
        }
        finally
        {
            await ApplicationInsights.CloseAsync();
        }
    }
}
