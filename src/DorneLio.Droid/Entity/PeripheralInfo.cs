/*
 * Plain data holder for one Bluetooth peripheral: advertised UUIDs, device, GATT handle and signal
 * strength.
 */
using Android.Bluetooth;
using Android.OS;

namespace DorneLio.Droid.Entity
{
    public class PeripheralInfo
    {
        public ParcelUuid[] advertisements;
        public BluetoothDevice remoteDevice;
        public BluetoothGatt gattInfo;
        public int signalStrength;
        public bool requiresVerification;
        public byte[] rAndA;
    }
}
