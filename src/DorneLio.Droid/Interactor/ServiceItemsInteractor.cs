/*
 * Builds the Zalleren10 service item shown to the user and handles the phone-side actions around
 * it: enabling Bluetooth, checking location permission, checking and prompting for a screen lock,
 * and starting or stopping the BLE background service. A private state chooses which localized
 * header, body and button strings go into the item. The constructor seeds that state from the
 * adapter and permission, and afterwards only UpdateZalleren10ServiceState changes it. The item is
 * built only when a stored local device id yields a non-Unassigned credential. The start and stop
 * methods write the background service's running state to a preference, and the running check
 * reads it back.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Provider;
using NLog;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.EvtArgs;

namespace DorneLio.Droid.Interactor
{
    public class ServiceItemsInteractor : IServiceItemInteractor
    {
        public EventHandler<ResponseEventArgs> LocalAuthenticationResult { get; set; }
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private Zalleren10ServiceState _currentState = Zalleren10ServiceState.BluetoothOff;
        private const string P10ServicePrefix = "p10_service_";
        private readonly Context _ctx;
        private IPreferencesInteractor _prefs;
        private ICredentialInteractor _credentialsAdmin;
        private string _deviceId;

        private const int SettingsOpenRequestId = 23;
        public const int PermissionsRequestId = 29;
        public const int AuthenticationRequestId = 31;

        public ServiceItemsInteractor(Context ctx, IPreferencesInteractor prefsInteractor,
            ICredentialInteractor credentialInteractor)
        {
            _ctx = ctx;
            _prefs = prefsInteractor;
            _credentialsAdmin = credentialInteractor;
            // IsBluetoothEnabled also requires the location permission, so an enabled adapter
            // without that permission starts in BluetoothOff.
            _currentState = IsBluetoothEnabled() ? Zalleren10ServiceState.Ready : Zalleren10ServiceState.BluetoothOff;
        }

        public IServiceItem RetrieveZalleren10ServiceItem()
        {
            var cred = RetrieveP10Credential();
            // Only an Unassigned type yields the empty item; any other credential is cast to
            // Zalleren10Credential below.
            if (cred.CredType == CredentialType.Unassigned)
                return new EmptyServiceItem();

            var smartId = ((Zalleren10Credential) cred).SmartCredential;
            // The header, body and button texts are all looked up for the same current state.
            return new Zalleren10ServiceItem(_currentState, RetrieveP10MessageHeader(_currentState),
                RetrieveP10MessageBody(_currentState), RetrieveP10ButtonTitle(_currentState), smartId);
        }

        public void RemoveServiceItem(IServiceItem serviceItem)
        {
            switch (serviceItem.ServiceItemType)
            {
                case ServiceType.Zalleren10Credential:
                    // RetrieveP10Credential also refreshes _deviceId, which is then passed to
                    // DeleteCredential.
                    var cred = RetrieveP10Credential();
                    // Nothing is deleted unless the stored credential reads back as
                    // Zalleren10Smart.
                    if (cred.CredType == CredentialType.Zalleren10Smart)
                    {
                        var deleteCredential = _credentialsAdmin.DeleteCredential(cred, _deviceId);
                        if (!deleteCredential)
                            _logger.Error("Could not delete Zalleren10 credential.");
                    }

                    break;
            }
        }

        private ICredential RetrieveP10Credential()
        {
            var prefDevice = _prefs.RetrievePreference(SettingsKeys.LocalDeviceId.ToString());
            if (prefDevice.Length == 0)
            {
                _deviceId = "";
                return new EmptyCredential();
            }

            _deviceId = prefDevice;
            return _credentialsAdmin.RetrieveLocalCredential(CredentialType.Zalleren10Smart, prefDevice);
        }

        public bool UpdateZalleren10ServiceState(IServiceItem serviceItem, Zalleren10ServiceState newP10State)
        {
            if (serviceItem.ServiceItemType != ServiceType.Zalleren10Credential)
                return false;

            // Entering Ready or AccessGranted needs the coarse location permission; without it the
            // state is left unchanged and false is returned. Other states, such as BluetoothOff,
            // are accepted without a check.
            if (newP10State == Zalleren10ServiceState.Ready || newP10State == Zalleren10ServiceState.AccessGranted)
            {
                if (!VerifyBlePermissions())
                    return false;
            }

            _currentState = newP10State;
            return true;
        }

        public void EnableBluetooth()
        {
            // The inner if is the only body of this one. With permission missing and an Activity
            // context, fine location is requested under PermissionsRequestId and the method stops
            // here. With permission missing and no Activity, execution falls through to the enable
            // attempt.
            if (!VerifyBlePermissions())
                if (_ctx is Activity act)
                {
                    act.RequestPermissions(new[] {Manifest.Permission.AccessFineLocation}, PermissionsRequestId);
                    return;
                }

            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                _logger.Error("No Bluetooth adaptor found.");
                return;
            }

            // A false result from Enable is only logged; the caller gets no result.
            var enabled = bluetoothAdapter.Enable();
            if (!enabled)
                _logger.Error("Failed to enable Bluetooth.");
        }

        public bool IsBluetoothEnabled()
        {
            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                _logger.Error("No Bluetooth adaptor found.");
                return false;
            }

            // Returns true only when the adapter is enabled and the permission is granted; a
            // missing adapter gives false.
            return bluetoothAdapter.IsEnabled && VerifyBlePermissions();
        }

        public bool CheckScreenLock()
        {
            var km = _ctx.GetSystemService(Context.KeyguardService) as KeyguardManager;
            if (km == null)
                return false;
            return CheckLocalPolicy(km);
        }

        public void RequestScreenLock()
        {
            if (!(_ctx is Activity activity))
                return;

            // Opens the system security settings so the user can set a lock, using request code 0.
            activity.StartActivityForResult(new Intent(Android.Provider.Settings.ActionSecuritySettings), 0);
        }

        public bool VerifyBlePermissions()
        {
            return _ctx.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) ==
                   Android.Content.PM.Permission.Granted;
        }

        public bool StartLocalAuthentication()
        {
            // Launching the confirm-credential screen needs a keyguard service, a device secured
            // by PIN, pattern or password, and an Activity context. If any of these is missing,
            // false is returned without launching.
            var km = _ctx.GetSystemService(Context.KeyguardService) as KeyguardManager;
            if (km == null)
                return false;
            if (!CheckLocalPolicy(km))
                return false;

            var activity = _ctx as Activity;
            if (activity == null)
                return false;

            var auth = km.CreateConfirmDeviceCredentialIntent(
                _ctx.GetText(Resource.String.auth_check_phone_title),
                _ctx.GetText(Resource.String.auth_check_phone_description)
            );

            // The outcome arrives later in the activity's result callback under
            // AuthenticationRequestId; true here means only that the prompt was launched.
            activity.StartActivityForResult(auth, AuthenticationRequestId);
            return true;
        }

        public bool StartBleBackgroundService(IDictionary<string, string> keyValueParameters)
        {
            var service = new Intent(_ctx, typeof(BleServiceInteractor));
            service.SetAction(BleServiceInteractor.StartServiceAction);
            // Each pair becomes a string extra on the intent, so the service reads the parameters
            // by key.
            foreach (var kvp in keyValueParameters)
                service.PutExtra(kvp.Key, kvp.Value);
            // The Running flag is written straight after the launch request, and true is returned
            // whatever happens.
            _ctx.StartForegroundService(service);
            _prefs.AddPreference(SettingsKeys.BleInBackground.ToString(),
                BackgroundServiceRunningStates.Running.ToString());
            return true;
        }

        public bool StopBleBackgroundService()
        {
            var service = new Intent(_ctx, typeof(BleServiceInteractor));
            service.SetAction(BleServiceInteractor.StopServiceAction);
            // The stop is sent to the same service as an intent carrying the stop action through
            // StartService, and Stopped is recorded at once.
            _ctx.StartService(service);
            _prefs.AddPreference(SettingsKeys.BleInBackground.ToString(),
                BackgroundServiceRunningStates.Stopped.ToString());
            return true;
        }

        public bool IsBleBackgroundServiceRunning()
        {
            // Reflects the last recorded preference, not whether the service process is actually
            // alive.
            return _prefs.RetrievePreference(SettingsKeys.BleInBackground.ToString()) ==
                   BackgroundServiceRunningStates.Running.ToString();
        }


        private string RetrieveP10MessageHeader(Zalleren10ServiceState svcState)
        {
            // For example, state Ready gives the resource name "p10_service_header_Ready"; body
            // and button follow the same pattern with "body_" and "button_".
            var resName = P10ServicePrefix + "header_" + svcState.ToString();
            return GetLanguageTextForKey(resName);
        }

        private string RetrieveP10MessageBody(Zalleren10ServiceState svcState)
        {
            var resName = P10ServicePrefix + "body_" + svcState.ToString();
            return GetLanguageTextForKey(resName);
        }

        private string RetrieveP10ButtonTitle(Zalleren10ServiceState svcState)
        {
            var resName = P10ServicePrefix + "button_" + svcState.ToString();
            return GetLanguageTextForKey(resName);
        }

        private string GetLanguageTextForKey(string resourceName)
        {
            // GetIdentifier resolves the name among this package's string resources at runtime, so
            // each state needs a matching resource for each of the three texts.
            var resId = _ctx.Resources.GetIdentifier(resourceName, "string", _ctx.PackageName);
            return _ctx.GetText(resId);
        }

        private bool CheckLocalPolicy(KeyguardManager km)
        {
            return km.IsDeviceSecure;
        }
    }
}
