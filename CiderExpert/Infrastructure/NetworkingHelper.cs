using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.Infrastructure
{
    public class NetworkingHelper : INetworkingHelper
    {
        // DNS cache lifetime in ms; CEHttpClient sets 0 after a network timeout and restores it after a success
        public int DnsRefreshTimeout { get; set; } = 120000;
    }
}
