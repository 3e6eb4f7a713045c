using System;
using DorneLio.Droid.Interactor;

namespace DorneLio.Droid
{
    //This class was created in order to share amongst the classes the time of when was the last BLE Scan initiated
    public static class BleScanManager
    {
        private static DateTimeOffset _lastScan = DateTimeOffset.UnixEpoch;
        public static bool HasStartedScanning { get; set; }
        private static PreferencesInteractor prefInteractor = new PreferencesInteractor();
        private static bool _hasCheckedPreferences;

        public static void DidStartScan()
        {
            HasStartedScanning = true;
            _lastScan = DateTimeOffset.Now;
            prefInteractor.AddPreference("last_time_used", _lastScan.ToString());
        }

        public static void DidStopScan()
        {
            HasStartedScanning = false;
            _lastScan = DateTimeOffset.Now;
            prefInteractor.AddPreference("last_time_used", _lastScan.ToString());
        }


        public static DateTimeOffset GetLastScan()
        {
            if (! _hasCheckedPreferences)
            {
                CheckPreferences();
                _hasCheckedPreferences = true;
            }

            return _lastScan;
        }

        public static void CheckPreferences()
        {
            var lastScanText = prefInteractor.RetrievePreference("last_time_used");
            if (lastScanText.Equals(""))
                return;
            else
            {
                var prefDate = DateTimeOffset.Parse(lastScanText);
                //the time should be after the measured date time to be valid
                if (prefDate > _lastScan)
                    _lastScan = prefDate;

            }
        }
    }
}
