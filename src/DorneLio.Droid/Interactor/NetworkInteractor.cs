/*
 * Reports whether the device has an active, connected network through the connectivity service,
 * returning false when either that service or the active network info is unavailable.
 */
using Android.Content;
using Android.Net;
using DorneLio.Core.Contracts;

namespace DorneLio.Droid.Interactor
{
	public class NetworkInteractor : INetworkUtilities
	{
        private readonly Context _ctx;

        public NetworkInteractor(Context ctx)
		{
			_ctx = ctx;
		}
		
		public bool IsNetworkReachable()
		{
			var connectivityManager = _ctx.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
			if (null == connectivityManager) {
				return false;
			}
			if (null == connectivityManager.ActiveNetworkInfo) {
				return false;
			}
			return connectivityManager.ActiveNetworkInfo.IsConnected;
		}
	}
}
