using Android.App;
using Android.App.Backup;

[assembly: Application(BackupAgent = typeof(DorneLio.Droid.SettingsBackupAgent))]

namespace DorneLio.Droid
{
    public class SettingsBackupAgent : BackupAgentHelper
    {
        const string ZallerenConnectPrefsBackupKey = "ZallerenConnectPrefsBackup";

        public override void OnCreate()
        {
            var helper = new SharedPreferencesBackupHelper(this, new string[]{"DorneLio"});
            AddHelper(ZallerenConnectPrefsBackupKey, helper);
        }
    }
}
