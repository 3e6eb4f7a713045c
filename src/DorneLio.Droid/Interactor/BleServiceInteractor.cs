/*
 * Runs a foreground Android service in its own named process that keeps a BLE reader presenter
 * scanning with the user's credential and reports progress to the app through broadcasts. Start,
 * stop and restart arrive as intent actions in OnStartCommand. A start registers the foreground
 * notification, parses the credential from the intent extras, and builds the presenter and GATT
 * failure listener. A half-second repeating timer then retries scanning whenever the presenter
 * allows it. Presenter callbacks restart scanning, broadcast state or stop the service,
 * GattRestart rebuilds the presenter after a GATT failure, and StopThisService tears it all down.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using NLog;

using DorneLio.Core.Config;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.Presenter;
using DorneLio.Core.Utilities;
using System.Timers;

namespace DorneLio.Droid.Interactor
{
	/// <summary>
	/// Exported, but callers need the declared permission to start the service; the notification
	/// buttons reach it through PendingIntents that the service creates itself.
	/// </summary>
	[Service(Label = "ZallerenBleService", Exported = true, Process = ":paxtonble_process", 
		     Name = "uk.co.zalleren.bleservice", Permission = "uk.co.zalleren.DorneLio_Droid.permission.BLE_SERVICE")]
	public class BleServiceInteractor : Service, IBleViewEvents, GattOwner
    {
    	/// <summary>
       	///  Service state broadcast delivered by this service.
        /// </summary>
       	public const string ServiceStateBroadcast = "uk.co.zalleren.DorneLio_Droid.SERVICE_STATE";
       	/// <summary>
       	/// Receivers must filter on this action, because
       	/// SendBroadcast(BackgroundServiceRunningStates) replaces the ServiceStateBroadcast action
       	/// set in the Intent constructor with it and puts the state name under ServiceStateExtra.
       	/// </summary>
       	public const string ServiceStateAction = "uk.co.zalleren.DorneLio_Droid.UPDATE_STATE";
       	public const string ServiceStateExtra = "ServiceState";
       	
		public const int MessageTypeStartBle = 1;
		public const string RemoteServiceName = "uk.co.zalleren.bleservice";
        public const string ServicePackageName = "uk.co.zalleren.DorneLio_Droid";
        public const string StartServiceAction = "DorneLio_Droid.action.START_SERVICE";
        public const string StopServiceAction = "DorneLio_Droid.action.STOP_SERVICE";
        public const string RestartServiceAction = "DorneLio_Droid.action.RESTART_SERVICE";
        /// <summary>
        /// In the shown code this serves as the extra key that ProcessStartExtras reads, and its
        /// value is the verification outcome as a string.
        /// </summary>
        public const string SignalServiceVerificationResultAction = "DorneLio_Droid.action.VERIFICATION_RESULT";
        const string MainActivityAction = "DorneLio_Droid.action.MAIN_ACTIVITY";
        
        public const string ServiceStartedKey = "ServiceStarted";
        public const string AutoStartKey = "AutoStartService";
        
        const string NotificationChannelId = "ZallerenBleNotifyChannel";
        const int NotificationId = 1559;
        /// <summary>
        /// Static and assigned in the constructor, so every instance logs through the same logger.
        /// </summary>
        private static Logger _logger;

        BleStatePresenter _blePresenter;
        /// <summary>
        /// True from RegisterForegroundService until StopThisService; a start intent uses it to
        /// choose between registering the foreground notification and only refreshing the
        /// presenter.
        /// </summary>
        bool _isServiceStarted = false;
        /// <summary>
        /// Guid.Empty until ExtractUserCredential parses a valid value; a failed parse keeps
        /// whatever value was there before.
        /// </summary>
        Guid _userCredential;
        /// <summary>
        /// Created with this service as its GattOwner, so a GATT failure can call back into
        /// GattRestart; replaced each time the presenter is built.
        /// </summary>
        GattFailureListener _gattFailureListener;
        private Timer _scanRestartTimer;

        /// <summary>
        /// Logging is configured here because the constructor runs before OnCreate and
        /// OnStartCommand, and both of those log through the static logger.
        /// </summary>
        public BleServiceInteractor()
        {
        	LoggingConfig.StartLogging();
        	_logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Every branch returns Sticky, so the system may recreate the service after killing it; a
        /// null intent or an unknown action does nothing beyond logging.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
			_logger.Debug("Service start: " + intent?.Action);
			
			switch (intent?.Action) {
			   	case StartServiceAction:
				   	// A repeat start keeps the foreground notification and any existing presenter.
				   	// It builds a presenter only if none exists and the intent carries a valid
				   	// credential, then applies any verification result.
				   	if (_isServiceStarted) {
					   	_logger.Debug("Service already running.");
					   	if (_blePresenter == null && ExtractUserCredential(intent)) {
						   	SetupBleReaderInteraction();
					   	}
					   	ProcessStartExtras(intent);
				   	} else {
					   	// Foreground registration happens even when the credential is missing,
					   	// leaving the service running without a presenter until a later start
					   	// supplies one.
					   	RegisterForegroundService();
					   	_logger.Debug("Service started.");	
					   	
					   	if (ExtractUserCredential(intent)) {
						   	SetupBleReaderInteraction();
					   	}
				   	}
				   	StartScanRestartTimer();
				return StartCommandResult.Sticky;
			   	case StopServiceAction:
				   	StopThisService();
				return StartCommandResult.Sticky;
			   	case RestartServiceAction:
				   	_logger.Debug("Restart requested.");
				   	// Guid.Empty means no credential has been parsed in this process;
				   	// BeginBleScanning would do nothing anyway without a presenter.
				   	if (_userCredential.Equals(Guid.Empty)) {
					   	_logger.Debug("No credential avalable.");
				   	} else {
					   	BeginBleScanning();
				   	}
				   	StartScanRestartTimer();
				return StartCommandResult.Sticky;
			}
        
       		return StartCommandResult.Sticky;
        }
        
        public override void OnCreate()
        {
            base.OnCreate();
            BuildNotificationChannel();
            _logger.Debug("Service created.");
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
        
        
        /// <summary>
        /// Stops any earlier timer before creating a new one, so start and restart intents leave a
        /// single 500 ms retry timer running.
        /// </summary>
        private void StartScanRestartTimer()
        {
        	_scanRestartTimer?.Stop();
        	_scanRestartTimer = new Timer(500) {
        		AutoReset = true
        	};
        	_scanRestartTimer.Elapsed += (object sender, ElapsedEventArgs e) => {
	            // Elapsed runs on a thread-pool thread, so the field is read once; StopThisService
	            // or GattRestart may replace it between the check and the call.
	            var presenter = _blePresenter;
	            if (presenter != null) {
		            if (presenter.CanStartScanning) {
			            presenter.StartScanning();
		            }
	        	}
	        };
	        _scanRestartTimer.Start();
        }

        private void SetupBleReaderInteraction()
        {
	        _logger.Debug("Setting up BLE reader interaction.");
            DependencyFactory factory = new DependencyFactory();
            // The service passes itself twice, together with the parsed credential, so the
            // presenter is bound to this service and this user.
            _blePresenter = factory.CreateBlePresenter(this, _userCredential, this);
            _blePresenter.UiDelegate = this;
            // The reader delegate is a static property, so the most recently built presenter
            // receives reader events, including the one rebuilt by GattRestart.
            BleStatePresenter.ChildReaderController.ReaderDelegate = _blePresenter;
            _blePresenter.CanRestartScanningAutomatically = true;

	        // The listener watches the new presenter's reader controller, and a GATT failure leads
	        // back to GattRestart, which calls this method again.
	        _gattFailureListener = new GattFailureListener(this);
	        _gattFailureListener.AttachInteractor(_blePresenter._readerController);
        }

        private void BeginBleScanning()
        {
            // start scanning
            if (_blePresenter != null) {
	            // When the presenter is not ready, the current state decides whether to wait,
	            // recover first, or only acknowledge the user.
	            if (!_blePresenter.CanStartScanning) {
		            _logger.Debug("Can start scanning = false.");
		            	switch(_blePresenter.CurrentState) {
			            	// Scanning is not forced during biometric verification; the result
			            	// later arrives through ProcessStartExtras.
			            	case BleStates.BiometricVerification:
			            	return;
			            
			            	// Ends the pending connection or token build, then falls through to
			            	// StartScanning below.
			            	case BleStates.Connecting:
			            	case BleStates.BuildingToken:
				            _blePresenter.PeripheralConnectionEnded();
				            break;
				            
				            case BleStates.Resetting:
				            _blePresenter.DeviceReset();
				            break;
				            
				            // Acknowledges the result shown to the user and returns without
				            // scanning; the timer retries once the presenter allows it.
				            case BleStates.UpdatingUi:
				            _blePresenter.UserNotified();
                                return;

                        }
	            }
	            // Reached when scanning is allowed, after the Connecting, BuildingToken or
	            // Resetting recovery, and for any state not listed above.
	            bool scanResult = _blePresenter.StartScanning();
	                
	            if (!scanResult) {
	            	_logger.Error("Failed to start scanning for readers.");
	            	return;
	            }

	            _logger.Debug("BLE scanning started for Zalleren readers.");
	    	}
        }

        /// <summary>
        /// Starts scanning directly when Bluetooth returns, without the state recovery that
        /// BeginBleScanning performs.
        /// </summary>
        public void BluetoothAvailabilityUpdated(bool isAvailable)
        {
            _blePresenter?.BluetoothAvailabilityUpdated(isAvailable);
            if (_blePresenter != null && isAvailable)  {
                bool result = _blePresenter.StartScanning();
                if (!result) {
                    _logger.Error("Failed to start scanning for readers.");
                }
            }
        }

        private void RegisterForegroundService()
        {
            var notification = new NotificationCompat.Builder(this, NotificationChannelId)
                .SetContentTitle(Resources.GetString(Resource.String.serviceNotificationTitle))
                .SetContentText(Resources.GetString(Resource.String.serviceNotificationContent1))
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetContentIntent(BuildIntentToShowMainActivity())
                .SetOngoing(true)
                .AddAction(BuildStopServiceAction())
                .AddAction(BuildRestartAction());

            // This relies on OnCreate having already registered the channel, which Android 8 and
            // later require for the notification.
            StartForeground(NotificationId, notification.Build());
            _isServiceStarted = true;
        }

        /// <summary>
        /// Reads the credential extra and overwrites _userCredential only when it parses as a Guid.
        /// For example, "not-a-guid" returns false and leaves the earlier credential in place.
        /// </summary>
        private bool ExtractUserCredential(Intent startIntent)
        {
            // Expects the start intent to carry an extras bundle.
            Bundle extras = startIntent.Extras;
            
            if (extras.ContainsKey(SettingsKeys.Zalleren10Credential.ToString())) {
                _logger.Debug("Found setting key.");
                
                string credentialStr = extras.GetString(SettingsKeys.Zalleren10Credential.ToString());
                bool isValidGuid = Guid.TryParse(credentialStr, out Guid guidVal);
                
                if (isValidGuid) {
                    _userCredential = guidVal;
                    _logger.Debug($"Found user credential: {_userCredential.ToString()}");
                    return true;
                }
            } else {
            	_logger.Debug("Setting key missing.");
            }
            _logger.Debug("User credential not valid.");
            return false;
        }

        PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(HomeActivityView));
           
            notificationIntent.SetAction(MainActivityAction);
            // SingleTop together with ClearTask makes a tap from the notification reopen the home
            // activity with the ServiceStarted extra.
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            notificationIntent.PutExtra(ServiceStartedKey, true);

            // UpdateCurrent replaces the extras of any existing PendingIntent with request code 0
            // for this intent.
            return PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
        }

        /// <summary>
        /// Builds and registers the notification channel so that the foreground service runs.
        /// </summary>
        void BuildNotificationChannel()
        {
            // Notification channels exist only from API 26, so older versions skip channel
            // registration.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O) {
                return;
            }

            // NotificationChannel was new in API 26 (Build.VERSION_CODES.O)
            NotificationChannel channel = new NotificationChannel(NotificationChannelId, Resources.GetString(Resource.String.serviceNotificationTitle), NotificationImportance.Default) {
                Description = GetString(Resource.String.serviceNotificationContent1)
            };
            var notificationManager = GetSystemService(NotificationService) as NotificationManager;

			notificationManager.CreateNotificationChannel(channel);
			_logger.Debug($"Notification channel {NotificationChannelId} registered.");
        }

        NotificationCompat.Action BuildStopServiceAction()
        {
			var stopServiceIntent =	new Intent(this, GetType());
            stopServiceIntent.SetAction(StopServiceAction);

            // This uses the same request code 0 as the restart button, but the different action
            // keeps the two PendingIntents distinct.
            var stopServicePendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, 0);

            var builder = new NotificationCompat.Action.Builder(Resource.Drawable.ic_stop, GetText(Resource.String.serviceStopButtonName),
                                                                stopServicePendingIntent);
			return builder.Build();
		}
		
		NotificationCompat.Action BuildRestartAction()
		{
			var restartServiceIntent = new Intent(this, GetType());
			restartServiceIntent.SetAction(RestartServiceAction);

			PendingIntent restartServicePendingIntent = PendingIntent.GetService(this, 0, restartServiceIntent, 0);
            var builder = new NotificationCompat.Action.Builder(Resource.Drawable.ic_restart_ble, GetText(Resource.String.serviceRestartButtonName),
                                                                restartServicePendingIntent);
            return builder.Build();
        }

        

        /// <summary>
        /// Overloads SendBroadcast(Intent) to send the running state to the app as its enum name.
        /// </summary>
        void SendBroadcast(BackgroundServiceRunningStates runningState)
        {
            var stateBroadcastIntent = new Intent(ServiceStateBroadcast);
            stateBroadcastIntent.SetAction(ServiceStateAction);
            stateBroadcastIntent.PutExtra(ServiceStateExtra, runningState.ToString());
            SendBroadcast(stateBroadcastIntent);
        }

        void StopThisService()
        {
            // The app hears that the service is stopping before the presenter and notification are
            // torn down.
            SendBroadcast(BackgroundServiceRunningStates.Stopping);
			    _blePresenter?.StopScanning();
				if (_blePresenter != null) {
					_blePresenter.Close();
					// Nulling the field makes the timer callback and the null-checked handlers
					// skip work if they run during teardown.
					_blePresenter = null;
				}
				if (_scanRestartTimer != null) {
					_scanRestartTimer.Stop();
					_scanRestartTimer = null;
				}
                StopForeground(true);
                StopSelf();
                // Reset so the next start intent registers the foreground notification again.
                _isServiceStarted = false;
                _logger.Debug("Service stopped.");
        }

        /// <summary>
        /// Does nothing unless the verification extra is present, and otherwise forwards the result
        /// to the presenter if one exists.
        /// </summary>
        void ProcessStartExtras(Intent startIntent)
        {
            if (!startIntent.HasExtra(SignalServiceVerificationResultAction)) {
                return;
            }
            
            string permissionReceived = startIntent.GetStringExtra(SignalServiceVerificationResultAction);
            _logger.Debug($"Found verification result: Was permitted = {permissionReceived}");
			
            // Only the exact string "True", as produced by bool.ToString, counts as success;
            // "true", an empty string or null all call VerificationFailed.
            if ("True" == permissionReceived) {
                _blePresenter?.VerificationSucceeded();
            } else {
                _blePresenter?.VerificationFailed();
            }
        }

        public void BleAvailabilityChanged(bool isAvailable) {
            _logger.Debug($"Bluetooth is available = {isAvailable}");
            if (isAvailable) {
               BeginBleScanning();
            } else {
                // Losing Bluetooth stops the whole service rather than just pausing scanning.
                StopThisService();
            }
        }

        public void BiometricVerificationNeeded() {
            _logger.Debug("Biometric verification.");
            SendBroadcast(BackgroundServiceRunningStates.VerificationRequired);
        }

        public void BleDeviceTransmitting() {
            _logger.Debug("Device is transmitting...");
            SendBroadcast(BackgroundServiceRunningStates.BleChipIsTransmitting);
        }

        /// <summary>
        /// Acts only in the Scanning and UpdatingUi states; in UpdatingUi it broadcasts the
        /// outcome, then BeginBleScanning acknowledges it or scans.
        /// </summary>
        public void BleAccessResultNotified(AccessResult notifyResult) {
            _logger.Debug($"Access was {notifyResult}");
            switch (_blePresenter.CurrentState) {
                case BleStates.Scanning:
                    BeginBleScanning();
                    break;
                case BleStates.UpdatingUi:
                    _logger.Debug("Triggering User notified.");
                    SendBroadcast(notifyResult == AccessResult.Permitted ? BackgroundServiceRunningStates.NotifyAccessPermitted : BackgroundServiceRunningStates.NotifyAccessDenied);
                    BeginBleScanning();
                    break;
            }
        }

        public void bleConnectionEnded() {
            _logger.Debug("Connection ended.");
        }

        /// <summary>
        /// Demo mode is always off in this service.
        /// </summary>
        public bool QueryDemoMode() {
            return false;
        }
        
        /// <summary>
        /// Closes the failed presenter, then rebuilds it with the stored credential; the timer
        /// reads the field and picks up the new presenter on its next tick.
        /// </summary>
        public void GattRestart()
        {
	        _logger.Debug("Gatt Restart: Attempting to restart BLE");
	        _blePresenter.Close();
	        SetupBleReaderInteraction();
        }

        private void RestartScanning()
        {
            bool result = _blePresenter.StartScanning();
            if (!result) {
                _logger.Debug("Failed to restart scanning.");
            }
        }
    }
}
