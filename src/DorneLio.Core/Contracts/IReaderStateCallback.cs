using DorneLio.Core.Presenter;

namespace DorneLio.Core.Contracts
{
	/// <summary>
	/// Used to provide a link between the presenter and the device. In the Objective-C/Swift version
	/// the presenter was the delegate and invoked methods. However, the delegate itself could not
    /// be in the same calling context as the object using the BluetoothInteractor, as it was using
    /// the delegate. To avoid messy, but necessary one liners in the presenter, this class keeps track of
    /// the state of the Bluetooth connection (and many other factors per request) - and will help
    /// re-establish the state
	/// </summary>
	public interface IReaderStateCallback
	{
        void BluetoothAvailabilityUpdated(bool isBluetoothAvailable);

        void BluetoothPeripheralsFound();

		/// <summary>
		/// biometricVerificationRequired tells the receiver whether to ask for verification before
		/// connecting.
		/// </summary>
		void PeripheralReadyToConnect(bool biometricVerificationRequired);

        void ConnectionSucceeded();

		/// <summary>
		/// Counterpart to ServicesFound for when service discovery on the connected peripheral does
		/// not succeed.
		/// </summary>
		void DiscoveryFailed();		

		void ServicesFound();

		void NotificationConfigured();

		void WriteToken();

        void PeripheralAccessRequestResultReceived(AccessResult requestOutcome);

		void PeripheralConnectionEnded();

        void ConnectionFailed();

        void DeviceReset();
	}
}
