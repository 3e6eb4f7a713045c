/*
 * Declares the service-item operations: fetching the Zalleren10 item, updating its state and
 * removing items, Bluetooth and screen-lock checks and requests, and local authentication whose
 * result comes back through the LocalAuthenticationResult handler. It also starts, stops and
 * queries a BLE background service configured by string key-value parameters.
 */
using DorneLio.Core.Entity;
using System;
using System.Collections.Generic;
using DorneLio.Core.EvtArgs;

namespace DorneLio.Core.Contracts
{
    public interface IServiceItemInteractor
    {
		EventHandler<ResponseEventArgs> LocalAuthenticationResult { get; set; }

        IServiceItem RetrieveZalleren10ServiceItem();

        void RemoveServiceItem(IServiceItem serviceItem);

		bool UpdateZalleren10ServiceState(IServiceItem serviceItem, Zalleren10ServiceState newP10State);

		void EnableBluetooth();

		bool IsBluetoothEnabled();

        bool CheckScreenLock();

        void RequestScreenLock();

        bool StartLocalAuthentication();

        bool StartBleBackgroundService(IDictionary<string, string> keyValueParameters);

        bool StopBleBackgroundService();

        bool IsBleBackgroundServiceRunning();
    }
}
