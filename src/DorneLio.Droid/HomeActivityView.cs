using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using NLog;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.EvtArgs;
using DorneLio.Core.Presenter;
using DorneLio.Core.Router;
using DorneLio.Core.Utilities;
using DorneLio.Droid.Interactor;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace DorneLio.Droid
{
    [Activity(Label = "@string/short_name", Icon = "@drawable/ic_launcher", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "paxtonkey")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "updates.doorkey.example", DataPathPrefix = "/paxtonkey")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "updates.doorkey.example", DataPathPrefix = "/paxtonkey")]
    public class HomeActivityView : Activity, IBleViewEvents, GattOwner
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ViewScene _origin;
        private ServiceItemViewAdapter _serviceItemAdaptor;
        private BleStatePresenter _blePresenter;
        private BluetoothEventReceiver _bleEventReceiver;
        private bool _receiverIsRegistered;
        private bool _bleIsAvailable;
        private bool _paused;
        private bool _lastThemeSwitch;
        private bool _homePrepared;
        private readonly Queue<Zalleren10PendingRequest> _stateQueue = new Queue<Zalleren10PendingRequest>();
        private int _bleServiceIdx = -1;
        private Guid _credential = Guid.Empty;
        private ImageView handImageView;
        private GattFailureListener _gattFailureListener;
        private Timer _scanRestartTimer;

        const int RegistrationRequestCode = 13;

        // Timeout for a task sbmitted to the background service. Longer due to remote possibility
        // that request may need to be processed while another request is ongoing.
        const int BackgroundVerificationTimeoutSecs = 15;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LoggingConfig.StartLogging();
            RequestedOrientation = ScreenOrientation.Portrait;
            SetContentView(Resource.Layout.HomeActivityView);
            var homeRecycler = FindViewById<RecyclerView>(Resource.Id.HomeRecyclableList);
            handImageView = FindViewById<ImageView>(Resource.Id.handOffOnImageView);
            var recyclerLayout = new LinearLayoutManager(this);
            homeRecycler.SetLayoutManager(recyclerLayout);
            var rootLayout = FindViewById<RelativeLayout>(Resource.Id.HomeRootLayout);
            ViewUtilitiesInteractor.ApplyBackgroundToView(this, rootLayout);
            ViewUtilitiesInteractor.SetActionBarColour(this, Resources.GetText(Resource.String.StatusBarColour));
            ViewUtilitiesInteractor.ColourStatusBar(Window);

            var factory = new DependencyFactory();
            var serviceItemsPresenter = factory.CreateServiceItemsPresenter(this);
            _serviceItemAdaptor = new ServiceItemViewAdapter(serviceItemsPresenter);
            _serviceItemAdaptor.DidFindBleService += (sender, e) =>
            {
                _bleServiceIdx = e.IndexOfService;
                var task = new Task(() =>
                {
                    if (_blePresenter == null || _credential != e.Zalleren10Credential)
                    {
                        _credential = e.Zalleren10Credential;

                        if (!_serviceItemAdaptor.IsBleServiceInBackground())
                        {
                            if (_blePresenter != null)
                            {
                                _blePresenter.Close();
                            }
                            var bleFactory = new DependencyFactory();
                            SetupBlePresenter(bleFactory, _credential);
                        }
                        else
                        {
                            var startForegroundServiceIntent = new Intent(this, typeof(BleServiceInteractor));
                            var settings = new Dictionary<string, string> { { SettingsKeys.Zalleren10Credential.ToString(), _credential.ToString() } };
                            var settingsBundle = new Bundle();
                            foreach (var kvp in settings)
                            {
                                settingsBundle.PutString(kvp.Key, kvp.Value);
                            }
                            startForegroundServiceIntent.SetAction(BleServiceInteractor.StartServiceAction);
                            startForegroundServiceIntent.PutExtras(settingsBundle);
                            var name = StartForegroundService(startForegroundServiceIntent);
                            if (name != null)
                            {
                                _logger.Info($"Restarted foreground service {name.FlattenToString()}.");
                            }
                        }

                        if (!_homePrepared)
                        {
                            _homePrepared = true;
                            RunOnUiThread(() => PrepareHomeView());
                        }
                    }
                });
                task.Start();
            };
            _serviceItemAdaptor.DidTapButton += (sender, e) =>
            {
                switch (e.ServiceState)
                {
                    case Zalleren10ServiceState.Ready:
                        if (_blePresenter != null && _blePresenter.CanStartScanning)
                        {
                            var didStart = _blePresenter.StartScanning();
                            if (didStart)
                            {
                                UpdateBleViewState(e.ServiceState);
                            }
                            else
                            {
                                _logger.Error("Failed to start scanning.");
                            }
                        }
                        break;
                    case Zalleren10ServiceState.SetScreenLock:
                        _serviceItemAdaptor.RequestSettings();
                        break;
                }
            };
            _serviceItemAdaptor.DidReceiveLocalAuthenticationResult += (sender, e) =>
            {
                switch (e.ServiceState)
                {
                    case Zalleren10ServiceState.AuthenticationSucceeded:
                        _blePresenter?.VerificationSucceeded();
                        break;

                    case Zalleren10ServiceState.AuthenticationFailed:
                        _blePresenter?.VerificationFailed();
                        break;
                }
            };
            homeRecycler.SetAdapter(_serviceItemAdaptor);
            homeRecycler.InterceptTouchEvent += HomeRecycler_InterceptTouchEvent;
            _origin = ViewScene.SplashScene;
            _bleEventReceiver = new BluetoothEventReceiver();
            _receiverIsRegistered = false;
        }

        private void HomeRecycler_InterceptTouchEvent(object sender, RecyclerView.InterceptTouchEventEventArgs e)
        {
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.HomeMenu, menu);
            ViewUtilitiesInteractor.ApplyMenuColour(this, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnDestroy()
        {
            if (_receiverIsRegistered)
            {
                BluetoothEventReceiver.UnregisterEventReceiver(this, _bleEventReceiver);
                _bleEventReceiver.UpdateSignalled -= BleEventReceiver_UpdateSignalled;
                _receiverIsRegistered = false;
            }
            StopBle();

            base.OnDestroy();
        }
        protected override void OnPause()
        {
            base.OnPause();
            _blePresenter?.StopScanning();

            _scanRestartTimer?.Stop();
            _scanRestartTimer = null;

            _paused = true;
        }

        protected override void OnStop()
        {
            _blePresenter?.StopScanning();

            base.OnStop();
        }

        protected override void OnStart()
        {
            base.OnStart();
            handImageView.SetImageDrawable(GetDrawable(ViewUtilitiesInteractor.GetHandImage(Zalleren10ServiceState.Ready)));

            var factory = new DependencyFactory();
            var serviceItemsPresenter = factory.CreateServiceItemsPresenter(this);
            serviceItemsPresenter.EnableBluetooth();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _paused = false;

            var factory = new DependencyFactory();
            var router = factory.CreateViewRouter();
            var destination = router.DeriveDestination(_origin);
            switch (destination)
            {
                case ViewScene.WelcomeScene:
                    {
                        var intent = new Intent(this, typeof(WelcomeActivityView));
                        if (Intent.Data != null)
                        {
                            intent.SetData(Intent.Data);
                        }
                        StartActivity(intent);
                        _origin = ViewScene.HomeScene;
                    }
                    break;

                case ViewScene.HomeScene:
                    PrepareHomeView();
                    break;
            }

            StartScanRestartTimer();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            HomeMenuItemTapped(item);
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                case RegistrationRequestCode:
                    if (resultCode == Result.Ok)
                    {
                        Recreate();
                    }
                    else if (resultCode == Result.Canceled)
                    {
                        ChangeThemeIfRequired();
                    }
                    else
                    {
                        Console.WriteLine("Error occurred during registration.");
                    }
                    break;

                case ServiceItemsInteractor.AuthenticationRequestId: // Lock screen verification
                    {
                        if (_serviceItemAdaptor.IsBleServiceInBackground())
                        {
                            _serviceItemAdaptor.SignalVerificationResultToBackgroundService(resultCode == Result.Ok);
                        }
                        else
                        {
                            if (_blePresenter == null)
                            {
                                return;
                            }

                            if (resultCode == Result.Ok)
                            {
                                _blePresenter?.VerificationSucceeded();
                            }
                            else
                            {
                                _blePresenter?.VerificationFailed();
                            }
                        }
                    }
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == ServiceItemsInteractor.PermissionsRequestId)
            {
                RunOnUiThread(() =>
                {
                    if (_bleIsAvailable)
                    {
                        _blePresenter?.StopScanning();
                    }
                    _serviceItemAdaptor.UpdateZalleren10ServiceState(_bleServiceIdx, Zalleren10ServiceState.Ready);
                    PrepareHomeView();
                });
            }
        }

        public void StartScanRestartTimer()
        {
            _scanRestartTimer = new Timer(500)
            {
                AutoReset = true
            };
            _scanRestartTimer.Elapsed += (sender, e) =>
            {
                var presenter = _blePresenter;
                if (presenter != null && presenter.CanStartScanning)
                {
                    presenter.StartScanning();
                }
            };
            _scanRestartTimer.Start();
        }
        private void HomeMenuItemTapped(IMenuItem menuItem)
        {
            var itemId = menuItem.ItemId;
            if (itemId == Resource.Id.AboutBarButton)
            {
                StopBle();
                _lastThemeSwitch = ViewUtilitiesInteractor.UsesLightTheme();
                var intent = new Intent(this, typeof(SettingsActivityView));
                StartActivityForResult(intent, RegistrationRequestCode);
            }
        }
        private void PrepareHomeView()
        {
            _origin = ViewScene.HomeScene;
            _serviceItemAdaptor.NotifyDataSetChanged();

            if (_bleServiceIdx < 0 || _credential == Guid.Empty)
            {
                return;
            }

            if (_serviceItemAdaptor.IsBleServiceInBackground())
            {
                _logger.Debug($"BLE is in background.");
                if (_blePresenter != null)
                {
                    StopBle();
                }
                ServicePendingEvents();
            }
            else
            {
                _stateQueue.Clear();

                if (_blePresenter == null)
                {
                    var factory = new DependencyFactory();
                    SetupBlePresenter(factory, _credential);
                }
                else
                {
                    _logger.Debug($"BLE presenter should be available.");
                }
            }

            var securityEnabled = _serviceItemAdaptor.CheckLockScreen();
            if (!securityEnabled)
            {
                UpdateBleViewState(Zalleren10ServiceState.SetScreenLock);
            }

            if (securityEnabled && !_receiverIsRegistered)
            {
                _bleEventReceiver.UpdateSignalled += BleEventReceiver_UpdateSignalled;
                BluetoothEventReceiver.RegisterEventReceiver(this, _bleEventReceiver);
                _receiverIsRegistered = true;
            }
        }

        private void ServicePendingEvents()
        {
            if (_stateQueue.Count > 0)
            {
                var now = DateTimeOffset.Now;
                while (_stateQueue.Count > 0)
                {
                    var command = _stateQueue.Dequeue();
                    if ((now - command.EnqueueTime).TotalSeconds > BackgroundVerificationTimeoutSecs)
                    {
                        continue;
                    }
                    var state = command.ServiceState;
                    if (state == Zalleren10ServiceState.AuthenticationRequired)
                    {
                        BiometricVerificationNeeded();
                    }
                }
            }
        }

        private void SetupBlePresenter(DependencyFactory factory, Guid credential)
        {
            _logger.Debug($"Setting up BLE presenter...");

            _blePresenter = factory.CreateBlePresenter(this, credential, this);
            _blePresenter.UiDelegate = this;
            BleStatePresenter.ChildReaderController.ReaderDelegate = _blePresenter;
            _logger.Debug($"BLE presenter available.");

            _gattFailureListener = new GattFailureListener(this);
            _gattFailureListener.AttachInteractor(_blePresenter._readerController);
        }

        private void ChangeThemeIfRequired()
        {
            var usesLightTheme = ViewUtilitiesInteractor.UsesLightTheme();
            if (usesLightTheme != _lastThemeSwitch)
            {
                Recreate();
            }
        }

        private void UpdateBleViewState(Zalleren10ServiceState newState)
        {
            if (_serviceItemAdaptor == null)
            {
                return;
            }

            if (_bleServiceIdx < 0)
            {
                StopBle();
                return;
            }

            RunOnUiThread(() =>
            {
                _serviceItemAdaptor.UpdateZalleren10ServiceState(_bleServiceIdx, newState);
                _serviceItemAdaptor.NotifyItemChanged(_bleServiceIdx);
                handImageView.SetImageDrawable(GetDrawable(ViewUtilitiesInteractor.GetHandImage(newState)));
            });
        }

        private void BleEventReceiver_UpdateSignalled(object sender, Zalleren10ServiceEventArgs e)
        {
            switch (e.ServiceState)
            {
                case Zalleren10ServiceState.AuthenticationRequired:
                    BiometricVerificationNeeded();
                    return;

                case Zalleren10ServiceState.Ready:
                    if (!_bleIsAvailable)
                    {
                        _blePresenter?.StopScanning();
                        BleAvailabilityChanged(true);
                    }
                    break;

                case Zalleren10ServiceState.BluetoothOff:
                    if (_bleIsAvailable)
                    {
                        BleAvailabilityChanged(false);
                    }
                    break;

                case Zalleren10ServiceState.AuthenticationSucceeded:
                case Zalleren10ServiceState.AuthenticationFailed:
                case Zalleren10ServiceState.Connecting:
                case Zalleren10ServiceState.AccessDenied:
                case Zalleren10ServiceState.AccessGranted:
                default:
                    break;
            }

            UpdateBleViewState(e.ServiceState);
        }

        private void StopBle()
        {
            if (_blePresenter == null)
            {
                return;
            }

            _blePresenter.Close();
            _blePresenter = null;
        }

        public void BleAvailabilityChanged(bool isAvailable)
        {
            _logger.Debug($"Notified from BLE Presenter.");
            _bleIsAvailable = isAvailable;
            if (isAvailable && _blePresenter != null && _blePresenter.CanStartScanning)
            {
                var didStart = _blePresenter.StartScanning();
                if (!didStart)
                {
                    _logger.Error("Failed to start BLE scanning");
                    return;
                }
            }

            var newState = isAvailable ? Zalleren10ServiceState.Ready : Zalleren10ServiceState.BluetoothOff;
            UpdateBleViewState(newState);
        }

        public void BiometricVerificationNeeded()
        {
            if (_paused)
            {
                _logger.Debug("Adding verification request to the queue.");
                var command = new Zalleren10PendingRequest
                {
                    EnqueueTime = DateTimeOffset.Now,
                    ServiceState = Zalleren10ServiceState.AuthenticationRequired
                };
                _stateQueue.Enqueue(command);

                var vibrator = GetSystemService(VibratorService) as Vibrator;
                if (vibrator == null)
                {
                    return;
                }

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    vibrator.Vibrate(VibrationEffect.CreateOneShot(1000, -1));
                }
                else
                {
                    vibrator.Vibrate(1000);
                }

                return;
            }

            RunOnUiThread(() =>
                {
                    _serviceItemAdaptor.StartLocalAuthentication(_bleServiceIdx);
                }
            );

        }

        public void BleDeviceTransmitting()
        {
            UpdateBleViewState(Zalleren10ServiceState.Connecting);
        }

        public void bleConnectionEnded()
        {
            UpdateBleViewState(Zalleren10ServiceState.Ready);
        }

        public void BleAccessResultNotified(AccessResult notifyResult)
        {
            _logger.Debug($"Access result: {notifyResult}");
            if (notifyResult == AccessResult.Permitted)
            {
                UpdateBleViewState(Zalleren10ServiceState.AccessGranted);
                var timer = new Timer(5000)
                {
                    AutoReset = false
                };
                timer.Elapsed += (sender, e) =>
                {
                    if (_bleIsAvailable)
                    {
                        UpdateBleViewState(Zalleren10ServiceState.Ready);
                    }
                };
                timer.Enabled = true;
            }
            else if (notifyResult == AccessResult.Denied)
            {
                UpdateBleViewState(Zalleren10ServiceState.AccessDenied);
                var timer = new Timer(5000)
                {
                    AutoReset = false
                };
                timer.Elapsed += (sender, e) =>
                {
                    if (_bleIsAvailable)
                    {
                        UpdateBleViewState(Zalleren10ServiceState.Ready);
                    }
                };
                timer.Enabled = true;
            }

            _blePresenter.UserNotified();
            RunOnUiThread(() =>
            {
                PrepareHomeView();
            });
        }

        public bool QueryDemoMode()
        {
            return false;
        }

        public void GattRestart()
        {
            _logger.Debug($"Gatt Restart: Attempting to restart BLE");
            if (_blePresenter != null)
            {
                _blePresenter.Close();
                if (_credential != Guid.Empty)
                {
                    var factory = new DependencyFactory();
                    SetupBlePresenter(factory, _credential);
                }
            }
        }
    }
}
