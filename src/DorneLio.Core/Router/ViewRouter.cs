/*
 * Picks the next screen from the screen being left. The only choice that depends on stored data is
 * at splash or home, where a stored credential leads to home and none leads to welcome. The other
 * screens follow a fixed registration order from welcome to completion and then home.
 */
using DorneLio.Core.Contracts;

namespace DorneLio.Core.Router
{
	public class ViewRouter
	{
		private IPreferencesInteractor _preferences;

		public ViewRouter (IPreferencesInteractor prefs)
		{
			_preferences = prefs;
		}

		public ViewScene DeriveDestination (ViewScene sourceScene)
		{
			switch (sourceScene) {
				case ViewScene.HomeScene:
				case ViewScene.SplashScene:
					// Home and Splash both re-check the stored credential.
					return NavigateFromSplashScene ();
				case ViewScene.WelcomeScene:
					return NavigateFromWelcomeScene ();
				case ViewScene.EmailRegistrationScene:
					return NavigateFromEmailRegistrationScene ();
				case ViewScene.RegistrationInProgressScene:
					return NavigateFromRegistrationInProgressScene ();
				case ViewScene.RegistrationCompleteScene:
					return NavigateFromRegistrationCompleteScene ();
				case ViewScene.SettingsSceneAddButton:
					return NavigateFromSettingsAddButtonClick();
				default:
					// Any other scene yields Unassigned.
					return ViewScene.Unassigned;
			}
		}

		ViewScene NavigateFromSplashScene()
		{
			var currentCred = _preferences.RetrievePreference(SettingsKeys.Zalleren10Credential.ToString());

			// A zero-length stored value sends the user to registration.
			return currentCred.Length == 0 ? ViewScene.WelcomeScene : ViewScene.HomeScene;
		}

		ViewScene NavigateFromWelcomeScene()
		{
			return ViewScene.EmailRegistrationScene;
		}

		ViewScene NavigateFromEmailRegistrationScene()
		{
			return ViewScene.RegistrationInProgressScene;
		}

		ViewScene NavigateFromRegistrationInProgressScene()
		{
			return ViewScene.RegistrationCompleteScene;
		}

		ViewScene NavigateFromRegistrationCompleteScene()
		{
			return ViewScene.HomeScene;
		}

		ViewScene NavigateFromSettingsAddButtonClick()
		{
			// Adding a credential from settings restarts the registration flow at the welcome
			// screen.
			return ViewScene.WelcomeScene;
		}
	}
}
