using DorneLio.Core.Contracts;
using DorneLio.Core.Router;
using DorneLio.Tests.Helpers;
using Xunit;

namespace DorneLio.Tests.Core
{
    public class ViewRouterTests
    {
        [Theory]
        [InlineData(ViewScene.WelcomeScene, ViewScene.EmailRegistrationScene)]
        [InlineData(ViewScene.EmailRegistrationScene, ViewScene.RegistrationInProgressScene)]
        [InlineData(ViewScene.RegistrationInProgressScene, ViewScene.RegistrationCompleteScene)]
        [InlineData(ViewScene.RegistrationCompleteScene, ViewScene.HomeScene)]
        [InlineData(ViewScene.SettingsSceneAddButton, ViewScene.WelcomeScene)]
        [InlineData(ViewScene.Unassigned, ViewScene.Unassigned)]
        public void FixedDestinations(ViewScene from, ViewScene to)
        {
            Assert.Equal(to, new ViewRouter(new MemoryPreferences()).DeriveDestination(from));
        }

        [Fact]
        public void StartGoesHomeOnlyWithAStoredCredential()
        {
            var prefs = new MemoryPreferences();
            var router = new ViewRouter(prefs);
            Assert.Equal(ViewScene.WelcomeScene, router.DeriveDestination(ViewScene.SplashScene));
            prefs.AddPreference(SettingsKeys.Zalleren10Credential.ToString(), "3f2504e0-4f89-11d3-9a0c-0305e82c3301");
            Assert.Equal(ViewScene.HomeScene, router.DeriveDestination(ViewScene.SplashScene));
            Assert.Equal(ViewScene.HomeScene, router.DeriveDestination(ViewScene.HomeScene));
        }
    }
}
