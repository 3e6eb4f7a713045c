/*
 * Stores, removes and reads back the phone's single Zalleren10 smart credential as a GUID string
 * in preferences, under the SettingsKeys.Zalleren10Credential key. Adding and reading accept only
 * the Zalleren10Smart type. A read rebuilds a Zalleren10Credential from the stored string together
 * with the device id the caller passes in.
 */
using System;
using NLog;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;

namespace DorneLio.Droid.Interactor
{
    public class CredentialInteractor : ICredentialInteractor
    {
        private IPreferencesInteractor _preferences;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public CredentialInteractor(IPreferencesInteractor preferences)
        {
            _preferences = preferences;
        }


        public bool AddCredential(ICredential credential)
        {
            // Any other credential type is refused with false and nothing is stored.
            switch (credential.CredType)
            {
                case CredentialType.Zalleren10Smart:
                    return AddZalleren10Credential((Zalleren10Credential) credential);
                default:
                    return false;
            }
        }

        private bool AddZalleren10Credential(Zalleren10Credential cred)
        {
            // Only SmartCredential is persisted; CredType and DeviceId are not written.
            return _preferences.AddPreference(SettingsKeys.Zalleren10Credential.ToString(),
                cred.SmartCredential.ToString());
        }

        /// <summary>
        /// Both arguments are ignored: the one fixed preference is removed and true is returned
        /// whatever RemovePreference does.
        /// </summary>
        public bool DeleteCredential(ICredential credential, string deviceId)
        {
            //Remove all p10 credentials from the local (phone) machine
            _preferences.RemovePreference(SettingsKeys.Zalleren10Credential.ToString());
            return true;
        }

        public ICredential RetrieveLocalCredential(CredentialType credType, string deviceId)
        {
            if (credType != CredentialType.Zalleren10Smart)
                return new EmptyCredential();

            var phoneAssignedDeviceId = Guid.Empty;
            // The device id must parse as a GUID; otherwise the error is logged and an
            // EmptyCredential is returned before any preference is read.
            var parsedDeviceId = Guid.TryParse(deviceId, out phoneAssignedDeviceId);
            if (!parsedDeviceId)
            {
                _logger.Error("Invalid device id: " + deviceId);
                return new EmptyCredential();
            }

            var credentialStr = _preferences.RetrievePreference(SettingsKeys.Zalleren10Credential.ToString());
            Guid smartCred;
            bool parsedCred;

            // There are three outcomes. An empty string gives CredType Unassigned with Guid.Empty.
            // A valid GUID string gives Zalleren10Smart with that GUID. A non-empty string that
            // does not parse is logged and gives Zalleren10Smart with Guid.Empty, because CredType
            // below only tests the length.
            if (credentialStr.Length > 0)
            {
                parsedCred = Guid.TryParse(credentialStr, out smartCred);
                if (!parsedCred)
                {
                    _logger.Error("Invalid Zalleren10 Credential.");
                    smartCred = Guid.Empty;
                }
            }
            else
                smartCred = Guid.Empty;

            return new Zalleren10Credential
            {
                CredType = credentialStr.Length > 0 ? CredentialType.Zalleren10Smart : CredentialType.Unassigned,
                DeviceId = phoneAssignedDeviceId,
                SmartCredential = smartCred
            };
        }
    }
}
