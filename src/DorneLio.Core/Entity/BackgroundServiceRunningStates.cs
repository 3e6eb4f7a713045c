/*
 * Enumerates states a BLE background service can report, from stopping and running to access
 * outcomes.
 */
namespace DorneLio.Core.Contracts
{
    public enum BackgroundServiceRunningStates
    {
        Unassigned,
        Stopping,
        Stopped,
        Running,
        VerificationRequired,
        BleChipIsTransmitting,
        NotifyAccessPermitted,
        NotifyAccessDenied
    }
}
