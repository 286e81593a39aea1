using System.IO.IsolatedStorage;
using was.droidtransfer.features;
using Xunit;

namespace Tests.Features;

/// <summary>The trial quota (App() starts it with {"media": 100}); it lives in the machine's isolated store.</summary>
[Collection(nameof(TokenAllowance))]
public class TokenAllowanceTests
{
    [Fact]
    public void QuotaAllowsUpToItsCountThenRefusesAndRefillsOnANewVersion()
    {
        using (var store = IsolatedStorageFile.GetMachineStoreForApplication())
        {
            foreach (var file in new[] { "tokendictionary", "tokenversion" })
                if (store.FileExists(file)) store.DeleteFile(file);
        }

        TokenAllowance.Initilaize(new Dictionary<string, int> { ["media"] = 2 });
        Assert.True(TokenAllowance.IsAllowedForKey("media", 2));
        Assert.False(TokenAllowance.IsAllowedForKey("media", 3));
        TokenAllowance.DecrementCountForKey("media", 1);
        TokenAllowance.DecrementCountForKey("media", 1);
        Assert.False(TokenAllowance.IsAllowedForKey("media"));

        // A restart of the same version keeps the spent quota.
        TokenAllowance.Initilaize(new Dictionary<string, int> { ["media"] = 2 });
        Assert.False(TokenAllowance.IsAllowedForKey("media"));

        // A stored version older than the running one (an app update) refills it.
        using (var store = IsolatedStorageFile.GetMachineStoreForApplication())
        using (var writer = new StreamWriter(store.OpenFile("tokenversion", FileMode.Truncate, FileAccess.Write)))
            writer.WriteLine("0.0.0.1");
        TokenAllowance.Initilaize(new Dictionary<string, int> { ["media"] = 2 });
        Assert.Equal(2, TokenAllowance.GetAllowanceForKey("media"));
    }
}
