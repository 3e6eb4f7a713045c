/*
 * Runs one Bluetooth reader access attempt as a state machine over BleStates. The reader
 * interactor does the radio work and calls back into this presenter as its delegate. A normal run
 * starts at Unassigned, and StartScanning moves it to Scanning. BluetoothPeripheralsFound then
 * moves it to Connecting, or to BiometricVerification until VerificationSucceeded. Reader
 * callbacks carry it through ServiceDiscovery, SettingUpStatusNotification, BuildingToken,
 * AwaitingResult and UpdatingUi, and UserNotified returns it to Unassigned. Failures and
 * StopScanning go to Resetting, which DeviceReset turns back into Unassigned; each handler ignores
 * calls made outside the state it expects.
 */
using System;
using System.Threading.Tasks;
using DorneLio.Core.Contracts;

namespace DorneLio.Core.Presenter
{
	public class BleStatePresenter : IReaderStateCallback
	{
		public const int RestartIntervalMsForeground = 6000;

		private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Shared presenter built lazily by Instance(); it is dropped whenever
		/// ChildReaderController is set to null, so the next Instance() call builds a new one.
		/// </summary>
		private static BleStatePresenter _instance;
		private static IReaderInteractor _readerInteractor;

		public IReaderInteractor _readerController;
		private readonly Guid _userCredential;
		private IBleViewEvents _uiDelegate = null;

		public BleStates CurrentState { get; private set; }
		/// <summary>
		/// Scanning may only begin from Unassigned; StartScanning applies the same test.
		/// </summary>
		public bool CanStartScanning => CurrentState == BleStates.Unassigned;
		/// <summary>
		/// Read only by the task that UserNotified starts; when false, the presenter stays in
		/// Unassigned after an attempt ends.
		/// </summary>
		public bool CanRestartScanningAutomatically { get; set; }

		public IBleViewEvents UiDelegate { set => _uiDelegate = value; }
		public static Guid UserCredential { private get; set; }

		public static IReaderInteractor ChildReaderController
		{
			get => _readerInteractor;
			set 
			{
				// Clearing the controller also discards the cached presenter, so no instance keeps
				// pointing at a closed reader.
				if (value == null)
				{
					_instance = null;
				}
				_readerInteractor = value;
			}
		}

		public static int RestartDelayMs { get; set; }

		/// <summary>
		/// Registering as ReaderDelegate routes the reader's callbacks to this object, so the
		/// interactor must be created before the presenter.
		/// </summary>
		public BleStatePresenter(Guid userCred, IReaderInteractor rdrController)
		{
			CurrentState = BleStates.Unassigned;
			_userCredential = userCred;
			_readerController = rdrController;
			_readerController.ReaderDelegate = this;
		}

		/// <summary>
		/// The reader is closed before its reference is dropped. Setting ChildReaderController to
		/// null also clears the shared instance, so Instance() returns null until a new controller
		/// is assigned.
		/// </summary>
		public void Close()
		{
			_readerController.Close();
			_readerController = null;
			_uiDelegate = null;
			ChildReaderController = null;
		}

		/// <summary>
		/// Returns null, with a debug log, while UserCredential equals Guid.Empty or no controller
		/// is set. Otherwise it returns the same cached presenter on each call.
		/// </summary>
		public static BleStatePresenter Instance()
		{
			if (UserCredential == Guid.Empty)
			{
				_logger.Debug("User credential is empty.");
				return null;
			}

			if (ChildReaderController == null)
			{
				_logger.Debug("ChildReaderController is null");
				return null;
			}

			if (_instance == null)
			{
				_instance = new BleStatePresenter(UserCredential, ChildReaderController);
			}
			return _instance;
		}

		/// <summary>
		/// Returns false and leaves the state unchanged in two cases: the state is not Unassigned,
		/// or the reader refuses to start scanning. The state moves to Scanning only after the
		/// reader reports success.
		/// </summary>
		public bool StartScanning()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.Unassigned)
			{
				return false;
			}

			if (!_readerController.StartScanningForReaders())
			{
				return false;
			}
			CurrentState = BleStates.Scanning;
			_logger.Debug($"Exit state is {CurrentState}...");
			return true;
		}

		public void StopScanning()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			switch (CurrentState)
			{
				case BleStates.Scanning:
				case BleStates.Connecting:
					// The state becomes Resetting before the task starts, so callbacks raised
					// during ResetBle see Resetting. The task then sets Unassigned itself once
					// ResetBle returns. Calls made in other states do nothing.
					Task resetTask = new Task(() =>
					{
						_readerController.ResetBle();
						CurrentState = BleStates.Unassigned;
					});
					CurrentState = BleStates.Resetting;
					_logger.Debug($"Exit state is {CurrentState}...");
					resetTask.Start();
					break;
				default: break;
			}
		}

		/// <summary>
		/// Skips connecting: the UI is told access was permitted and that the connection ended. The
		/// UI is then expected to call UserNotified, which needs the UpdatingUi state set here.
		/// </summary>
		private void ReaderDiscoveredDemoMode()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.Scanning)
			{
				return;
			}

			Task discoveryUI = new Task(() =>
			{
				_uiDelegate?.BleAccessResultNotified(AccessResult.Permitted);
				_uiDelegate?.bleConnectionEnded();
			});

			CurrentState = BleStates.UpdatingUi;
			_logger.Debug($"Exit state is {CurrentState}...");

			discoveryUI.Start();
		}

		public void ReaderDiscoveredStandardMode()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.Scanning)
			{
				return;
			}

			// Connecting runs in the background. A false result is passed to ConnectionFailed,
			// which acts because the state is already Connecting by then.
			Task connectionTask = new Task(() =>
			{
				if (!_readerController.ConnectToTargetReader(_userCredential))
				{
					ConnectionFailed();
				}
			});

			CurrentState = BleStates.Connecting;
			_logger.Debug($"Exit state is {CurrentState}...");

			connectionTask.Start();
		}

		public void ReaderDiscoveredBiometricMode()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.Scanning)
			{
				return;
			}

			// Only asks the UI for verification. The flow stays in BiometricVerification until
			// VerificationSucceeded or VerificationFailed is called.
			Task biometricStep = new Task(() =>
			{
				_uiDelegate?.BiometricVerificationNeeded();
			});

			CurrentState = BleStates.BiometricVerification;
			_logger.Debug($"Exit state is {CurrentState}...");

			biometricStep.Start();
		}


		/// <summary>
		/// Unlike standard mode, this connects on the caller's thread. The state is set to
		/// Connecting before the call so that ConnectionFailed, and a ConnectionSucceeded callback,
		/// find the state they expect.
		/// </summary>
		public void VerificationSucceeded()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.BiometricVerification)
			{
				return;
			}

			CurrentState = BleStates.Connecting;
			if (!_readerController.ConnectToTargetReader(_userCredential))
			{
				ConnectionFailed();
				return;
			}

			_logger.Debug($"Exit state is {CurrentState}...");
		}

		public void VerificationFailed()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.BiometricVerification)
			{
				return;
			}

			// Resets the reader and leaves DeviceReset to return the state to Unassigned.
			Task recoveryTask = new Task(_readerController.ResetBle);

			CurrentState = BleStates.Resetting;
			_logger.Debug($"Exit state is {CurrentState}...");

			recoveryTask.Start();
		}

		private void NotificationSetupFailed()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.SettingUpStatusNotification)
			{
				return;
			}

			Task resetTask = new Task(() =>
			{
				_readerController.ResetBle();
				// Scanning restarts only if the state reached Unassigned during the reset;
				// otherwise nothing restarts here.
				if (CanStartScanning && !StartScanning())
				{
					_logger.Error("Failed to restart scanning.");
				}
			});

			CurrentState = BleStates.Resetting;
			_logger.Debug($"Exit state is {CurrentState}...");

			resetTask.Start();
		}

		private void WriteToTokenFailed()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.BuildingToken)
			{
				return;
			}

			_readerController.ResetBle();
			CurrentState = BleStates.Resetting;
			_logger.Debug($"Exit state is {CurrentState}...");
		}

		public void AccessResultReceived(AccessResult result)
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.AwaitingResult)
			{
				_logger.Debug($"Unexpected state: {CurrentState}... expected AwaitingResult");
				return;
			}

			// With no UI to show the result, the state is set to UpdatingUi and UserNotified is
			// called directly, so the attempt still ends and scanning may restart.
			if (_uiDelegate == null)
			{
				_logger.Debug("No UI delegate, moving to next step.");
				CurrentState = BleStates.UpdatingUi;
				UserNotified();
				return;
			}

			// The UI must call UserNotified after showing the result; until it does, the presenter
			// stays in UpdatingUi.
			Task notifyTask = new Task(() =>
			{
				_uiDelegate.BleAccessResultNotified(result);
			});

			CurrentState = BleStates.UpdatingUi;
			_logger.Debug($"Exit state is {CurrentState}...");

			notifyTask?.Start();
		}

		private void ResultTimedOut()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.AwaitingResult)
			{
				return;
			}

			// After the reset, StartScanning only proceeds if the state is Unassigned at that
			// moment. On refusal the reader is reset a second time.
			Task resetTask = new Task(() =>
			{
				_readerController.ResetBle();
				if (!StartScanning())
				{
					_logger.Error("Failed to restart scanning.");
					_readerController.ResetBle();
				}
			});

			CurrentState = BleStates.Resetting;
			_logger.Debug($"Exit state is {CurrentState}...");

			resetTask.Start();
		}

		public void UserNotified()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.UpdatingUi)
			{
				return;
			}
			// Unassigned is set before the task starts, so the task's CanStartScanning check
			// passes unless another call has moved the state in between.
			CurrentState = BleStates.Unassigned;

			Task recoveryTask = new Task(() =>
			{
				if (!CanRestartScanningAutomatically)
				{
					return;
				}
				if (CanStartScanning)
				{
					if (StartScanning())
					{
						_logger.Debug("Scanning started.");
					}
					else
					{
						_logger.Error("Failed to restart scanning.");
					}
				}
				else
				{
					_logger.Debug($"Cannot start scanning. State is: {CurrentState}");
				}
			});

			_logger.Debug($"Exit state is {CurrentState}...");

			recoveryTask.Start();
		}

		public void BluetoothAvailabilityUpdated(bool isBluetoothAvailable)
		{
			_uiDelegate?.BleAvailabilityChanged(isBluetoothAvailable);
		}

		public void BluetoothPeripheralsFound()
		{
			bool? demoMode = false;
			// A null UI delegate yields null here, and null is treated like false, so the standard
			// path runs.
			demoMode = _uiDelegate?.QueryDemoMode();
			if (demoMode.HasValue && demoMode.Value == true)
			{
				ReaderDiscoveredDemoMode();
				return;
			}

			// Identifying the reader runs in the background. If nothing was found, the state stays
			// Scanning and a later call can try again.
			Task identificationTask = new Task(() =>
			{
				var scanningResult = _readerController.IdentifyTargetPeripheral();

				if (scanningResult.wasPeripheralFound)
				{
					if (!_readerController.StopScanningForReaders())
					{
						_logger.Error("Scanning stop received, but scanning had already stopped.");
					}
					// The result's verification flag selects the biometric or the standard route.
					this.PeripheralReadyToConnect(scanningResult.doesRequiresVerification);
				}
			});

			identificationTask.Start();
		}

		public void ConnectionSucceeded()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.Connecting)
			{
				return;
			}

			// Service discovery is started before the state changes. Its ServicesFound or
			// DiscoveryFailed callback is acted on only once the state below is set.
			_readerController.DiscoverServicesOnConnectedPeripheral();

			Task discoveryUI = null;
			if (_uiDelegate == null)
			{
				_logger.Debug("UI delegate missing.");
			}
			else
			{
				// The UI notification task exists only when a delegate is present; the state
				// changes either way.
				discoveryUI = new Task(_uiDelegate.BleDeviceTransmitting);
			}

			CurrentState = BleStates.ServiceDiscovery;
			_logger.Debug($"Exit state is {CurrentState}...");

			discoveryUI?.Start();
		}

		public void DiscoveryFailed()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.ServiceDiscovery)
			{
				return;
			}

			Task recoveryTask = new Task(() =>
			{
				_readerController.ResetBle();
				if (!StartScanning())
				{
					_logger.Error("Failed to restart scanning.");
					_readerController.ResetBle();
				}
			});

			CurrentState = BleStates.Resetting;
			_logger.Debug($"Exit state is {CurrentState}...");

			recoveryTask.Start();
		}

		public void ServicesFound()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.ServiceDiscovery)
			{
				return;
			}

			// Notification setup is requested synchronously; NotificationConfigured then continues
			// the flow from the state set below.
			_readerController.SetupAccessStatusNotification();

			CurrentState = BleStates.SettingUpStatusNotification;
			_logger.Debug($"Exit state is {CurrentState}...");
		}

		public void NotificationConfigured()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.SettingUpStatusNotification)
			{
				return;
			}


			// Writing the access token runs in the background. WriteToken then moves the flow to
			// AwaitingResult, and ConnectionFailed also accepts BuildingToken as a failure state.
			Task tokenBuildTask = new Task(_readerController.ApplyAccessTokenToReader);
			CurrentState = BleStates.BuildingToken;

			_logger.Debug($"Exit state is {CurrentState}...");

			tokenBuildTask.Start();
		}

		public void WriteToken()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.BuildingToken)
			{
				return;
			}

			CurrentState = BleStates.AwaitingResult;

			_logger.Debug($"Exit state is {CurrentState}...");
		}

		/// <summary>
		/// Shared entry after identification; both targets act only in Scanning.
		/// </summary>
		public void PeripheralReadyToConnect(bool biometricVerificationRequired)
		{
			if (biometricVerificationRequired)
			{
				this.ReaderDiscoveredBiometricMode();
			}
			else
			{
				this.ReaderDiscoveredStandardMode();
			}
		}

		/// <summary>
		/// Forwards to AccessResultReceived, so a result only counts while in AwaitingResult.
		/// </summary>
		public void PeripheralAccessRequestResultReceived(AccessResult requestOutcome)
		{
			this.AccessResultReceived(requestOutcome);
		}

		/// <summary>
		/// Maps a dropped connection to the failure handler for the step in progress. For example,
		/// a drop while AwaitingResult is handled as a timeout.
		/// </summary>
		public void PeripheralConnectionEnded()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			switch (CurrentState)
			{
				case BleStates.AwaitingResult:
					ResultTimedOut();
					break;
				case BleStates.Connecting:
				case BleStates.BuildingToken:
					ConnectionFailed();
					break;
				case BleStates.ServiceDiscovery:
					DiscoveryFailed();
					break;
				case BleStates.SettingUpStatusNotification:
					NotificationSetupFailed();
					break;
				// In any other state the UI is told the connection ended. UserNotified then acts
				// only if the state is UpdatingUi.
				default:
					_uiDelegate?.bleConnectionEnded();
					this.UserNotified();
					break;
			}
		}

		/// <summary>
		/// Acts only in Connecting or BuildingToken; calls in any other state are ignored without
		/// logging.
		/// </summary>
		public void ConnectionFailed()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			switch (CurrentState)
			{
				case BleStates.Connecting:
				case BleStates.BuildingToken:
					Task resetTask = new Task(_readerController.ResetBle);

					CurrentState = BleStates.Resetting;
					_logger.Debug($"Exit state is {CurrentState}...");

					resetTask.Start();
					break;
			}
		}

		/// <summary>
		/// Ends a reset begun by any handler that set Resetting. The state returns to Unassigned at
		/// once, and the UI is told in the background that the connection ended.
		/// </summary>
		public void DeviceReset()
		{
			_logger.Debug($"Entry state is {CurrentState}...");
			if (CurrentState != BleStates.Resetting)
			{
				return;
			}

			Task resetUI = new Task(() =>
			{
				if (_uiDelegate != null)
				{
					_uiDelegate.bleConnectionEnded();
				}
				else
				{
					_logger.Debug("No UI delegate.");
				}
			});
			CurrentState = BleStates.Unassigned;
			_logger.Debug($"Exit state is {CurrentState}...");

			resetUI.Start();
		}
	}
}
