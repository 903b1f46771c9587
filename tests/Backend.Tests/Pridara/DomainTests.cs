using Domain.Entities;
using Domain.Enums;
using Xunit;

namespace Backend.Tests.Pridara;

public class DomainTests
{
    [Fact]
    public void WifiDefinition_TakesBandFromFrequencyInKhz()
    {
        var wifi = new WifiEntity
        {
            SignalStrength = -50, Ssid = "office", Bssid = "00:11:22:33:44:55", Frequency = 5180000,
            IsMetered = false, Dns = "", SubnetMask = "", Hash = 7
        };

        var definition = wifi.AsDefinition();

        Assert.Equal(WifiFrequency.S_802_11_a_h_n_ac_ax, definition.Frequency);
        Assert.Equal(WifiFrequency.S_802_11_a_h_n_ac_ax, 5100000.GetWifiFrequency());
    }
}
