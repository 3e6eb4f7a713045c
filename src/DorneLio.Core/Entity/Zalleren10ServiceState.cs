/*
 * Enumerates the states a Zalleren10 service item can show, from ready and Bluetooth off through
 * authentication to access outcomes.
 */
namespace DorneLio.Core.Entity
{
    public enum Zalleren10ServiceState
    {
        Unassigned,
        Ready,
        BluetoothOff,
        AccessTimedOut,
        AuthenticationRequired,
        AuthenticationSucceeded,
        AuthenticationFailed,
        Connecting,
        AccessDenied,
        AccessGranted,
        SetScreenLock
    }
}
