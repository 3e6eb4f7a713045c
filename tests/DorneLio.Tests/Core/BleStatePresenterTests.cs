using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.Presenter;
using Xunit;

namespace DorneLio.Tests.Core
{
    public class BleStatePresenterTests
    {
        /// <summary>A reader that answers each request a little later on another thread, as a radio does.</summary>
        private class TestReader : IReaderInteractor
        {
            public IReaderStateCallback ReaderDelegate { get; set; }
            public bool NeedsVerification;
            public bool DropConnection;
            public bool DropInDiscovery;
            public bool RefuseConnect;
            public AccessResult Answer = AccessResult.Permitted;
            public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();

            private void Later(Action callback) => Task.Delay(20).ContinueWith(_ => callback());

            public void Close() => Calls.Add("Close");
            public bool StartScanningForReaders() { Calls.Add("Scan"); return true; }
            public bool StopScanningForReaders() { Calls.Add("StopScan"); return true; }
            public TargetPeripheralResult IdentifyTargetPeripheral() =>
                new TargetPeripheralResult { wasPeripheralFound = true, doesRequiresVerification = NeedsVerification };
            public bool ConnectToTargetReader(Guid userCredential)
            {
                Calls.Add("Connect");
                if (RefuseConnect) return false;
                Later(DropConnection ? ReaderDelegate.PeripheralConnectionEnded : ReaderDelegate.ConnectionSucceeded);
                return true;
            }
            public void DiscoverServicesOnConnectedPeripheral() { Calls.Add("Discover"); Later(DropInDiscovery ? ReaderDelegate.PeripheralConnectionEnded : ReaderDelegate.ServicesFound); }
            public void SetupAccessStatusNotification() { Calls.Add("Notify"); Later(ReaderDelegate.NotificationConfigured); }
            public void ApplyAccessTokenToReader()
            {
                Calls.Add("Token");
                ReaderDelegate.WriteToken();
                Later(() => ReaderDelegate.PeripheralAccessRequestResultReceived(Answer));
            }
            public void ResetBle() { Calls.Add("Reset"); ReaderDelegate?.DeviceReset(); }
        }

        private class TestView : IBleViewEvents
        {
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public void BleAvailabilityChanged(bool isAvailable) => Events.Add("Available " + isAvailable);
            public void BiometricVerificationNeeded() => Events.Add("Verify");
            public void BleDeviceTransmitting() => Events.Add("Transmitting");
            public void bleConnectionEnded() => Events.Add("Ended");
            public void BleAccessResultNotified(AccessResult notifyResult) => Events.Add("Result " + notifyResult);
            public bool QueryDemoMode() => false;
        }

        private readonly TestReader _reader = new TestReader();
        private readonly TestView _view = new TestView();
        private readonly BleStatePresenter _presenter;

        public BleStatePresenterTests()
        {
            _presenter = new BleStatePresenter(Guid.NewGuid(), _reader) { UiDelegate = _view };
        }

        private static void Expect(BlockingCollection<string> seen, params string[] expected)
        {
            foreach (var item in expected)
            {
                Assert.True(seen.TryTake(out var got, 5000), $"expected {item}, got nothing");
                Assert.Equal(item, got);
            }
        }

        private void ScanAndFind()
        {
            Assert.True(_presenter.StartScanning());
            Assert.Equal(BleStates.Scanning, _presenter.CurrentState);
            _presenter.BluetoothPeripheralsFound();
        }

        [Fact]
        public void FoundReaderIsOpenedAndTheViewTold()
        {
            ScanAndFind();
            Expect(_reader.Calls, "Scan", "StopScan", "Connect", "Discover", "Notify", "Token");
            Expect(_view.Events, "Transmitting", "Result Permitted");
            Assert.Equal(BleStates.UpdatingUi, _presenter.CurrentState);
            _presenter.UserNotified();
            Assert.True(_presenter.CanStartScanning);

            // With no view to tell, the result still ends the attempt.
            var reader = new TestReader();
            var bare = new BleStatePresenter(Guid.NewGuid(), reader);
            Assert.True(bare.StartScanning());
            bare.BluetoothPeripheralsFound();
            Expect(reader.Calls, "Scan", "StopScan", "Connect", "Discover", "Notify", "Token");
            Assert.True(SpinWait.SpinUntil(() => bare.CanStartScanning, 5000), $"stuck in {bare.CurrentState}");
        }

        [Fact]
        public void VerificationConfirmedConnectsAndRefusedResets()
        {
            _reader.NeedsVerification = true;
            ScanAndFind();
            Expect(_view.Events, "Verify");
            Assert.Equal(BleStates.BiometricVerification, _presenter.CurrentState);
            _presenter.VerificationSucceeded();
            Expect(_reader.Calls, "Scan", "StopScan", "Connect");
            Expect(_view.Events, "Transmitting", "Result Permitted");

            var otherView = new TestView();
            var other = new BleStatePresenter(Guid.NewGuid(), new TestReader { NeedsVerification = true }) { UiDelegate = otherView };
            Assert.True(other.StartScanning());
            other.BluetoothPeripheralsFound();
            Expect(otherView.Events, "Verify");
            other.VerificationFailed();
            Expect(otherView.Events, "Ended");
            Assert.True(other.CanStartScanning);

            // Confirmed, but the reader cannot be reached: the attempt is reset.
            var refusing = new TestReader { NeedsVerification = true, RefuseConnect = true };
            var third = new BleStatePresenter(Guid.NewGuid(), refusing);
            Assert.True(third.StartScanning());
            third.BluetoothPeripheralsFound();
            Assert.True(SpinWait.SpinUntil(() => third.CurrentState == BleStates.BiometricVerification, 5000));
            third.VerificationSucceeded();
            Expect(refusing.Calls, "Scan", "StopScan", "Connect", "Reset");
            Assert.True(SpinWait.SpinUntil(() => third.CanStartScanning, 5000), $"stuck in {third.CurrentState}");
        }

        [Fact]
        public void ConnectionEndedWhileConnectingOrDiscoveringResets()
        {
            _reader.DropConnection = true;
            ScanAndFind();
            Expect(_reader.Calls, "Scan", "StopScan", "Connect", "Reset");
            Expect(_view.Events, "Ended");
            Assert.True(_presenter.CanStartScanning);

            // Dropped while its services are being discovered: the reader is reset, then scanning starts again.
            var reader = new TestReader { DropInDiscovery = true };
            var other = new BleStatePresenter(Guid.NewGuid(), reader);
            Assert.True(other.StartScanning());
            other.BluetoothPeripheralsFound();
            Expect(reader.Calls, "Scan", "StopScan", "Connect", "Discover", "Reset", "Scan");
        }
    }
}
