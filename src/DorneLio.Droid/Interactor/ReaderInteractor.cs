/*
 * Runs the phone side of a BLE reader exchange and reports each stage to an IReaderStateCallback.
 * The stages are: scan for peripherals advertising one service, pick the strongest, connect over
 * GATT, read the rAndA characteristic, enable access-status notifications, and write a token built
 * from rAndA and the user credential. ScanCallbackHandler appends each usable advertisement to
 * _peripheralsFound. BleGattCallbackHandler forwards Android GATT events into lambdas that act on
 * the entry at _targetPeripheralIdx, so the public steps assume IdentifyTargetPeripheral has
 * chosen one. Scan starts are spaced using BleScanManager's last-start time, and any failed GATT
 * status tears the whole stack down through GattErrorCrash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Java.Util;
using NLog;
using Android.Runtime;
using Android.OS;
using DorneLio.Core.Entity;
using DorneLio.Core.Presenter;
using DorneLio.Core.Contracts;
using DorneLio.Droid.Entity;
using DorneLio.Core.Interactor;

namespace DorneLio.Droid.Interactor
{
    /// <summary>
    /// Holds one adapter, one scan callback and one GATT callback at a time. The callbacks are
    /// created in BuildBleManager and cleared by Close or GattErrorCrash, after which
    /// StartScanningForReaders returns false until BuildBleManager runs again.
    /// </summary>
    public class ReaderInteractor : IReaderInteractor
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed to ScanSettings.Builder.SetNumOfMatches when the scan is configured.
        /// </summary>
        private const int MATCH_NUM_MAX_ADVERTISEMENT = 3;
        /// <summary>
        /// Minimum gap between scan starts, measured from BleScanManager.GetLastScan. A request
        /// 2000 ms after the last start is deferred by the remaining 4000 ms.
        /// </summary>
        private const double MinimumScanStartIntervalMs = 6000;

        private Context _ctx;
        private BluetoothAdapter _bleCentralController;
        /// <summary>
        /// Makes BluetoothPeripheralsFound fire only on the first result of each scan;
        /// StartScanningForReaders sets it back to false.
        /// </summary>
        private bool _discoveryNotified;
        /// <summary>
        /// Stored by ConnectToTargetReader and consumed later by ApplyAccessTokenToReader when the
        /// token is built.
        /// </summary>
        private Guid _userCredential;
        private IReaderStateCallback _readerDelegate;
        /// <summary>
        /// Positions inside _requestedCharacteristicIds, fixed at 0, 1 and 2 when the list is first
        /// filled. The GATT lambdas index with them, so they rely on StartScanningForReaders having
        /// filled the list.
        /// </summary>
        private int _accessStatusIdx;
        private int _rAndAIdx;
        private int _accessTokenIdx;
        /// <summary>
        /// Last known adapter enabled state, reported to each delegate assigned through
        /// ReaderDelegate.
        /// </summary>
        private bool _currentAvailability;
        /// <summary>
        /// Static, so it is shared by every instance. Non-null means a deferred scan start is
        /// pending; StartScanningForReaders uses it to refuse a second deferral, and
        /// StopScanningForReaders cancels it.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource = null;
        private GattFailureListener _failureListener;

        /// <summary>
        /// Used both as the scan filter and to look up the service on a connected GATT client.
        /// </summary>
        private readonly Java.Util.UUID ZallerenReaderServiceId = UUID.FromString("0000FEA4-0000-1000-8000-00805F9B34FB");
        private readonly Java.Util.UUID NotificationDescriptor = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// Filled once on the first scan start; the three index fields point into it.
        /// </summary>
        private readonly List<UUID> _requestedCharacteristicIds = new List<UUID>();
        /// <summary>
        /// Every advertisement the scan callback delivers is appended, so one device can appear
        /// several times. The list is cleared when a new scan starts and on reset.
        /// </summary>
        private readonly List<PeripheralInfo> _peripheralsFound = new List<PeripheralInfo>();
        /// <summary>
        /// -1 means no target is chosen. IdentifyTargetPeripheral sets it, and it returns to -1
        /// whenever the list is cleared; the GATT lambdas ignore events while it is -1.
        /// </summary>
        private int _targetPeripheralIdx = -1;

        public ReaderInteractor(Context ctx)
        {
            BuildBleManager(ctx);
        }

        /// <summary>
        /// The setter refreshes availability from the adapter when one exists, then reports it at
        /// once so a new delegate learns the current state. Assigning null, as Close does, reports
        /// nothing.
        /// </summary>
        public IReaderStateCallback ReaderDelegate
        {
            get => _readerDelegate;
            set
            {
                _readerDelegate = value;
                if (_bleCentralController != null)
                {
                    _currentAvailability = _bleCentralController.IsEnabled;
                }

                _readerDelegate?.BluetoothAvailabilityUpdated(_currentAvailability);
            }
        }

        /// <summary>
        /// Reads the adapter from the system BluetoothManager and creates each callback only if it
        /// is not already set, so a repeat call keeps existing handlers. If the service is absent
        /// it returns before storing the context, leaving the adapter null so later scans return
        /// false.
        /// </summary>
        public void BuildBleManager(Context ctx)
        {
            var bleManager = ctx.GetSystemService(Context.BluetoothService) as BluetoothManager;
            if (bleManager == null)
            {
                _logger.Debug("No Bluetooth Service obtained on this device.");
                return;
            }

            _ctx = ctx;
            _bleCentralController = bleManager.Adapter;

            if (_bleCentralController == null)
            {
                _currentAvailability = false;
                ReaderDelegate?.BluetoothAvailabilityUpdated(false);
                return;
            }

            // When called from the constructor no delegate is set yet, so this report only reaches
            // a delegate on a later call.
            ReaderDelegate?.BluetoothAvailabilityUpdated(_bleCentralController.IsEnabled);
            // _currentAvailability is only ever set false here; a true value comes from the
            // ReaderDelegate setter reading IsEnabled.
            if (_bleCentralController.IsEnabled == false)
            {
                _currentAvailability = false;
            }

            if (_scanningCallback == null)
            {
                // Appends every result, duplicates included, and tells the delegate only about the
                // first result since the scan began.
                _scanningCallback = new ScanCallbackHandler(prph => {
                    _logger.Debug($"RSSI: {prph.signalStrength}");
                    _peripheralsFound.Add(prph);
                    if (!_discoveryNotified)
                    {
                        ReaderDelegate?.BluetoothPeripheralsFound();
                        _discoveryNotified = true;
                    }
                });
            }

            if (_gattCallback == null)
            {
                // Six lambdas in constructor order: connection state, services discovered,
                // characteristic read, descriptor written, characteristic changed, and GATT
                // failure.
                _gattCallback = new BleGattCallbackHandler(
                    (isConnected, gatt) => {

                        // Events can arrive after a reset has cleared the list; returning here
                        // keeps the lambda from indexing an empty list.
                        if (_targetPeripheralIdx < 0) return;

                        var current = _peripheralsFound[_targetPeripheralIdx];
                        current.gattInfo = gatt;

                        if (isConnected)
                        {
                            ReaderDelegate?.ConnectionSucceeded();
                        }
                        else
                        {
                            _logger.Debug("New connection state - Device disconnected.");
                            ReaderDelegate?.PeripheralConnectionEnded();
                        }
                    },
                    (status, gatt) => {

                        if (_targetPeripheralIdx < 0) return;

                        if (status != GattStatus.Success)
                        {
                            _logger.Debug("Failed when discovering characteristics");
                            GattErrorCrash();
                            return;
                        }

                        _peripheralsFound[_targetPeripheralIdx].gattInfo = gatt;
                        // After discovery, the next step is reading the rAndA characteristic,
                        // whose result arrives in the read lambda. If the service is missing the
                        // chain stops silently with no delegate call.
                        var service = gatt.GetService(ZallerenReaderServiceId);
                        if (service == null) return;
                        
                        var characteristic = service.GetCharacteristic(_requestedCharacteristicIds[_rAndAIdx]);
                        var readReqResult = gatt.ReadCharacteristic(characteristic);

                        // A refused read request closes the connection and ends the session from
                        // the delegate's point of view.
                        if (!readReqResult)
                        {
                            gatt.Close();
                            ReaderDelegate?.PeripheralConnectionEnded();
                        }
                    },
                    (status, gatt, chr) => {

                        if (_targetPeripheralIdx < 0) return;

                        var peripheral = _peripheralsFound[_targetPeripheralIdx];

                        if (status != GattStatus.Success)
                        {
                            _logger.Debug("Failed when reading characteristics");
                            GattErrorCrash();
                            return;
                        }

                        // Only the rAndA read is expected here. Its bytes are stored on the
                        // peripheral, and ServicesFound lets the delegate move on to notification
                        // setup.
                        if (chr.Uuid.Equals(_requestedCharacteristicIds[_rAndAIdx]))
                        {
                            peripheral.rAndA = chr.GetValue();
                            ReaderDelegate?.ServicesFound();
                        }

                        peripheral.gattInfo = gatt;
                    },
                    () => {

                        // Reached when a descriptor write succeeds, which follows the write made
                        // in SetupAccessStatusNotification.
                        ReaderDelegate?.NotificationConfigured();
                    },
                    (gatt, chr) => {

                        // Only access-status changes are interpreted. An empty value gives Denied,
                        // first byte 1 gives Permitted, 2 gives Denied, and any other byte leaves
                        // Unspecified; for example [2, 9] gives Denied.
                        if (chr.Uuid.Equals(_requestedCharacteristicIds[_accessStatusIdx]))
                        {
                            var chrData = chr.GetValue();

                            var accessResult = AccessResult.Unspecified;

                            if (chrData.Length == 0) accessResult = AccessResult.Denied;
                            else switch (chrData[0])
                            {
                                case 1:
                                    accessResult = AccessResult.Permitted;
                                    break;
                                case 2:
                                    accessResult = AccessResult.Denied;
                                    break;
                            }

                            ReaderDelegate?.PeripheralAccessRequestResultReceived(accessResult);
                        }

                        // The connection is closed after any characteristic change, access status
                        // or not, so one notification ends the session.
                        gatt.Close();
                    },
                    (status) => {
                        // Reached from every status-bearing GATT callback when the status is not
                        // Success, and tears BLE down through GattErrorCrash.
                        if (status != GattStatus.Success)
                        {
                            GattErrorCrash();
                        }
                    }
                );
            }

            if (_bleCentralController.IsEnabled)
            {
                _logger.Debug($"Bluetooth enabled. Scan mode: {_bleCentralController.ScanMode}");
            }
            else
            {
                _logger.Debug("Bluetooth not available.");
            }
        }

        /// <summary>
        /// Reset first so open connections close and the list empties while the adapter still
        /// exists. Then the adapter, both callbacks and the delegate are dropped, so
        /// BuildBleManager must run before the instance is used again.
        /// </summary>
        public void Close()
        {
            ResetBle();

            if (_bleCentralController != null)
            {
                _bleCentralController.Dispose();
                _bleCentralController = null;
                _scanningCallback = null;
            }

            _gattCallback = null;
            ReaderDelegate = null;
        }

        /// <summary>
        /// Returns false only when the adapter is missing or disabled or the callbacks are not
        /// built. It returns true when the scan starts at once, when it is deferred, and when a
        /// deferred start is already pending.
        /// </summary>
        public bool StartScanningForReaders()
        {
            _logger.Debug("Received request to start scanning.");

            if (_bleCentralController == null)
            {
                _logger.Error("BLE controller not available.");
                return false;
            }

            if (_bleCentralController.IsEnabled == false) {
                _logger.Error("BLE controller not enabled.");
                return false;
            }

            if (_scanningCallback == null)
            {
                _logger.Error("Callbacks not set up.");
                return false;
            }

            // Clearing also resets the target index, so an index chosen in an earlier scan cannot
            // point into the new results.
            if (_peripheralsFound.Any()) {
                _peripheralsFound.Clear();
                _targetPeripheralIdx = -1;
            }

            _discoveryNotified = false;

            // The order of these Add calls is what makes the index values 0, 1 and 2 correct.
            if (!_requestedCharacteristicIds.Any())
            {
                _requestedCharacteristicIds.Add(UUID.FromString(BleConstants.ZallerenReaderAccessStatusCharacteristic));
                _accessStatusIdx = 0;
                _requestedCharacteristicIds.Add(UUID.FromString(BleConstants.ZallerenReaderRAndACharacteristic));
                _rAndAIdx = 1;
                _requestedCharacteristicIds.Add(UUID.FromString(BleConstants.ZallerenReaderTokenCharacteristic));
                _accessTokenIdx = 2;
            }

            //Set up Bluetooth scan filters & parameters
            var serviceParcelUuid = new ParcelUuid(ZallerenReaderServiceId);

            var singleSrvScanBuilder = new ScanFilter.Builder();
            singleSrvScanBuilder.SetServiceUuid(serviceParcelUuid);
            var singleSrvScan = singleSrvScanBuilder.Build();

            ScanFilter[] filterSet = { singleSrvScan };

            var scanSettingsBuilder = new ScanSettings.Builder();
            scanSettingsBuilder.SetNumOfMatches(MATCH_NUM_MAX_ADVERTISEMENT);
            scanSettingsBuilder.SetCallbackType(ScanCallbackType.AllMatches);
            scanSettingsBuilder.SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency);

            var settings = scanSettingsBuilder.Build();
            var scanner = _bleCentralController.BluetoothLeScanner;

            //Ensure throttle is not exceeded: app should not start more than 5 scans in a 30 second period
            //https://developer.android.com/guide/topics/connectivity/bluetooth-le.html#find
            var intervalSinceLastScanMs = (DateTimeOffset.Now - BleScanManager.GetLastScan()).TotalMilliseconds;

            // Compares against the 6000 ms minimum; the scan starts now only if at least that long
            // has passed since the last recorded start.
            if (intervalSinceLastScanMs >= MinimumScanStartIntervalMs)
            {
                //We are allowed to start a scan. If we are already scanning, stop the scan first to prevent errors.
                if (BleScanManager.HasStartedScanning)
                {
                    scanner.StopScan(_scanningCallback);
                    BleScanManager.DidStopScan();
                }

                scanner.StartScan(filterSet, settings, _scanningCallback);
                BleScanManager.DidStartScan();
                _logger.Debug("Scan started...");
            }
            else
            {
                //Wait for the remaining interval to start scanning.
                if (_cancellationTokenSource != null)
                {
                    // A start is already scheduled, so this request folds into it and still
                    // reports success.
                    _logger.Error("There is already a scan starting soon");
                    return true;
                }

                // Remaining wait; 1500 ms since the last start gives 6000 - 1500 = 4500 ms.
                var delay = Convert.ToInt32(MinimumScanStartIntervalMs - intervalSinceLastScanMs);
                _logger.Debug($"Waiting {delay} ms before next scan to avoid the system cancelling our request.");

                _cancellationTokenSource = new CancellationTokenSource();
                // The continuation runs after the delay on a thread-pool thread, reusing the
                // scanner, filters and settings built by this call.
                Task.Delay(delay, _cancellationTokenSource.Token).ContinueWith((t) =>
                {
                    // ContinueWith without options also runs when the delay is cancelled. This
                    // branch disposes and clears the shared source so a later call can schedule a
                    // new deferred start.
                    if (t.IsCanceled || _cancellationTokenSource.IsCancellationRequested)
                    {
                        _cancellationTokenSource?.Dispose();
                        _cancellationTokenSource = null;
                        return;
                    }
                    if (BleScanManager.HasStartedScanning)
                    {
                        scanner.StopScan(_scanningCallback);
                        BleScanManager.DidStopScan();
                    }

                    scanner.StartScan(filterSet, settings, _scanningCallback);
                    BleScanManager.DidStartScan();
                    
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;

                    _logger.Debug("Scan started...");
                });
            }

            return true;
        }

        /// <summary>
        /// Opens a GATT connection to the chosen target with autoConnect false; the outcome arrives
        /// later through the connection-state lambda. With no delegate it stores the credential but
        /// does not connect, and returns false.
        /// </summary>
        public bool ConnectToTargetReader(Guid userCredential)
        {
            _userCredential = userCredential;

            if (ReaderDelegate == null)
            {
                return false;
            }

            //Fetch local GATT info reference
            var target = _peripheralsFound[_targetPeripheralIdx];
            target.gattInfo = target.remoteDevice.ConnectGatt(_ctx, false, _gattCallback);
            return true;
        }
        
        /// <summary>
        /// Cancels any pending deferred start and stops the active scan, always returning true. It
        /// reads the adapter directly, so it needs BuildBleManager to have set one.
        /// </summary>
        public bool StopScanningForReaders()
        {
            _cancellationTokenSource?.Cancel();
            var scanner = _bleCentralController.BluetoothLeScanner;
            scanner.StopScan(_scanningCallback);
            BleScanManager.DidStopScan();

            return true;
        }

        /// <summary>
        /// Chooses the entry with the highest RSSI, keeping the first on ties: for -70, -55, -55
        /// the target is index 1. When a target exists, it stops scanning and tells the delegate
        /// whether that peripheral needs verification.
        /// </summary>
        public TargetPeripheralResult IdentifyTargetPeripheral()
        {
            var maxSignal = -999;

            for (var i = 0; i < _peripheralsFound.Count; i++)
            {
                if (_peripheralsFound[i].signalStrength > maxSignal)
                {
                    maxSignal = _peripheralsFound[i].signalStrength;
                    _targetPeripheralIdx = i;
                }
            }

            var requiresVerification = false;

            if (_targetPeripheralIdx >= 0)
            {
                var stopResult = StopScanningForReaders();
                if (!stopResult) _logger.Debug("Failed to stop scan.");
                requiresVerification = _peripheralsFound[_targetPeripheralIdx].requiresVerification;
                ReaderDelegate?.PeripheralReadyToConnect(_peripheralsFound[_targetPeripheralIdx].requiresVerification);
            }

            return new TargetPeripheralResult {
                doesRequiresVerification = requiresVerification,
                wasPeripheralFound = _targetPeripheralIdx >= 0
            };
        }

        /// <summary>
        /// Turns on local notification delivery for the access-status characteristic, then writes
        /// the enable value to its descriptor. Success surfaces as NotificationConfigured through
        /// the descriptor-write lambda. It needs a connected target whose services were discovered.
        /// </summary>
        public void SetupAccessStatusNotification()
        {
            var targetPeripheral = _peripheralsFound[_targetPeripheralIdx];
            var gatt = targetPeripheral.gattInfo;
            var service = gatt.GetService(ZallerenReaderServiceId);
            var chr = service.GetCharacteristic(_requestedCharacteristicIds[_accessStatusIdx]);
            chr.WriteType = GattWriteType.Default;

            // Either failure below ends the session for the delegate but leaves the GATT
            // connection open.
            var setStatRes = gatt.SetCharacteristicNotification(chr, true);

            if (setStatRes == false)
            {
                _logger.Debug("Could not configure notification enable for the Access Status.");
                ReaderDelegate?.PeripheralConnectionEnded();
                return;
            }

            var notificationDescriptor = chr.GetDescriptor(NotificationDescriptor);
            notificationDescriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
            var writeDescriptorResult = gatt.WriteDescriptor(notificationDescriptor);

            if (writeDescriptorResult == false)
            {
                _logger.Debug("Unable to configure the notification descriptor.");
                ReaderDelegate?.PeripheralConnectionEnded();
            }
        }

        /// <summary>
        /// Starts service discovery on the connected target. The result arrives in the
        /// services-discovered lambda, which goes on to read rAndA; an immediate refusal closes the
        /// connection and reports the session ended.
        /// </summary>
        public void DiscoverServicesOnConnectedPeripheral()
        {
            var gatt = _peripheralsFound[_targetPeripheralIdx].gattInfo;
            var discoveryResult = gatt.DiscoverServices();

            if (discoveryResult == false)
            {
                gatt.Close();
                _logger.Debug("Service discovery failed.");
                ReaderDelegate?.PeripheralConnectionEnded();
                return;
            }

            _logger.Debug("Discovery started OK.");
        }

        /// <summary>
        /// Builds the token from 0, the stored credential and the rAndA value, then writes it
        /// without response. The delegate gets WriteToken as soon as the write is accepted; the
        /// reader's verdict comes later as an access-status notification.
        /// </summary>
        public void ApplyAccessTokenToReader()
        {
            var gatt = _peripheralsFound[_targetPeripheralIdx].gattInfo;
            var service = gatt.GetService(ZallerenReaderServiceId);
            var rChr = service.GetCharacteristic(_requestedCharacteristicIds[_rAndAIdx]);
            // Takes the value cached on the characteristic by the earlier read, the same bytes the
            // read lambda stored in peripheral.rAndA.
            var readerRand = rChr.GetValue();

            var tokenChr = service.GetCharacteristic(_requestedCharacteristicIds[_accessTokenIdx]);
            var tokenInteractor = new BleTokenInteractor();
            var tokenBytes = tokenInteractor.BuildReaderToken(0, _userCredential, readerRand);
            tokenChr.SetValue(tokenBytes);
            tokenChr.WriteType = GattWriteType.NoResponse;
            var writeTokenResult = gatt.WriteCharacteristic(tokenChr);

            if (writeTokenResult == false)
            {
                _logger.Debug("Token write failed.");
                gatt.Close();
            }

            // The delegate is checked again because Close or another caller may have cleared it by
            // now.
            if (ReaderDelegate != null) //Delegate may no longer be set
            {
                if (writeTokenResult)
                {
                    ReaderDelegate.WriteToken();
                }
                else
                {
                    _logger.Debug("Write of token to reader failed.");
                    ReaderDelegate.PeripheralConnectionEnded();
                }
            }
        }

        /// <summary>
        /// Stops classic discovery and the LE scan, closes every GATT connection recorded on a
        /// found peripheral, clears the list and target, and tells the delegate. Without an adapter
        /// it does nothing, not even the delegate call.
        /// </summary>
        public void ResetBle()
        {
            if(_bleCentralController == null) return;
            
            if (_bleCentralController.IsDiscovering)
                _bleCentralController.CancelDiscovery();

            // The scan is stopped whenever the adapter's scan mode is not None, whether or not
            // this instance started it.
            if (_bleCentralController.ScanMode != Android.Bluetooth.ScanMode.None)
            {
                var scanner = _bleCentralController.BluetoothLeScanner;
                scanner.StopScan(_scanningCallback);
                BleScanManager.DidStopScan();
            }

            //Clean up any open device connections
            foreach (var p in _peripheralsFound.Where(p => p.gattInfo != null))
            {
                p.gattInfo.Close();
            }

            if (_peripheralsFound.Any()) {
                _peripheralsFound.Clear();
                _targetPeripheralIdx = -1;
            }

            ReaderDelegate?.DeviceReset();
        }

        /// <summary>
        /// Handles any failed GATT status. After the reset it disposes the adapter and drops both
        /// callbacks, so scanning stays unavailable until BuildBleManager runs again; then it
        /// notifies the single registered listener.
        /// </summary>
        public void GattErrorCrash()
        {
            _logger.Debug("Gatt status - Fatal error: Restarting BLE");
            ResetBle();

            if (_bleCentralController != null)
            {
                _bleCentralController.Dispose();
                _bleCentralController = null;
                _scanningCallback = null;
                _gattCallback = null;
            }

            if (_failureListener != null) _failureListener.NotifyFailure();
        }

        /// <summary>
        /// Holds one listener only; a later call replaces the earlier one.
        /// </summary>
        public void AddListener(GattFailureListener listener)
        {
            _failureListener = listener;
        }

        public const int RequestEnableBt = 23;
        private ScanCallback _scanningCallback;
        private BluetoothGattCallback _gattCallback;
    }

    /// <summary>
    /// Accepts only scan results carrying manufacturer data under this code with at least three
    /// bytes. Each one becomes a PeripheralInfo with RSSI, device and a verification flag, passed
    /// to the completion callback.
    /// </summary>
    public class ScanCallbackHandler : ScanCallback
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const int ZallerenManufCode = 406;
        private const int ZallerenBleModeIdx = 2;
        private readonly Action<PeripheralInfo> _completionCallback;

        public ScanCallbackHandler(Action<PeripheralInfo> completion)
        {
            _completionCallback = completion;
        }

        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            var manufData = result.ScanRecord.GetManufacturerSpecificData(ZallerenManufCode);
            if (manufData == null)
            {
                _logger.Debug("Manuf data missing");
                return;
            }
            // The mode byte sits at index 2, so data of length 2 or less is rejected.
            if (manufData.Length <= ZallerenBleModeIdx)
            {
                _logger.Debug("Manuf data - incorrect length");
                return;
            }

            var peripheralInfo = new PeripheralInfo {
                signalStrength = result.Rssi,
                remoteDevice = result.Device
            };

            // Mode bytes 1, 3 and 5 mark the peripheral as requiring verification and every other
            // value does not; for example, a byte of 4 gives false.
            switch (manufData[ZallerenBleModeIdx])
            {
                case 1:
                case 3:
                case 5:
                    peripheralInfo.requiresVerification = true;                    
                    break;
                default:
                    peripheralInfo.requiresVerification = false;
                    break;
            }

            if (_completionCallback == null)
            {
                _logger.Debug("Scan report completion callback is null");
                return;
            }

            _completionCallback(peripheralInfo);
        }

        /// <summary>
        /// Records the scan as stopped so the next start does not try to stop a scan that never
        /// ran.
        /// </summary>
        public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
        {
            _logger.Debug("Scan request failed.");
            base.OnScanFailed(errorCode);
            BleScanManager.DidStopScan();
        }
    }

    /// <summary>
    /// Adapts the Android GATT overrides to the six delegates. Each override that carries a status
    /// sends non-success to gattFailed and calls its completion only on success;
    /// OnCharacteristicChanged has no status and always forwards.
    /// </summary>
    public class BleGattCallbackHandler : BluetoothGattCallback
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly Action<bool, BluetoothGatt> _stateChangeCompletionHandler;
        private readonly Action<GattStatus, BluetoothGatt> _serviceDiscoveryCompletion;
        private readonly Action<GattStatus, BluetoothGatt, BluetoothGattCharacteristic> _characteristicReadCompletion;
        private readonly Action _characteristicWriteCompletion;
        private readonly Action<BluetoothGatt, BluetoothGattCharacteristic> _characteristicChangeCompletion;
        private readonly Action<GattStatus> _gattFailed;

        public BleGattCallbackHandler(Action<bool, BluetoothGatt> stateChngCompletion, Action<GattStatus, BluetoothGatt> serviceCompletion, Action<GattStatus, BluetoothGatt, BluetoothGattCharacteristic> chrCompletion, Action chrWriteCompletion, Action<BluetoothGatt, BluetoothGattCharacteristic> chrChangeCompletion, Action<GattStatus> gattFailed)
        {
            _stateChangeCompletionHandler = stateChngCompletion;
            _serviceDiscoveryCompletion = serviceCompletion;
            _characteristicReadCompletion = chrCompletion;
            _characteristicWriteCompletion = chrWriteCompletion;
            _characteristicChangeCompletion = chrChangeCompletion;
            _gattFailed = gattFailed;
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status,
            [GeneratedEnum] ProfileState newState)
        {
            _logger.Debug($"Gatt status 1: {status}");
            if (status != GattStatus.Success)
            {
                _gattFailed(status);
                return;
            }

            // Any new state other than Connected is passed on as disconnected.
            _stateChangeCompletionHandler(newState == ProfileState.Connected, gatt);
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            _logger.Debug($"Gatt status 2: {status}");
            if (status != GattStatus.Success)
            {
                _gattFailed(status);
                return;
            }

            _serviceDiscoveryCompletion(status, gatt);
        }
        
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            _logger.Debug($"Gatt status 3: {status}");
            if (status != GattStatus.Success)
            {
                _gattFailed(status);
                return;
            }
            _characteristicReadCompletion(status, gatt, characteristic);
        }
        
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            _logger.Debug($"Gatt status 4: {status}");
            if (status != GattStatus.Success)
            {
                _gattFailed(status);
                return;
            }
            // Any successful descriptor write triggers this completion, whichever descriptor it
            // was.
            _characteristicWriteCompletion();
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            _logger.Debug("Chr changed.");
            _characteristicChangeCompletion(gatt, characteristic);
        }
    }
}
