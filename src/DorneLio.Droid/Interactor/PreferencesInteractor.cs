/*
 * Stores, reads and removes string settings in a private shared-preferences file opened when each
 * instance is constructed. Writes use synchronous Commit, so AddPreference returns whether the
 * change was saved. RetrievePreference returns an empty string for a missing key, and removing an
 * absent key skips the edit entirely.
 */
using System;
using Android.App;
using Android.Content;
using NLog;
using DorneLio.Core.Config;
using DorneLio.Core.Contracts;

namespace DorneLio.Droid.Interactor
{
	public class PreferencesInteractor : IPreferencesInteractor
	{
		private const string AppName = "DorneLio";

		ISharedPreferences _prefs = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
        
        readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public IntPtr Handle => IntPtr.Zero;

        public bool AddPreference(string key, string value)
		{
			var prefEditor = _prefs.Edit();
			prefEditor.PutString(key, value);
			return (prefEditor.Commit());
		}

		public void RemovePreference(string key)
		{
			if (!_prefs.Contains(key)) {
				return;
			}
			ISharedPreferencesEditor prefEdit = _prefs.Edit();
			prefEdit.Remove(key);
			bool prefsRemoved = prefEdit.Commit();
			if (!prefsRemoved) {
				_logger.Error($"Failed to remove shared prefs key {key}");
			}
		}
		
		public string RetrievePreference(string key)
		{
			return _prefs.GetString(key, "");
		}
    }
}
