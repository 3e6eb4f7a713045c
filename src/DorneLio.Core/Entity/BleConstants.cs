/*
 * Holds the values a Bluetooth reader is recognised and addressed by: manufacturer code, service
 * and characteristic UUIDs, a minimum signal strength, and the credential preference key.
 */
namespace DorneLio.Core.Entity
{
    public static class BleConstants
    {
        public static byte[] ZallerenManufacturerCode = {0x96,0x01};
		public const string ZallerenReaderServiceId = "FEA4";
		public const string ZallerenReaderAccessStatusCharacteristic = "2aa2f6ae-5850-4204-bf99-2593c86e5dd4";
		public const string ZallerenReaderRAndACharacteristic = "2aa2f6ae-5851-4204-bf99-2593c86e5dd4";
		public const string ZallerenReaderTokenCharacteristic = "2aa2f6ae-5852-4204-bf99-2593c86e5dd4";
		public const int MinimumAcceptableRssi = -90;
		public const string P10CredentialKey = "Zalleren10Credential";
    }
}
