/*
 * Declares the Bluetooth reader operations: scanning, connecting with a credential GUID, finding
 * the target, service discovery, status notification setup, token writing and reset. Progress is
 * reported back through the ReaderDelegate callback.
 */
using DorneLio.Core.Entity;
using System;

namespace DorneLio.Core.Contracts
{
    public interface IReaderInteractor
    {
        IReaderStateCallback ReaderDelegate { get; set; }

        void Close();

        bool StartScanningForReaders();

        bool ConnectToTargetReader(Guid userCredential);

        bool StopScanningForReaders();

        TargetPeripheralResult IdentifyTargetPeripheral();

        void SetupAccessStatusNotification();

        void DiscoverServicesOnConnectedPeripheral();

        void ApplyAccessTokenToReader();

        void ResetBle();
    }
}
