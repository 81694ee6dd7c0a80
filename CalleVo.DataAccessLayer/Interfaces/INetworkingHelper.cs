/*
 * Holds one settable int, the DNS refresh timeout.
 */
namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface INetworkingHelper
    {
        int DnsRefreshTimeout { get; set; }
    }
}
