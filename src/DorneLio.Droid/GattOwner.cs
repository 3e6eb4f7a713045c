/*
 * Contract for an object that can restart its GATT connection handling.
 */
namespace DorneLio.Droid {
	public interface GattOwner {
		void GattRestart();
	}
}
