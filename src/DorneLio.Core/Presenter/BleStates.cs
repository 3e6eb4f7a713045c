/*
 * Enumerates the stages of a BLE reader access attempt: scanning, biometric verification,
 * connecting, service discovery, notification setup, token building, awaiting the result, updating
 * the UI and resetting.
 */
using DorneLio.Core.Contracts;
using DorneLio.Core.EvtArgs;
using DorneLio.Core.Router;
using DorneLio.Core.Entity;

namespace DorneLio.Core.Presenter
{
    public enum BleStates
    {
        Unassigned,
        Scanning,
		BiometricVerification,
        Connecting,
        ServiceDiscovery,
        SettingUpStatusNotification,
        BuildingToken,
        AwaitingResult,
        UpdatingUi,
		Resetting
    }
}
