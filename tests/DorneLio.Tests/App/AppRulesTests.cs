using System;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Droid.Interactor;
using DorneLio.Tests.Helpers;
using Xunit;

namespace DorneLio.Tests.App
{
    public class AppRulesTests
    {
        [Fact]
        public void SettingsRowsFollowTheStoredCredential()
        {
            var prefs = new MemoryPreferences();
            var settings = new SettingsInteractor(prefs, new CredentialInteractor(prefs));
            Assert.Equal(0, settings.GetRowcountForSection(SettingsInteractor.CredentialsSectionIdx));
            Assert.Equal(1, settings.GetRowcountForSection(SettingsInteractor.AppSectionIdx));
            Assert.Equal(SettingsInteractor.AppearanceContentKey, settings.GetRowKeyForSection(SettingsInteractor.AppSectionIdx, 1));

            prefs.AddPreference(SettingsKeys.LocalDeviceId.ToString(), Guid.NewGuid().ToString());
            prefs.AddPreference(SettingsKeys.Zalleren10Credential.ToString(), Guid.NewGuid().ToString());
            Assert.Equal(1, settings.GetRowcountForSection(SettingsInteractor.CredentialsSectionIdx));
            Assert.Equal(3, settings.GetRowcountForSection(SettingsInteractor.AppSectionIdx));
            Assert.Equal("SettingsSmartphoneBleCredential", settings.GetRowKeyForSection(SettingsInteractor.CredentialsSectionIdx, 1));
            Assert.Equal(SettingsInteractor.BleBackgroundContentKey, settings.GetRowKeyForSection(SettingsInteractor.AppSectionIdx, 1));
            Assert.Equal("TransferCredentialLabel", settings.GetRowKeyForSection(SettingsInteractor.AppSectionIdx, 3));
            Assert.Equal("", settings.GetRowKeyForSection(SettingsInteractor.AppSectionIdx, 9));
            Assert.Equal("", settings.GetHeadingKeyForSection(3));
        }

        [Fact]
        public void CredentialIsStoredUnderTheKeyTheRouterReadsAndNeedsAValidDeviceId()
        {
            var prefs = new MemoryPreferences();
            var credentials = new CredentialInteractor(prefs);
            var cred = new Zalleren10Credential { CredType = CredentialType.Zalleren10Smart, SmartCredential = Guid.NewGuid() };
            Assert.True(credentials.AddCredential(cred));
            Assert.Equal(cred.SmartCredential.ToString(), prefs.RetrievePreference(SettingsKeys.Zalleren10Credential.ToString()));

            var device = Guid.NewGuid();
            var found = (Zalleren10Credential)credentials.RetrieveLocalCredential(CredentialType.Zalleren10Smart, device.ToString());
            Assert.Equal(cred.SmartCredential, found.SmartCredential);
            Assert.Equal(device, found.DeviceId);
            Assert.IsType<EmptyCredential>(credentials.RetrieveLocalCredential(CredentialType.Zalleren10Smart, "not-a-device"));
            Assert.False(credentials.AddCredential(new EmptyCredential()));
        }
    }
}
