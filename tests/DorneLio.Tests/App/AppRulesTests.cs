using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Runtime;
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

        [Fact]
        public void ServiceRestartedByTheSystemWithNoIntentKeepsRunning()
        {
            Assert.Equal(StartCommandResult.Sticky, new BleServiceInteractor().OnStartCommand(null, 0, 1));
        }

        [Fact]
        public void TheStrongestReaderHeardIsTheTarget()
        {
            var data = Path.Combine(Path.GetTempPath(), "dornelio-" + Guid.NewGuid().ToString("N"));
            Device.Start(typeof(ReaderInteractor).Assembly, Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/DorneLio.Droid")), data);
            // Heard in this order; only the strongest asks for verification, so the result tells which was chosen.
            BluetoothAdapter.DefaultAdapter.PutReaderInRange(new DoorReader { Rssi = -85, Mode = 0 });
            BluetoothAdapter.DefaultAdapter.PutReaderInRange(new DoorReader { Rssi = -50, Mode = 1 });
            BluetoothAdapter.DefaultAdapter.PutReaderInRange(new DoorReader { Rssi = -70, Mode = 0 });

            var readers = new ReaderInteractor(Application.Context);
            Assert.True(readers.StartScanningForReaders());
            var heard = (IList)typeof(ReaderInteractor).GetField("_peripheralsFound", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(readers);
            Assert.True(SpinWait.SpinUntil(() => heard.Count == 3, 10000));

            var target = readers.IdentifyTargetPeripheral();
            Assert.True(target.wasPeripheralFound);
            Assert.True(target.doesRequiresVerification);
            Directory.Delete(data, true);
        }
    }
}
