/*
 * Feeds a table of service items to the UI and forwards Bluetooth, screen-lock, authentication and
 * background-service requests to the service item interactor. The item list is rebuilt from the
 * ServiceType enum: each value is mapped to an item from the interactor, and Unassigned values are
 * skipped. It also maps each Zalleren10 service state to the icon names and colours used to draw
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.EvtArgs;

namespace DorneLio.Core.Presenter
{
	public class ServiceItemsPresenter
	{
		/// <summary>
		/// A settable property, not an event: assigning it replaces any earlier handler, and
		/// RequestSecureAccess needs it set.
		/// </summary>
		public System.EventHandler<ResponseEventArgs> LocalAuthenticationResult { get; set; }

		/// <summary>
		/// Column positions within each row of _p10ServiceIconSet.
		/// </summary>
		public const int IosIconLightIdx = 0, AndroidIconIdx = 2, IosIconDarkIdx = 4,
					PresentationColourIdx = 1, InkColourLightScheme = 3;
		private readonly Dictionary<Zalleren10ServiceState, string[]> _p10ServiceIconSet =
			new Dictionary<Zalleren10ServiceState, string[]>
			{
				{Zalleren10ServiceState.AccessDenied, new [] {"DeniedLight", "0xd23f36", "ic_cross", "0xd23f36", "DeniedDark"}},
				{Zalleren10ServiceState.Ready, new [] {"SmartKeyLight", "0x56aa1c", "ic_key", "0x56aa1c", "SmartKeyDark"}},
				{Zalleren10ServiceState.AccessGranted, new [] { "GreenTickLight", "0x56aa1c", "ic_whitetick", "0x56aa1c", "GreenTickDark"}},
				{Zalleren10ServiceState.AccessTimedOut, new [] { "TimeoutLight", "0xd23f36", "ic_timeout", "0xd23f36", "TimeoutDark"}},
				{Zalleren10ServiceState.BluetoothOff, new [] { "BluetoothLight", "0xffffff", "ic_bluetooth", "0x0064ea", "BluetoothLight"}},
				{Zalleren10ServiceState.Connecting, new [] { "SmartKeyLight", "0x56aa1c", "ic_key", "0x56aa1c", "SmartKeyDark"}},
				{Zalleren10ServiceState.SetScreenLock, new [] { "SettingsVisualLight", "0x0064ea", "ic_settings", "0x0064ea", "SettingsDark"} }
			};


		private IServiceItemInteractor _servicesInteractor;
		private IServiceItem[] _serviceItems;

		public ServiceItemsPresenter (IServiceItemInteractor serviceInteractor)
		{
			_servicesInteractor = serviceInteractor;
			// Forwards authentication results from the interactor to whichever handler is set at
			// that moment, with this presenter as sender.
			_servicesInteractor.LocalAuthenticationResult += ((object sender, ResponseEventArgs e) => {
				LocalAuthenticationResult?.Invoke (this, e);
			});
		}

		public void RefreshServiceItems()
		{
			var retItems = new List<IServiceItem> ();
		
			foreach( var serviceEntry in Enum.GetValues( typeof( Core.Contracts.ServiceType ) ).Cast<Core.Contracts.ServiceType>())
			{
				IServiceItem currentItem = new EmptyServiceItem ();
				switch (serviceEntry)
				{
					case ServiceType.Unassigned:
						continue;
					// Zalleren10Credential is the only type with a source. Any other value keeps
					// an EmptyServiceItem and is added only if its ServiceItemType is not
					// Unassigned.
					case ServiceType.Zalleren10Credential: currentItem = _servicesInteractor.RetrieveZalleren10ServiceItem ();
						break;
				}
			
				if (currentItem.ServiceItemType != ServiceType.Unassigned)
				{
					retItems.Add (currentItem);
				}
			}
		
		_serviceItems = retItems.ToArray ();

		}

		public IServiceItem GetItemAtRow(int rowIdx)
		{
			// Loads the list on first access only; afterwards rows come from the last refresh.
			if (_serviceItems == null)
			{
				RefreshServiceItems ();
			}

			if (rowIdx >= _serviceItems.Length) {
				// Rows past the end yield an EmptyServiceItem rather than throwing.
				return new EmptyServiceItem ();
			}

			return _serviceItems[rowIdx];

		}

		public int GetServiceItemCount()
		{
			// Refreshes on every call, so the row count and the later GetItemAtRow reads come from
			// the same list.
			RefreshServiceItems ();
			return _serviceItems.Length;
		}

		public bool UpdateP10ServiceState(IServiceItem serviceItem, Zalleren10ServiceState newState)
		{
			return _servicesInteractor.UpdateZalleren10ServiceState (serviceItem, newState);
		}

		public void RemoveServiceItem (IServiceItem serviceItem)
		{
			_servicesInteractor.RemoveServiceItem (serviceItem);
		}

		public void EnableBluetooth ()
		{
			_servicesInteractor.EnableBluetooth ();
		}

		public bool IsBluetoothEnabled()
		{
			return _servicesInteractor.IsBluetoothEnabled ();
		}

		public bool HasScreenLock()
		{
			return _servicesInteractor.CheckScreenLock ();
		}

		public void RequestScreenLock ()
		{
			_servicesInteractor.RequestScreenLock ();
		}

		public bool RequestSecureAccess()
		{
			// Authentication is not started when no handler is set, and false is returned.
			if (LocalAuthenticationResult == null) {
				return false;
			} else {
				return _servicesInteractor.StartLocalAuthentication ();
			}
		}

		public bool StartBleBackgroundService( IDictionary<string,string> propertyBag)
		{
			return _servicesInteractor.StartBleBackgroundService (propertyBag);
		}

		public bool StopBleBackgroundService()
		{
			return _servicesInteractor.StopBleBackgroundService ();
		}

		public bool IsBleBackgroundServiceRunning()
		{
			return _servicesInteractor.IsBleBackgroundServiceRunning ();
		}

		//0 ios light icon - 1 presentation colour - 2 android icon - 3 ink colour - 4 ios dark icon
		 public string[] GetPresentationForP10ServiceState( Zalleren10ServiceState state )
		{
			if (_p10ServiceIconSet.ContainsKey (state)) {
				return _p10ServiceIconSet [state];
			} 
			// States missing from the table fall back to the Ready row.
			return _p10ServiceIconSet [Zalleren10ServiceState.Ready];
		}


	}
}
