/*
 * Registers a typed credential string with the registration service and keeps it in secure storage
 * once the service confirms. The result is reported through CredentialRegistrationEnded. The
 * device id comes from preferences and is created and saved on first use.
 */
using System;
using DorneLio.Core.Entity;
using DorneLio.Core.EvtArgs;
using DorneLio.Core.Contracts;

namespace DorneLio.Core.Presenter
{
	public class RegistrationCellPresenter :IRegistrationPresenter
	{
		private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger ();
		private readonly ICredentialInteractor _credInteractor;
		private readonly IPreferencesInteractor _prefsInteractor;
		private readonly IP10RegistrationInteractor _p10RegInteractor;

		/// <summary>
		/// Holds only the latest request; the completion handler stores whatever was set here last.
		/// </summary>
		private Zalleren10Credential _pendingCredential;

		public event EventHandler<ResponseEventArgs> CredentialRegistrationEnded;

		public RegistrationCellPresenter (ICredentialInteractor credInteractor, IPreferencesInteractor prefsInteractor, IP10RegistrationInteractor p10regInteractor)
		{
			_credInteractor = credInteractor;
			_prefsInteractor = prefsInteractor;
			_p10RegInteractor = p10regInteractor;
			_p10RegInteractor.RegistrationCompletion += _p10RegInteractor_RegistrationCompletion;
		}

		public void AddZalleren10Credential (string zallerenCredential)
		{
			Guid parsedCredential;
			if( !Guid.TryParse(zallerenCredential, out parsedCredential))
			{
				// An unparsable string fails at once with the error key, without contacting the
				// registration service.
				CredentialRegistrationEnded?.Invoke( this, new ResponseEventArgs(false,"P10ErrorInvalidCredential"));
				return;
			}

			var localDeviceId = _prefsInteractor.RetrievePreference( SettingsKeys.LocalDeviceId.ToString() );
			Guid deviceIdGuid;
			// A new id is still used for this request even if saving it fails, though that failure
			// is logged.
			if (localDeviceId.Length == 0)
			{
				deviceIdGuid = Guid.NewGuid ();
				if (!_prefsInteractor.AddPreference (SettingsKeys.LocalDeviceId.ToString(), deviceIdGuid.ToString ()))
				{
					_logger.Error ("Failed to add a new device id to the settings.");
				}
			}
			else if (!Guid.TryParse (localDeviceId, out deviceIdGuid))
			{
				// A stored value that is not a Guid gives Guid.Empty as the device id.
				deviceIdGuid = Guid.Empty;
			}
			
			_pendingCredential = new Zalleren10Credential { 
				CredType = CredentialType.Zalleren10Smart,
				SmartCredential = parsedCredential,
				DeviceId = deviceIdGuid
			};

			_p10RegInteractor.StartP10Registration (_pendingCredential);
		}

		void _p10RegInteractor_RegistrationCompletion(object sender, ResponseEventArgs e)
		{
			if (e.CompletedOk)
			{
				// When storage fails, the method returns early and CredentialRegistrationEnded is
				// not raised.
				if (!_credInteractor.AddCredential (_pendingCredential))
				{
					_logger.Error ("Failed to add credential to the Keychain / Secure storage.");
					return;
				}
			}
			else
			{
				_logger.Error ("Registration failed with error: " + e.ErrorMesgKey);
			}

			//refresh the UI
			CredentialRegistrationEnded?.Invoke (this, e);

		}

		public void RemoveZalleren10Credential (ICredential zallerenCredential)
		{
			// Other credential types are ignored; this check makes the cast below valid.
			if (zallerenCredential.CredType != CredentialType.Zalleren10Smart)
			{
				return;
			}

			var castCred = (Zalleren10Credential)zallerenCredential;
			// The stored entry is found by the credential's device id string.
			if (!_credInteractor.DeleteCredential (zallerenCredential, castCred.DeviceId.ToString ()))
			{
				_logger.Error ("Failed to remove Zalleren10 credential");
				return;
			}
		}

		public ICredential RetrieveCredential()
		{
			var deviceId = _prefsInteractor.RetrievePreference (SettingsKeys.LocalDeviceId.ToString ());
			// A zero-length device id means nothing was registered, so an EmptyCredential is
			// returned without querying storage.
			if (deviceId.Length == 0)
			{
				return new EmptyCredential ();
			}

			var deviceCred = _credInteractor.RetrieveLocalCredential (CredentialType.Zalleren10Smart, deviceId);
			if (deviceCred.CredType == CredentialType.Zalleren10Smart)
			{
				return deviceCred;
			}
			return new EmptyCredential ();
		}
	}
}
