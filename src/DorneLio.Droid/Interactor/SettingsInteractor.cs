/*
 * Describes the settings screen as three sections (credentials, app and privacy policy) and
 * returns, per section and row, the string keys for headings and rows, together with row counts.
 * Rows depend on whether a Zalleren10Smart credential can be read for the locally stored device
 * id. That id is re-read from preferences on each call that needs it. Row indices are
 * bounds-checked against limits counted from the credential description map, and a rejected index
 * yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;

namespace DorneLio.Droid.Interactor
{
    /// <inheritdoc />
    public class SettingsInteractor : ISettingsInteractor
    {
        /// <summary>
        /// Section indices also index _sectionHeaders, so they must stay in step with its order.
        /// </summary>
        public const int CredentialsSectionIdx = 0;
        public const int AppSectionIdx = 1;

        private const int PrivacyPolicySectionIdx = 2;
        public const string AppearanceContentKey = "appearance_section_content";
        public const string BleBackgroundContentKey = "SettingsBleBackground";
        private const string PrivacyPolicyContentKey = "privacy_policy_content";

        private readonly string[] _sectionHeaders;
        private readonly Dictionary<ServiceType, string> _credentialSettingsDesc;
        private readonly IPreferencesInteractor _preferences;
        private readonly ICredentialInteractor _credentialInteractor;
        private readonly Logger _logger;

        public SettingsInteractor(IPreferencesInteractor preferences, ICredentialInteractor credentialInteractor)
        {
            _sectionHeaders = new[]
            {
                "SettingsCredentialSectionHead",
                "app_section_heading",
                "privacy_policy_heading"
            };

            // Besides supplying row keys, this map's three non-Unassigned entries set the row
            // bounds in RowIdxOk.
            _credentialSettingsDesc = new Dictionary<ServiceType, string>
            {
                {ServiceType.Unassigned, ""},
                {ServiceType.AndroidBackground, BleBackgroundContentKey},
                {ServiceType.Zalleren10Credential, "SettingsSmartphoneBleCredential"},
                {ServiceType.AndroidMigrateCredential, "TransferCredentialLabel"}
            };

            _logger = LogManager.GetCurrentClassLogger();
            _preferences = preferences;
            _credentialInteractor = credentialInteractor;
        }


        /// <inheritdoc />
        public string GetHeadingKeyForSection(int sectionIdx)
        {
            // Indices outside 0 to 2 return an empty string rather than throwing.
            if (!SectionIdxOk(sectionIdx))
                return "";

            return _sectionHeaders[sectionIdx];
        }

        public int GetRowcountForSection(int sectionIdx)
        {
            switch (sectionIdx)
            {
                case AppSectionIdx:
                    // With a smart credential the app section has three rows, otherwise one.
                    if (RetrieveLocalP10Credential().CredType == CredentialType.Zalleren10Smart)
                        return 3;
                    return 1;

                case PrivacyPolicySectionIdx:
                    return 1;

                case CredentialsSectionIdx:
                    // The credentials section is empty without a smart credential and holds a
                    // single row with one.
                    if (RetrieveLocalP10Credential().CredType != CredentialType.Zalleren10Smart)
                        return 0;
                    return 1;

                default:
                    return 0;
            }
        }

        /// <inheritdoc />
        public string GetRowKeyForSection(int sectionIdx, int rowIdx)
        {
            if (!IndicesAreOk(sectionIdx, rowIdx))
                return "";

            switch (sectionIdx)
            {
                case CredentialsSectionIdx:
                    //Must only be 1 row, use var for the credential type
                    var localCred = RetrieveLocalP10Credential();
                    if (localCred.CredType != CredentialType.Zalleren10Smart)
                        return "";

                    // Any row index that passes the earlier check, 0 to 2, maps to the same
                    // "SettingsSmartphoneBleCredential" key.
                    return GetCredentialSettingDescription(rowIdx, ServiceType.Zalleren10Credential);

                case AppSectionIdx:
                    // Row 0 matches no case and falls through to the empty string. With a smart
                    // credential, row 1 gives "SettingsBleBackground", row 2
                    // "appearance_section_content" and row 3 the transfer label key. Without one,
                    // row 1 gives the appearance key.
                    switch (rowIdx)
                    {
                        case 1:
                            var credential = RetrieveLocalP10Credential();
                            if (credential.CredType == CredentialType.Zalleren10Smart)
                                return _credentialSettingsDesc[ServiceType.AndroidBackground];

                            return AppearanceContentKey;
                        case 2:
                            return AppearanceContentKey;
                        case 3:
                            return _credentialSettingsDesc[ServiceType.AndroidMigrateCredential];
                    }

                    break;

                case PrivacyPolicySectionIdx:
                    return PrivacyPolicyContentKey;
            }

            return "";
        }
        public int GetSettingsSectionCount()
        {
            // The count comes from the header array, so adding a section means adding a header
            // there.
            return _sectionHeaders.Length;
        }

        /// <inheritdoc />
        public bool IndicesAreOk(int sectionIdx, int rowIdx)
        {
            return SectionIdxOk(sectionIdx) && RowIdxOk(sectionIdx, rowIdx);
        }

        private string GetCredentialSettingDescription(int rowIdx, ServiceType serviceType)
        {
            if (serviceType == ServiceType.Unassigned)
                return "";
            // The bound applied is the credentials-section rule, section 0, whatever section the
            // caller is in.
            if (RowIdxOk(0, rowIdx))
                if (_credentialSettingsDesc.ContainsKey(serviceType))
                    return _credentialSettingsDesc[serviceType];

            return "";
        }

        private bool SectionIdxOk(int sectionIdx)
        {
            if (sectionIdx < 0)
                return false;
            if (sectionIdx >= _sectionHeaders.Length)
                return false;
            return true;
        }

        private bool RowIdxOk(int sectionIdx, int rowIdx)
        {
            if (rowIdx < 0)
                return false;
            switch (sectionIdx)
            {
                case AppSectionIdx:
                    // Three non-Unassigned keys plus one allow app rows 0 to 3.
                    return rowIdx < _credentialSettingsDesc.Keys.Count(k => k != ServiceType.Unassigned) + 1;
                case PrivacyPolicySectionIdx:
                    return rowIdx == 1;
                case CredentialsSectionIdx:
                    // Three non-Unassigned keys allow credentials rows 0 to 2.
                    return rowIdx < _credentialSettingsDesc.Keys.Count(k => k != ServiceType.Unassigned);
            }

            return false;
        }

        private ICredential RetrieveLocalP10Credential()
        {
            var prefDevice = _preferences.RetrievePreference(SettingsKeys.LocalDeviceId.ToString());
            // Without a stored local device id no credential lookup is made and an EmptyCredential
            // is returned.
            if (prefDevice.Length == 0)
                return new EmptyCredential();

            return _credentialInteractor.RetrieveLocalCredential(CredentialType.Zalleren10Smart, prefDevice);
        }
    }
}
