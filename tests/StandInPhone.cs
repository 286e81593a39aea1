using was.android.communication.client;
using Xunit;

namespace Tests;

/// <summary>
/// Connects a client to the stand-in phone kept in a folder, as the connection page connects to a
/// phone. STANDIN_PHONE_DIR is process-wide: tests that call this belong to [Collection("StandInPhone")].
/// </summary>
internal static class StandInPhone
{
    public static async Task<AndroidClient> ConnectAsync(string folder)
    {
        var previous = Environment.GetEnvironmentVariable("STANDIN_PHONE_DIR");
        Environment.SetEnvironmentVariable("STANDIN_PHONE_DIR", folder);
        try
        {
            var client = new AndroidClient();
            Assert.True(await client.AttemptLoopbackConnect());
            return client;
        }
        finally
        {
            Environment.SetEnvironmentVariable("STANDIN_PHONE_DIR", previous);
        }
    }
}
