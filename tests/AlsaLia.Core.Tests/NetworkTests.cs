using System.Net;
using System.Net.Sockets;
using AlsaLia.Core.Network;

namespace AlsaLia.Core.Tests;

public class NetworkTests
{
    [Fact]
    public void Regions_AreTheThirteenTheAppNames()
    {
        // The names the demo's table and the localization table use.
        string[] names =
        [
            "Stockholm", "Frankfurt", "Ireland", "London", "Paris", "Virginia (US East)", "Ohio (US Central)",
            "Oregon (US West)", "São Paulo", "Bahrain (Middle East)", "Singapore", "Tokyo", "Sydney",
        ];
        var regions = new NetworkTester().Regions;

        Assert.Equal(names, regions.Select(r => r.Name));
        Assert.Equal(13, regions.Select(r => r.Id).Distinct().Count());
        Assert.All(regions, r => Assert.False(string.IsNullOrWhiteSpace(r.Host)));
    }

    [Fact]
    public void GetCurrentDnsServers_ReturnsOnlyIPv4()
    {
        Assert.All(new NetworkTester().GetCurrentDnsServers(), s =>
            Assert.True(IPAddress.TryParse(s, out var a) && a.AddressFamily == AddressFamily.InterNetwork, s));
    }
}
