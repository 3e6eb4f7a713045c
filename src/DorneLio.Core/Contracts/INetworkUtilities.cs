/*
 * Declares the network reachability check that registration consults before sending any request.
 */
namespace DorneLio.Core.Contracts
{
    public interface INetworkUtilities
    {
        bool IsNetworkReachable();
    }
}
