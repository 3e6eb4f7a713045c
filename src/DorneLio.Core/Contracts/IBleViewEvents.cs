using DorneLio.Core.Entity;
using DorneLio.Core.Presenter;

namespace DorneLio.Core.Contracts
{
	/// <summary>
	/// Callbacks from the BLE flow to the view. QueryDemoMode is the only member that hands a value
	/// back to the caller; the rest only notify.
	/// </summary>
	public interface IBleViewEvents
	{
		/// <summary>
		/// Invoked to tell the view to update itself due to a change in the access status of Bluetooth.
		/// </summary>
		/// <param name="isAvailable">If set to <c>true</c> bluetooth is available.</param>
		void BleAvailabilityChanged(bool isAvailable);

		/// <summary>
		/// Biometric verification is required for the user before proceeding
		/// </summary>
		void BiometricVerificationNeeded();

		/// <summary>
		/// Signals the interactor that a Bluetooth peripheral reached connected state
		/// </summary>
		void BleDeviceTransmitting();

		/// <summary>
		/// Called when the peripheral disconnects for any reason.
        /// Basically this is now invoked when the connection closes
		/// </summary>
        void bleConnectionEnded();

        /// <summary>
        /// Instructs the view to display the result obtained from the reader
        /// </summary>
        void BleAccessResultNotified(AccessResult notifyResult);

		/// <summary>
		/// Requests the demo mode flag from the IBleInteractor implementer for use in BLE iterations
		/// </summary>
		/// <returns><c>true</c> if this instance is in demo mode; otherwise, <c>false</c>.</returns>
		bool QueryDemoMode();
	}
}
