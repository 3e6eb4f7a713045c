/*
 * Enumerates the app's screens, from splash and welcome through registration to settings, with
 * Unassigned as default.
 */
namespace DorneLio.Core.Router
{
    public enum ViewScene
    {
        Unassigned,
        SplashScene,
        WelcomeScene,
        HomeScene,
        EmailRegistrationScene,
        RegistrationInProgressScene,
        RegistrationCompleteScene,
        SettingsSceneAddButton
    }
}
