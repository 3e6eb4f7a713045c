/*
 * Enumerates settings identifiers, with Unassigned as the default zero value.
 */
namespace DorneLio.Core.Contracts
{
    public enum SettingsKeys
    {
        Unassigned,
        LocalDeviceId,
        Zalleren10Credential,
		BleInBackground,
        LightColourTheme
    }
}
