/*
 * Turns Bluetooth adapter changes, background-service state reports and device boot into
 * Zalleren10 state updates or background-service actions. The manifest attributes register it for
 * boot completion, while RegisterEventReceiver subscribes an instance at runtime to adapter state
 * changes and the service's state action. When the adapter turns on or off, a background service
 * recorded as running is stopped first, and then UpdateSignalled is raised with Ready or
 * BluetoothOff. Service reports are mapped to service states or to a Stopped preference. On boot
 * the service is restarted with the stored credential when the preference still records it as
 * running.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using NLog;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.EvtArgs;
using DorneLio.Core.Presenter;
using DorneLio.Droid.Interactor;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;

namespace DorneLio.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[]
        {Intent.ActionBootCompleted})]
    public class BluetoothEventReceiver : BroadcastReceiver
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public EventHandler<Zalleren10ServiceEventArgs> UpdateSignalled { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            // Intents without an action are dropped; unknown actions pass through the switch
            // untouched.
            if (intent.Action == null) return;
            _logger.Debug("Action Received: " + intent.Action);
            switch (intent.Action)
            {
                case BluetoothAdapter.ActionStateChanged:
                {
                    ActionBluetoothStateUpdate(context, intent);
                    break;
                }
                case BleServiceInteractor.ServiceStateAction:
                {
                    ActionBleBackgroundServiceState(intent);
                    break;
                }
                case Intent.ActionBootCompleted:
                {
                    ActionPossibleBleBackgroundStart(context);
                    break;
                }
            }
        }

        public bool UpdateBluetoothState(Context context)
        {
            // Reads the adapter directly instead of waiting for a broadcast and goes through the
            // same handler, so a recorded-running background service is stopped here too.
            var enabled = BluetoothAdapter.DefaultAdapter.IsEnabled;
            if (enabled)
                HandleBluetoothAvailabilityUpdate(context, Android.Bluetooth.State.On);
            else
                HandleBluetoothAvailabilityUpdate(context, Android.Bluetooth.State.Off);

            return enabled;
        }

        private void ActionBluetoothStateUpdate(Context ctx, Intent intent)
        {
            if (!intent.HasExtra(BluetoothAdapter.ExtraState))
                return;

            var newBtState = (Android.Bluetooth.State)intent.GetIntExtra(BluetoothAdapter.ExtraState,
                (int)Android.Bluetooth.State.Off);
            _logger.Debug($"Bluetooth state advised: {newBtState}");

            // Transitional states such as turning on or turning off are ignored; only the final On
            // or Off state stops the service and notifies.
            if (newBtState != Android.Bluetooth.State.Off && newBtState != Android.Bluetooth.State.On)
                return;
            HandleBluetoothAvailabilityUpdate(ctx, newBtState);
        }

        private void ActionBleBackgroundServiceState(Intent intent)
        {
            if (!intent.HasExtra(BleServiceInteractor.ServiceStateExtra))
                return;

            var newState = intent.GetStringExtra(BleServiceInteractor.ServiceStateExtra);
            // The extra must hold an enum member name, and any other text is silently ignored. For
            // example, "NotifyAccessDenied" parses and raises AccessDenied.
            var stateAdvised = Enum.TryParse(newState, out BackgroundServiceRunningStates newBgState);
            if (!stateAdvised)
                return;

            var prefInteractor = new PreferencesInteractor();
            switch (newBgState)
            {
                case BackgroundServiceRunningStates.Stopping:
                    _logger.Debug("Background service is stopping.");
                    // Recording Stopped makes IsBleBackgroundServiceRunning return false
                    // afterwards.
                    prefInteractor.AddPreference(SettingsKeys.BleInBackground.ToString(),
                        BackgroundServiceRunningStates.Stopped.ToString());
                    break;
                case BackgroundServiceRunningStates.NotifyAccessDenied:
                    // The event arguments carry 0 and Guid.Empty; only the state field carries
                    // information.
                    UpdateSignalled?.Invoke(this,
                        new Zalleren10ServiceEventArgs(0, Guid.Empty, Zalleren10ServiceState.AccessDenied));
                    break;
                case BackgroundServiceRunningStates.BleChipIsTransmitting:
                    UpdateSignalled?.Invoke(this,
                        new Zalleren10ServiceEventArgs(0, Guid.Empty, Zalleren10ServiceState.Connecting));
                    break;
                case BackgroundServiceRunningStates.NotifyAccessPermitted:
                    UpdateSignalled?.Invoke(this,
                        new Zalleren10ServiceEventArgs(0, Guid.Empty, Zalleren10ServiceState.AccessGranted));
                    break;
                case BackgroundServiceRunningStates.VerificationRequired:
                    UpdateSignalled?.Invoke(this,
                        new Zalleren10ServiceEventArgs(0, Guid.Empty, Zalleren10ServiceState.AuthenticationRequired));
                    break;
                // Running and Stopped reports need no action here.
                case BackgroundServiceRunningStates.Running:
                case BackgroundServiceRunningStates.Stopped:
                    break;
            }
        }

        private void HandleBluetoothAvailabilityUpdate(Context ctx, Android.Bluetooth.State newState)
        {
            // A fresh presenter is built from the receiving context for each update.
            var dFactory = new DependencyFactory();
            var serviceItemsPresenter = dFactory.CreateServiceItemsPresenter(ctx);

            //Stop background service upon a Bluetooth state change
            //Service may be running, but unusable without permissions.
            //Avoid mismatch between running state and permitted state.
            if (serviceItemsPresenter.IsBleBackgroundServiceRunning())
            {
                var stopped = serviceItemsPresenter.StopBleBackgroundService();
                if (!stopped)
                    _logger.Debug("Failed to stop background service.");
            }

            // Subscribers get Ready for On and BluetoothOff for Off, after any stop attempt.
            UpdateSignalled?.Invoke(this,
                new Zalleren10ServiceEventArgs(0, Guid.Empty,
                    newState == Android.Bluetooth.State.On ? Zalleren10ServiceState.Ready : Zalleren10ServiceState.BluetoothOff));
        }

        private void ActionPossibleBleBackgroundStart(Context ctx)
        {
            var dFactory = new DependencyFactory();
            var prefInteractor = new PreferencesInteractor();
            var storedCredential = prefInteractor.RetrievePreference(SettingsKeys.Zalleren10Credential.ToString());
            // Without a stored credential nothing is restarted.
            if (storedCredential.Length == 0) 
                return;

            var serviceItemsPresenter = dFactory.CreateServiceItemsPresenter(ctx);
            // A restart happens only while the preference still reads Running, as written by the
            // last start and not yet replaced by a stop or a Stopping report.
            if (!serviceItemsPresenter.IsBleBackgroundServiceRunning()) 
                return;

            // The stored credential string is handed to the service as an extra under the same key
            // name it is stored under.
            var keyValueParameters = new Dictionary<string, string>
                {
                    {SettingsKeys.Zalleren10Credential.ToString(), storedCredential}
                };
            var startedOk = serviceItemsPresenter.StartBleBackgroundService(keyValueParameters);
            if (!startedOk)
                _logger.Debug("Background service failed to start after a device reboot.");
        }

        public static void RegisterEventReceiver(Context ctx, BluetoothEventReceiver receiver)
        {
            var filter = new IntentFilter();
            // Only these two actions are registered at runtime; boot completion arrives through
            // the manifest filter.
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            filter.AddAction(BleServiceInteractor.ServiceStateAction);
            
            ctx.RegisterReceiver(receiver, filter);
        }

        public static void UnregisterEventReceiver(Context ctx, BluetoothEventReceiver receiver)
        {
            // Unregistering an instance that was not registered with this context makes Android
            // throw, so calls must pair with RegisterEventReceiver.
            ctx.UnregisterReceiver(receiver);
        }
    }
}
