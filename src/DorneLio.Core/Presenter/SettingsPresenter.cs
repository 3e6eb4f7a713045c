/*
 * Supplies the settings screen with its section count, row counts, heading keys and row keys. Each
 * call is passed straight to the settings interactor, and the values it returns are handed back
 * unchanged, so this presenter keeps no state of its own between calls.
 */
using System.Collections.Generic;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;

namespace DorneLio.Core.Presenter
{
	public class SettingsPresenter
	{
		const int CredentialsSectionIdx = 0;
		private ISettingsInteractor _settingsInteractor;

		private readonly Dictionary< ServiceType, string > _credentialSettingsDesc = new Dictionary<ServiceType, string>()
		{
			{ ServiceType.Unassigned , ""},
			{ ServiceType.Zalleren10Credential, "SettingsSmartphoneBleCredential"}
		};


		public SettingsPresenter (ISettingsInteractor settings)
		{
			_settingsInteractor = settings;
		}

		

		public int SettingsSectionCount ()
		{
			return _settingsInteractor.GetSettingsSectionCount ();
		}

		public int GetRowCountForSection (int sectionIdx)
		{
			return _settingsInteractor.GetRowcountForSection (sectionIdx);
		}

		public string GetSectionHeadingKey (int sectionIdx)
		{
			return _settingsInteractor.GetHeadingKeyForSection (sectionIdx);
		}

		public string GetRowKeyForSection (int sectionIdx, int rowIdx)
		{
			return _settingsInteractor.GetRowKeyForSection (sectionIdx, rowIdx);
		}


	}
}
