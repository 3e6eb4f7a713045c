// Stand-in for Android: Android.Bluetooth and Android.Bluetooth.LE, with the phone's radio and the
// Zalleren door readers that the host puts in range. A reader checks the token by its own code.
// Callbacks come on a background thread a little after each request, as a radio's would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }

    public enum ScanMode { None = 20, Connectable = 21 }

    public enum GattStatus { Success = 0, Failure = 257 }

    public enum ProfileState { Disconnected = 0, Connected = 2 }

    public enum GattWriteType { NoResponse = 1, Default = 2 }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    /// <summary>A door reader in range of the phone.</summary>
    public class DoorReader
    {
        public static readonly UUID ServiceId = UUID.FromString("0000FEA4-0000-1000-8000-00805F9B34FB");
        public static readonly UUID AccessStatusId = UUID.FromString("2aa2f6ae-5850-4204-bf99-2593c86e5dd4");
        public static readonly UUID RAndAId = UUID.FromString("2aa2f6ae-5851-4204-bf99-2593c86e5dd4");
        public static readonly UUID TokenId = UUID.FromString("2aa2f6ae-5852-4204-bf99-2593c86e5dd4");

        public int Rssi { get; set; }
        public byte Mode { get; set; }
        public List<Guid> Admitted { get; } = new List<Guid>();
        public string Address { get; set; }

        /// <summary>The reader's own check: version, the GUID's first six bytes, ten bytes of HMAC-SHA256.</summary>
        public bool Admits(byte[] token, byte[] rAndA)
        {
            if (token == null || token.Length != 17 || rAndA == null)
            {
                return false;
            }
            foreach (var guid in Admitted)
            {
                var bytes = Convert.FromHexString(guid.ToString("N"));
                var user = bytes.Take(6).ToArray();
                using (var hmac = new HMACSHA256(bytes.Skip(6).ToArray()))
                {
                    var hash = hmac.ComputeHash(user.Concat(rAndA).ToArray());
                    if (token.Skip(1).Take(6).SequenceEqual(user) && token.Skip(7).SequenceEqual(hash.Take(10)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        internal const int RadioDelayMs = 30;

        private static readonly BluetoothAdapter _adapter = new BluetoothAdapter();
        private readonly List<DoorReader> _readers = new List<DoorReader>();
        private bool _enabled = true;

        public static BluetoothAdapter DefaultAdapter => _adapter;

        public bool IsEnabled => _enabled;
        public bool IsDiscovering => false;
        public ScanMode ScanMode => _enabled ? ScanMode.Connectable : ScanMode.None;
        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner { get; } = new Android.Bluetooth.LE.BluetoothLeScanner();

        internal List<DoorReader> ReadersInRange
        {
            get
            {
                lock (_readers)
                {
                    return _enabled ? _readers.ToList() : new List<DoorReader>();
                }
            }
        }

        public bool CancelDiscovery() => true;

        public bool Enable()
        {
            if (!_enabled)
            {
                Device.Out.WriteLine("Bluetooth turned on by the app");
                Device.Later(RadioDelayMs, () => SetEnabled(true));
            }
            return true;
        }

        /// <summary>The user switches Bluetooth on or off: the state broadcast goes out.</summary>
        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
            if (!enabled)
            {
                BluetoothLeScanner.StopAll();
            }
            var intent = new Intent(ActionStateChanged);
            intent.PutExtra(ExtraState, (int)(enabled ? State.On : State.Off));
            Device.SendBroadcast(intent);
        }

        public void PutReaderInRange(DoorReader reader)
        {
            lock (_readers)
            {
                reader.Address = $"00:1A:7D:DA:71:{_readers.Count + 1:X2}";
                _readers.Add(reader);
            }
            BluetoothLeScanner.Report();
        }

        public void TakeReadersAway()
        {
            lock (_readers)
            {
                _readers.Clear();
            }
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(DoorReader reader)
        {
            Reader = reader;
        }

        internal DoorReader Reader { get; }
        public string Address => Reader.Address;

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Later(() =>
            {
                bool reachable = BluetoothAdapter.DefaultAdapter.ReadersInRange.Contains(Reader);
                callback.OnConnectionStateChange(gatt, reachable ? GattStatus.Success : GattStatus.Failure,
                    reachable ? ProfileState.Connected : ProfileState.Disconnected);
            });
            return gatt;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly UUID ClientConfigurationId = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        public static IList<byte> EnableNotificationValue => new byte[] { 1, 0 };

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        internal BluetoothGattCharacteristic Characteristic { get; }
        internal byte[] Value { get; private set; }

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private byte[] _value = new byte[0];
        private readonly BluetoothGattDescriptor _descriptor;

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
            _descriptor = new BluetoothGattDescriptor(this);
        }

        public UUID Uuid { get; }
        public GattWriteType WriteType { get; set; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => uuid.Equals(BluetoothGattDescriptor.ClientConfigurationId) ? _descriptor : null;
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        private readonly List<BluetoothGattCharacteristic> _characteristics;

        internal BluetoothGattService()
        {
            _characteristics = new[] { DoorReader.AccessStatusId, DoorReader.RAndAId, DoorReader.TokenId }
                .Select(id => new BluetoothGattCharacteristic(id)).ToList();
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => _characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGatt : Java.Lang.Object
    {
        private readonly BluetoothDevice _device;
        private readonly BluetoothGattCallback _callback;
        private readonly BluetoothGattService _service = new BluetoothGattService();
        private volatile bool _closed;
        private bool _discovered;
        private bool _notifying;
        private byte[] _rAndA;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            _device = device;
            _callback = callback;
        }

        internal void Later(Action callback)
        {
            Device.Later(BluetoothAdapter.RadioDelayMs, () =>
            {
                if (!_closed)
                {
                    callback();
                }
            });
        }

        public BluetoothGattService GetService(UUID uuid) => _discovered && uuid.Equals(DoorReader.ServiceId) ? _service : null;

        public bool DiscoverServices()
        {
            if (_closed)
            {
                return false;
            }
            Later(() =>
            {
                _discovered = true;
                _callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (_closed)
            {
                return false;
            }
            Later(() =>
            {
                if (characteristic.Uuid.Equals(DoorReader.RAndAId))
                {
                    _rAndA = RandomNumberGenerator.GetBytes(4);
                    characteristic.SetValue(_rAndA);
                }
                _callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => !_closed;

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (_closed)
            {
                return false;
            }
            Later(() =>
            {
                if (descriptor.Characteristic.Uuid.Equals(DoorReader.AccessStatusId) && descriptor.Value?.FirstOrDefault() == 1)
                {
                    _notifying = true;
                }
                _callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (_closed)
            {
                return false;
            }
            if (characteristic.Uuid.Equals(DoorReader.TokenId))
            {
                bool granted = _device.Reader.Admits(characteristic.GetValue(), _rAndA);
                Later(() =>
                {
                    if (!_notifying)
                    {
                        return;
                    }
                    var status = _service.GetCharacteristic(DoorReader.AccessStatusId);
                    status.SetValue(new byte[] { (byte)(granted ? 1 : 2) });
                    _callback.OnCharacteristicChanged(this, status);
                });
            }
            return true;
        }

        public void Close() => _closed = true;
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode { LowPower = 0, Balanced = 1, LowLatency = 2 }

    public enum ScanCallbackType { AllMatches = 1 }

    public enum ScanFailure { AlreadyStarted = 1 }

    public class ScanRecord : Java.Lang.Object
    {
        private readonly Dictionary<int, byte[]> _manufacturerData = new Dictionary<int, byte[]>();

        internal ScanRecord(int manufacturerId, byte[] data)
        {
            _manufacturerData[manufacturerId] = data;
        }

        public byte[] GetManufacturerSpecificData(int manufacturerId) =>
            _manufacturerData.TryGetValue(manufacturerId, out var data) ? data : null;
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(DoorReader reader)
        {
            Device = new BluetoothDevice(reader);
            Rssi = reader.Rssi;
            // Zalleren's company code 406, then the reader's data: byte 2 is its BLE mode.
            ScanRecord = new ScanRecord(406, new byte[] { 0x01, 0x00, reader.Mode, 0x00 });
        }

        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }

    public class ScanFilter : Java.Lang.Object
    {
        internal ParcelUuid ServiceUuid { get; set; }

        public class Builder : Java.Lang.Object
        {
            private readonly ScanFilter _filter = new ScanFilter();

            public Builder SetServiceUuid(ParcelUuid serviceUuid)
            {
                _filter.ServiceUuid = serviceUuid;
                return this;
            }

            public ScanFilter Build() => _filter;
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetNumOfMatches(int numOfMatches) => this;
            public Builder SetCallbackType(ScanCallbackType callbackType) => this;
            public Builder SetScanMode(ScanMode scanMode) => this;
            public ScanSettings Build() => new ScanSettings();
        }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnScanFailed([GeneratedEnum] ScanFailure errorCode) { }
    }

    public class BluetoothLeScanner : Java.Lang.Object
    {
        // Each running scan, with the readers already reported to it.
        private readonly Dictionary<ScanCallback, HashSet<DoorReader>> _scans = new Dictionary<ScanCallback, HashSet<DoorReader>>();

        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            if (callback == null || !BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                return;
            }
            lock (_scans)
            {
                _scans[callback] = new HashSet<DoorReader>();
            }
            Report();
        }

        public void StopScan(ScanCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            lock (_scans)
            {
                _scans.Remove(callback);
            }
        }

        internal void StopAll()
        {
            lock (_scans)
            {
                _scans.Clear();
            }
        }

        /// <summary>Reports each reader in range once to each running scan.</summary>
        internal void Report()
        {
            Android.Runtime.Device.Later(BluetoothAdapter.RadioDelayMs, () =>
            {
                foreach (var reader in BluetoothAdapter.DefaultAdapter.ReadersInRange)
                {
                    List<ScanCallback> toTell;
                    lock (_scans)
                    {
                        toTell = _scans.Where(s => s.Value.Add(reader)).Select(s => s.Key).ToList();
                    }
                    foreach (var callback in toTell)
                    {
                        lock (_scans)
                        {
                            if (!_scans.ContainsKey(callback))
                            {
                                continue;
                            }
                        }
                        callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(reader));
                    }
                }
            });
        }
    }
}
